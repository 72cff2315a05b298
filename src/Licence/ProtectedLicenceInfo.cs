/*
 * Keeps one licence text in a single file in this assembly's machine-scoped isolated store, so
 * every user account on the machine shares it. Writing deletes any existing file first. Reading
 * returns the stored text, or an empty string when there is none. Deleting removes the file if it
 * is present.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
namespace ZALRIVIO.Licence
{
    // Methods are used to write User info at Isolated storage, if user copies other users license info will be gone, this helps in changing user.
    // Reading Existing use and delete.
    public class ProtectedLicenceInfo
    {
        const string ISOLATED_FILE_NAME = "ZalrivioLicence.lic";

        static bool IsLicenceFileExist()
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetMachineStoreForAssembly();

            var FileList = isoStore.GetFileNames(ISOLATED_FILE_NAME);
            // The file name is passed as the search pattern, so any match means the licence file
            // exists.
            if (FileList.Count() > 0) return true;
            return false;
        }

        public static bool WriteToLicence(string licenceInfo)
        {
            try
            {
                // If the old file cannot be deleted, nothing is written and false is returned.
                if (DeleteLicenceInfo())
                {
                    IsolatedStorageFile isoStore = IsolatedStorageFile.GetMachineStoreForAssembly();
                    var isoStream = new IsolatedStorageFileStream(ISOLATED_FILE_NAME, FileMode.Create, isoStore);
                    var writer = new StreamWriter(isoStream);
                    // WriteLine appends a line terminator, so ReadLicence returns the text with
                    // that terminator at its end.
                    writer.WriteLine(licenceInfo);
                    writer.Close();
                    return true;
                }
            }
            catch
            {
                // Writing failed.
            }
            return false;
        }
        ///Deletes the license info.
        public static bool DeleteLicenceInfo()
        {
            try
            {
                IsolatedStorageFile isoStore = IsolatedStorageFile.GetMachineStoreForAssembly();
                var fileList = isoStore.GetFileNames(ISOLATED_FILE_NAME);
                foreach (var item in fileList)
                {
                    isoStore.DeleteFile(item);
                }
                // This is also true when no licence file exists, since the loop then deletes
                // nothing.
                return true;
            }
            catch
            {
                //Deleting failed
                return false;
            }
        }

        public static string ReadLicence()
        {
            // Unlike the other methods, failures while opening or reading here are not caught and
            // reach the caller.
            if (IsLicenceFileExist())
            {
                IsolatedStorageFile isoStore = IsolatedStorageFile.GetMachineStoreForAssembly();
                var isoStream = new IsolatedStorageFileStream(ISOLATED_FILE_NAME, FileMode.Open, isoStore);
                var Reder = new StreamReader(isoStream);
                var data = Reder.ReadToEnd();
                Reder.Close();
                return data;
            }
            else
                return string.Empty;
        }
    }
}
