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

            Assert.Equal(Path.Combine(folder, "name (1).jpg"), FileUtility.GetNewPathToSaveImage(folder, "name.jpg", string.Empty));

            Directory.Delete(folder, true);
        }
    }
}
