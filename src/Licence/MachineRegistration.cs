/*
 * Pairs a machine id with a licence key as two public string fields.
 */
namespace ZALRIVIO.Licence
{
    public struct MachineRegistration
    {
        public string MachineId;
        public string LicenceKey;
    }
}
