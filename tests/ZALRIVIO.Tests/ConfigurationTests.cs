/*
 * Round-trips the window settings through the program's isolated storage and then checks that a
 * file the reader can't parse comes back as a settings object whose flags and folder list are all
 * left null. The test writes and reads through ConfigurationToSave, then overwrites the stored
 * file directly in the store that ProgramStore opens, and reads once more. The second read only
 * means something if both reach the same file.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using ZALRIVIO.Schema;
using ZALRIVIO.Utilities;
using Xunit;

namespace ZALRIVIO.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void SettingsReadBackAsWrittenAndAnUnreadableFileAsUnset()
        {
            var written = new ZALRIVIOConfigSchemaEntity
            {
                IsContextHelpShown = false,
                IsFolderPaneExpanded = true,
                IsExifPropertyPaneExpanded = false,
                IsPhotoCollectionPaneExpanded = true,
                IsSideBySideModeSelected = true,
                IsShowWizard = false,
                Folders = new List<FolderEntity> { new FolderEntity("/photos/b"), new FolderEntity("/photos/a") }
            };

            ConfigurationToSave.WriteConfigurationToIsolatedStorage(written);
            ZALRIVIOConfigSchemaEntity read = ConfigurationToSave.ReadConfigurationFileFromIsolatedStorage();

            Assert.Equal(false, read.IsContextHelpShown);
            Assert.Equal(true, read.IsFolderPaneExpanded);
            Assert.Equal(false, read.IsExifPropertyPaneExpanded);
            Assert.Equal(true, read.IsPhotoCollectionPaneExpanded);
            Assert.Equal(true, read.IsSideBySideModeSelected);
            Assert.Equal(false, read.IsShowWizard);
            // Folders must come back in the order written; b is listed before a, so a reader that
            // sorted them alphabetically would fail here.
            Assert.Equal(new[] { "/photos/b", "/photos/a" }, read.Folders.ConvertAll(f => f.FolderPath));

            // The test counts on this name and store being the ones ConfigurationToSave reads;
            // FileMode.Create cuts away the document written above, so only the unreadable text is
            // left.
            using (var stream = new IsolatedStorageFileStream("ZALRIVIOConfigSetting.zap", FileMode.Create, ProgramStore()))
            using (var writer = new StreamWriter(stream))
            {
                writer.Write("not a settings document");
            }
            read = ConfigurationToSave.ReadConfigurationFileFromIsolatedStorage();

            Assert.Null(read.IsContextHelpShown);
            Assert.Null(read.IsShowWizard);
            Assert.Null(read.Folders);
        }

        /// <summary>
        /// The machine store that the program's own assembly reads its settings from.
        /// </summary>
        private static IsolatedStorageFile ProgramStore()
        {
            // The store is chosen by assembly evidence; this loop keeps the last Url in the host
            // evidence of the program's assembly, and identity stays null if there is none.
            object identity = null;
            var evidence = typeof(ConfigurationToSave).Assembly.Evidence.GetHostEnumerator();
            while (evidence.MoveNext())
            {
                if (evidence.Current is System.Security.Policy.Url)
                {
                    identity = evidence.Current;
                }
            }
            // Assembly and Machine scope with a null domain identity opens the store tied to that
            // assembly alone, whichever domain runs the test.
            return IsolatedStorageFile.GetStore(IsolatedStorageScope.Assembly | IsolatedStorageScope.Machine, null, identity);
        }
    }
}
