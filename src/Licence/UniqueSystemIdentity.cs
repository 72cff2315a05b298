using System;

namespace ZALRIVIO.Licence
{
    /// <summary>
    /// The identity of this machine that a licence is bound to.
    /// </summary>
    public static class UniqueSystemIdentity
    {
        /// <summary>
        /// The hard disk serial number, or empty where it can't be read.
        /// </summary>
        public static string Value()
        {
            try
            {
                return HardDiskReader.GetHDDSerialNumber();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
