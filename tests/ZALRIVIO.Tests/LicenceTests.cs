using ZALRIVIO.Licence;
using Xunit;

namespace ZALRIVIO.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void AStoredKeyReadsBackButDoesNotLetAnUnidentifiedMachineLaunch()
        {
            LicenceManager licence = LicenceManager.Instance;

            Assert.True(licence.writeLicenceInfo("MACHINE-7", "KEY-1234-ABCD"));
            Assert.True(licence.ReadMachineStore());
            Assert.Equal("MACHINE-7", licence.CurrentMachineRegistration.MachineId);
            Assert.Equal("KEY-1234-ABCD", licence.CurrentMachineRegistration.LicenceKey);

            // The hard disk serial can't be read here, so no stored key opens the program offline.
            licence.ReadUniqueMachineId();
            Assert.False(licence.CanApplicationLaunchInOfflineMode());

            licence.RemoveLicenceInfo();
            Assert.Equal(string.Empty, licence.CurrentMachineRegistration.MachineId);
            Assert.Equal(string.Empty, licence.CurrentMachineRegistration.LicenceKey);
        }
    }
}
