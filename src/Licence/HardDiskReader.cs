/*
 * Reads a hard disk serial number through two WMI queries. Win32_DiskDrive entries become
 * HardDrive objects in enumeration order, then Win32_PhysicalMedia entries are matched to those
 * objects by position to fill in serial numbers. The first serial that is not blank after trimming
 * is returned, or an empty string when no drive has one.
 */
namespace ZALRIVIO.Licence
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Management;
    using System.Security.Cryptography;

    /// <summary>
    /// Retrives the hard disk attributes.
    /// </summary>
    public class HardDiskReader
    {
        /// <summary>
        /// Get the Hard disk serial number.
        /// </summary>
        /// <returns>string containing harddisk serial</returns>
        public static string GetHDDSerialNumber()
        {
            string hddKey =string.Empty;
            
            ArrayList hdCollection = new ArrayList();
            HardDrive hd;
            // Each drive's model and interface type are recorded in enumeration order, and that
            // order is the only link to the serial numbers read in the next loop.
            ManagementObjectSearcher searcher1 = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
            foreach (ManagementObject wmi_hd in searcher1.Get())
            {
                hd = new HardDrive();
                hd.Model = wmi_hd["Model"].ToString();
                hd.Type = wmi_hd["InterfaceType"].ToString();
                hdCollection.Add(hd);
            }

            searcher1 = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
            int i = 0;
            foreach (ManagementObject wmi_hd in searcher1.Get())
            {
                // get the hardware collection object
                hd = (HardDrive)hdCollection[i];
                // A missing SerialNumber property is stored as empty, so the selection loop below
                // skips that drive.
                if (wmi_hd["SerialNumber"] == null)
                        hd.SerialNo ="";
                else
                        hd.SerialNo =wmi_hd["SerialNumber"].ToString();
                ++i;
                // Stops once every listed drive has a serial, so extra physical media entries
                // never index past the end of hdCollection.
                if (i >= hdCollection.Count) break;
            }

            for (i = 0; i < hdCollection.Count; i++)
            {
                // Serials can carry padding spaces, so each is trimmed before the test: with
                // serials "   " and " ABC ", the first trims to empty and "ABC" is returned.
                hddKey = (((HardDrive)hdCollection[i]).SerialNo ?? string.Empty).Trim();
                if (!string.IsNullOrEmpty(hddKey))
                    break;
            }

            return (hddKey);
        }
    }

    class HardDrive
    {
        private string model;

        public string Model
        {
            get { return model; }
            set { model = value; }
        }
        private string type;

        public string Type
        {
            get { return type; }
            set { type = value; }
        }
        private string serialNo;

        public string SerialNo
        {
            get { return serialNo; }
            set { serialNo = value; }
        }
    }
}
