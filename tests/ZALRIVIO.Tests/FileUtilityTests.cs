/*
 * Checks FileUtility helpers for reading a service's XML answer, choosing a free name to save
 * under, and writing or copying picture bytes. Each file test makes a randomly named folder under
 * the temp path, works only inside it and deletes it at the end.
 */
using System.IO;
using ZALRIVIO.Utilities;
using Xunit;

namespace ZALRIVIO.Tests
{
    public class FileUtilityTests
    {
        [Fact]
        public void OnlyAResultIdOfZeroIsASuccessfulServiceAnswer()
        {
            // Only a Result Id of 0 counts as success; an Id of 1 or text that isn't XML at all
            // both count as failure, and the error text is taken from the ErrorMessage element.
            Assert.True(FileUtility.ValidateServiceResponse("<ZALRIVIO><Result Id=\"0\"/></ZALRIVIO>"));
            Assert.False(FileUtility.ValidateServiceResponse("<ZALRIVIO><Result Id=\"1\"/></ZALRIVIO>"));
            Assert.False(FileUtility.ValidateServiceResponse("no connection"));
            Assert.Equal("Key in use", FileUtility.RetriveErrorMsg("<ZALRIVIO><Result Id=\"1\"/><ErrorMessage>Key in use</ErrorMessage></ZALRIVIO>"));
        }

        [Fact]
        public void ASaveNameThatIsTakenGetsANumber()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "name.jpg"), "taken");

            // With name.jpg already present, the answer is name (1).jpg in the same folder.
            Assert.Equal(Path.Combine(folder, "name (1).jpg"), FileUtility.GetNewPathToSaveImage(folder, "name.jpg", string.Empty));

            Directory.Delete(folder, true);
        }

        [Fact]
        public void AWriteReplacesAllOfALargerFileAndACopyOverwritesOnlyWhenAsked()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string first = Path.Combine(folder, "first.jpg"), second = Path.Combine(folder, "second.jpg");
            File.WriteAllText(first, "a longer picture");
            File.WriteAllText(second, "kept");
            byte[] picture = { 1, 2, 3 };

            // The old file is longer than the three new bytes, so an exact match shows that the
            // write truncates instead of leaving old bytes at the end.
            FileUtility.SaveImageData(picture, first);
            Assert.Equal(picture, File.ReadAllBytes(first));

            string errMsg;
            // Without overwrite, copying onto an existing file answers false, fills errMsg and
            // leaves second as it was; with overwrite the same copy succeeds and replaces it.
            Assert.False(FileUtility.CopyFile(first, second, false, out errMsg));
            Assert.NotEqual(string.Empty, errMsg);
            Assert.Equal("kept", File.ReadAllText(second));
            Assert.True(FileUtility.CopyFile(first, second, true, out errMsg));
            Assert.Equal(picture, File.ReadAllBytes(second));

            Directory.Delete(folder, true);
        }
    }
}
