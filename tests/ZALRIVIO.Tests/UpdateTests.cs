using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZALRIVIO.AutoUpdate;
using ZALRIVIO.Utilities;
using Xunit;

namespace ZALRIVIO.Tests
{
    public class UpdateTests
    {
        private static readonly byte[] Installer = Encoding.ASCII.GetBytes("installer \0\x01\x7f bytes");

        private static LocalServer ServeManifest()
        {
            var files = new Dictionary<string, byte[]> { { "/setup.msi", Installer } };
            var server = new LocalServer(files);
            files["/manifest.xml"] = Encoding.UTF8.GetBytes(
                "<ProductUpdateManifest><Version>2.1.0.0</Version><DownloadLink>" + server.BaseUrl + "setup.msi</DownloadLink>" +
                "<FileExtension>msi</FileExtension></ProductUpdateManifest>");
            return server;
        }

        [Fact]
        public void ANewerVersionYieldsTheManifestAndItsInstallerDownloads()
        {
            using (var server = ServeManifest())
            {
                var update = new ProductUpdate(server.BaseUrl + "manifest.xml", new Version(2, 0, 0, 0));

                Assert.NotNull(update.UpdateManifest);
                Assert.Equal("2.1.0.0", update.UpdateManifest.Version);
                Assert.Equal(server.BaseUrl + "setup.msi", update.UpdateManifest.DownloadLink);
                Assert.Equal("msi", update.UpdateManifest.FileExtension);

                string target = Path.GetTempFileName();
                // An older, larger download left at the same path.
                File.WriteAllBytes(target, new byte[Installer.Length * 2]);
                string errMsg;
                Assert.True(FileUtility.SaveFileFromURL(update.UpdateManifest.DownloadLink, target, out errMsg));
                Assert.Equal(Installer, File.ReadAllBytes(target));
                File.Delete(target);
            }
        }

        [Fact]
        public void TheSameVersionOrNoServerYieldsNoManifest()
        {
            using (var server = ServeManifest())
            {
                Assert.Null(new ProductUpdate(server.BaseUrl + "manifest.xml", new Version(2, 1, 0, 0)).UpdateManifest);
            }
            Assert.Null(new ProductUpdate("http://127.0.0.1:" + LocalServer.FreePort() + "/manifest.xml", new Version(1, 0, 0, 0)).UpdateManifest);
        }
    }
}
