/*
 * Static helpers for the application's image files, trial period and licence service replies. New
 * image file names get a context suffix, plus a numbered " (n)" when the name is taken. Corrected
 * images go in a subfolder of the image's directory, named after that directory plus " Corrected
 * Pictures". A temp folder under the system temp path holds working images and can be emptied.
 * GetTrialDaysRemaining keeps a per-machine record of used days in isolated storage and rewrites
 * it on every call. ValidateServiceResponse and RetriveErrorMsg read the XML returned by the
 * licence service, which the registration dialog uses to accept or reject a key.
 */
namespace ZALRIVIO.Utilities
{
    using System;
    using System.IO;
    using System.Windows;
    using Microsoft.Win32;
    using ZALRIVIO.Schema;
    using System.Net;
    using System.IO.IsolatedStorage;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using ZALRIVIO.Properties;
    using System.Drawing.Imaging;
    using System.Linq;
    using CustomWindowDialog;
    using System.Xml;
    using System.Security.Principal;
    using System.Security.AccessControl;

    /// <summary>
    /// This class represent the file utility
    /// </summary>
    public class FileUtility
    {
        /// <summary>
        /// These variables defines the constant name for corrected picture
        /// </summary>
        private static string _childDirectoryName = " Corrected Pictures";

        /// <summary>
        /// This method loads image from disk
        /// </summary>
        /// <param name="filePath">File path of the image</param>
        /// <returns>Image data</returns>
        public static byte[] LoadImageData(string filePath)
        {
            // Stays null, not an empty array, when the file does not exist, so callers must test
            // for null.
            byte[] data = null;

            if (File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        // Reads the whole file in one call, and the cast to int limits this to
                        // files whose length fits in an int.
                        data = br.ReadBytes((int)fs.Length);
                        return data;
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// This method saves the image to disk.
        /// </summary>
        /// <param name="imageBytes">Image Bytes</param>
        /// <param name="filePath">File Path</param>
        public static void SaveImageData(byte[] imageBytes, string filePath)
        {
            // FileMode.Create truncates an existing file, so the new bytes fully replace it.
            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                fs.Write(imageBytes, 0, imageBytes.Length);
            }
        }

        /// <summary>
        /// This function gets file size in MB
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <returns>string file size in MB</returns>
        public static string GetFileSizeInMB(string filePath)
        {
            FileInfo info = new FileInfo(filePath);
            long lgnFileLength = info.Length;

            // Picks the largest unit the size reaches and formats with up to two decimals. "##.##"
            // drops trailing zeros, so 1536 bytes gives "1.5 KB" and 3145728 bytes gives "3 MB". A
            // missing file throws FileNotFoundException from info.Length above.
            if (lgnFileLength >= (1024 * 1024 * 1024))
            {
                decimal decVal = decimal.Divide(lgnFileLength, 1024 * 1024 * 1024);
                return string.Format("{0:##.##} GB", decVal);
            }
            else if (lgnFileLength >= (1024 * 1024))
            {
                decimal decVal = decimal.Divide(lgnFileLength, 1024 * 1024);
                return string.Format("{0:##.##} MB", decVal);
            }
            else if (lgnFileLength >= 1024)
            {
                decimal decVal = decimal.Divide(lgnFileLength, 1024);
                return string.Format("{0:##.##} KB", decVal);
            }
            else if (lgnFileLength > 0 && lgnFileLength < 1024)
            {
                decimal decVal = lgnFileLength;
                return string.Format("{0:##.##} Bytes", decVal);
            }
            else
            {
                // Reached only for an empty file, because Length is never negative. The literal is
                // needed since formatting 0 with "##.##" would print nothing.
                return "0 Bytes";
            }
        }

        /// <summary>
        /// Save file from URL.
        /// </summary>
        /// <param name="url">URL path</param>
        /// <param name="destinationFileName">destination file path</param>
        /// <param name="errMsg">This specifies error message if any</param>
        /// <returns>true on success else false</returns>
        public static bool SaveFileFromURL(string url,string destinationFileName,out string errMsg)
        {
            errMsg = string.Empty;
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
            // Timeout is in milliseconds, so the request waits at most 6 seconds for the response.
            httpRequest.Timeout = 6000;

            try
            {
                // Any failure while sending, reading or writing is caught below and turned into
                // false with errMsg. On success errMsg stays empty.
                using (HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                {
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        using (Stream stream = httpResponse.GetResponseStream())
                        {
                            using (FileStream fs = new FileStream(destinationFileName, FileMode.Create, FileAccess.Write))
                            {
                                byte[] buffer = new byte[4096];
                                int bytesRead;
                                // Copies in 4096-byte chunks until Read returns 0 at end of
                                // stream, writing only the bytes actually read in each pass.
                                while (0 < (bytesRead = stream.Read(buffer, 0, buffer.Length)))
                                {
                                    fs.Write(buffer, 0, bytesRead);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errMsg = "Error saving file from URL:" + ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets new path to save image. Adds increment if file already exists
        /// </summary>
        /// <param name="fileNameWithExtension">Name with extnesion</param>
        /// <param name="contextStringToAttach">string to attach to attach</param>
        /// <returns>new Path</returns>
        public static string GetNewTempDirPathToSaveImage(string fileNameWithExtension, string contextStringToAttach)
        {
            // For ("photo.jpg", "_fixed") this gives photo_fixed.jpg, then photo_fixed (1).jpg,
            // photo_fixed (2).jpg while earlier names exist. The path is only computed: the folder
            // is not created and no file is reserved.
            int increment = 0;
            string tempDirToSaveImages = Path.Combine(Path.GetTempPath(), Settings.Default.TempDirToSaveImages);
            string savefileName = Path.GetFileNameWithoutExtension(fileNameWithExtension);
            string extension = Path.GetExtension(fileNameWithExtension);

            string outputFilePath = Path.Combine(tempDirToSaveImages, savefileName + contextStringToAttach +  extension);
            while (File.Exists(outputFilePath))
            {
                increment++;
                outputFilePath = Path.Combine(tempDirToSaveImages, savefileName + contextStringToAttach +  " (" + increment + ")" + extension);
            }

            return outputFilePath;
        }

        /// <summary>
        /// Gets new path to save image. Adds increment if file already exists
        /// </summary>
        /// <param name="dirFullPath">directory path to save file</param>
        /// <param name="fileNameWithExtension">Name with extnesion</param>
        /// <param name="contextStringToAttach">string to attach to attach</param>
        /// <returns>new Path</returns>
        public static string GetNewPathToSaveImage(string dirFullPath, string fileNameWithExtension, string contextStringToAttach)
        {
            // Same naming and numbering as GetNewTempDirPathToSaveImage, but inside dirFullPath.
            int increment = 0;
            string savefileName = Path.GetFileNameWithoutExtension(fileNameWithExtension);
            string extension = Path.GetExtension(fileNameWithExtension);

            string outputFilePath = Path.Combine(dirFullPath, savefileName + contextStringToAttach + extension);
            while (File.Exists(outputFilePath))
            {
                increment++;
                outputFilePath = Path.Combine(dirFullPath, savefileName + contextStringToAttach + " (" + increment + ")" + extension);
            }

            return outputFilePath;
        }

        /// <summary>
        /// This function builds corrected image directory path
        /// </summary>
        /// <param name="actualImagePath">actual image Path</param>
        /// <returns>new corrected image dir</returns>
        public static string BuildCorrectedImageDirPath(string actualImagePath)
        {
            // For C:\Pics\Holiday\a.jpg the result is C:\Pics\Holiday\Holiday Corrected Pictures,
            // and the leading space in _childDirectoryName separates the two names.
            // GetChildCorrectedDirectory applies the same rule, so both agree on the folder. Only
            // the path is built here; nothing is checked or created.
            FileInfo fileInfo = new FileInfo(actualImagePath);

            //build the directory path for corrected image
            var directory = fileInfo.DirectoryName;
            directory = Path.Combine(directory, fileInfo.Directory.Name + _childDirectoryName);

            return directory;
        }

        /// <summary>
        /// This function tries to find corrected file either in the current directory or sub directory
        /// </summary>
        /// <param name="isChildImageFile">This indicates the image is in the child directory or not</param>
        /// <returns>string containig path of corrected file or "" if not file or directory is not there</returns>
        public static string GetChildOrParentDirectory(string currentDirectoryPath, string fileName, out bool? isChildImageFile)
        {
            // Three outcomes are possible. If the corrected folder holds the file, the full file
            // path is returned with isChildImageFile true. If the folder exists without the file,
            // the folder path is returned. If there is no folder, an empty string is returned.
            // isChildImageFile is never set to false, only left null.
            isChildImageFile = null;
            string childDirectory = string.Empty;
            childDirectory = GetChildCorrectedDirectory(currentDirectoryPath);

            if (!string.IsNullOrEmpty(childDirectory))
            {
                if (File.Exists(Path.Combine(childDirectory,fileName)))
                {
                    isChildImageFile = true;
                    return Path.Combine(childDirectory, fileName);
                }
            }
            return childDirectory;
        }

        public static string GetChildCorrectedDirectory(string currentDirectoryPath)
        {
           // Both the current and the corrected folder path must be under 248 characters before a
           // DirectoryInfo is built. A longer path returns empty, as if the folder were absent.
           if(currentDirectoryPath.Length < 248)
            {
            //check in the sub directory
            // i.e a directory will be created on the root of the main directory with Directory name
            DirectoryInfo info = new DirectoryInfo(currentDirectoryPath);
            if (info.Exists)
            {
                    // Same "<folder name> Corrected Pictures" rule as BuildCorrectedImageDirPath,
                    // looked up inside currentDirectoryPath.
                    var childCorrectedDirectory = Path.Combine(currentDirectoryPath, info.Name + _childDirectoryName);

                    if(childCorrectedDirectory.Length < 248)
                    {
                        DirectoryInfo childInfo = new DirectoryInfo(childCorrectedDirectory);

                        if(childInfo.Exists)
                        {
                            return childCorrectedDirectory;
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// This function tries to delete the file
        /// </summary>
        /// <param name="filePath">filePath of the file</param>
        /// <param name="errMsg">This specifies error message if any</param>
        public static bool DeleteFile(string filePath, out string errMsg)
        {
            // A file that is already absent counts as deleted and returns true. Only a failed
            // File.Delete returns false with errMsg.
            errMsg = string.Empty;
            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                    return true;
                }
                catch (Exception ex)
                {
                    errMsg = "Unable to delete file.\n" + ex.Message;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns 90 minus the days used, keeping the days in an isolated-storage file so the
        /// count survives restarts. No lower bound is applied, so after 100 days it returns -10.
        /// Every call rewrites the file.
        /// </summary>
        public static int GetTrialDaysRemaining()
        {
            //inital Days
            int diffnumberOfDaysRemaining = 90;
            // Despite its name, this holds the days elapsed since the earliest recorded day, not
            // the days left.
            int numberOfDaysRemaining = -1;
            
            //install key will be the key 
            string INSTALADATEFILE = "InstallMap.zap";
            DateTime installationDate;
            DateTime todayDate = DateTime.Today;

            //check if key (install date) exist in isolated storage
            //if key exist. Processed
            Dictionary<string, DateTime> installMap = new Dictionary<string, DateTime>();
            // Machine and assembly scope gives one store shared by every user of this assembly on
            // the machine.
            var installMapExist = IsolatedStorageFile.GetStore(IsolatedStorageScope.Assembly | IsolatedStorageScope.Machine, null, null);
            if (installMapExist.GetFileNames(INSTALADATEFILE).Length != 0)
            {
                using (Stream stream = new IsolatedStorageFileStream(INSTALADATEFILE, FileMode.Open, installMapExist))
                {
                    if (stream != null)
                    {
                        IFormatter formatter = new BinaryFormatter();
                        // The file holds a dictionary keyed by the day formatted as ddMMMyyyy, one
                        // entry per calendar day, whose value is that day's date.
                        installMap = (Dictionary<string, DateTime>)formatter.Deserialize(stream);
                    }
                }
            }

            //means the file has already been using the product
            if(installMap.Count > 0)
            {
                //get the min installation date or first day od installation
                installationDate = installMap.Values.Min();

                //calculate diff
                TimeSpan diff = todayDate - installationDate;
                // Both dates are midnight values from DateTime.Today, so Days is a whole count: an
                // earliest entry 10 days ago gives 10.
                numberOfDaysRemaining = diff.Days;
            }
            else
            {
                //if its first install or day which has not been recorded in file.
                installationDate = todayDate;
                // An empty map means a first run. Today becomes the start with nothing used yet,
                // today is added below, and 90 is returned.
                numberOfDaysRemaining = 0;
            }

            //clock set back before the first recorded day
            if(numberOfDaysRemaining < 0)
            {
                //every recorded day counts as used
                diffnumberOfDaysRemaining = diffnumberOfDaysRemaining - installMap.Count;
            }
            else
            {
                //adding new key 
                if (!installMap.ContainsKey(todayDate.ToString("ddMMMyyyy")))
                {
                    // Today is added only once, so repeated launches on the same day don't grow
                    // the map.
                    installMap.Add(todayDate.ToString("ddMMMyyyy"), todayDate);
                }

                // The latest entry can lie after today if the clock was moved back but not before
                // the earliest entry. The returned count still uses today.
                DateTime lastUsageDate = installMap.Values.Max();

                // Fills every day strictly between the earliest and latest entries, so skipped
                // days count as used. An earliest entry 10 days ago with today as latest adds days
                // 1 to 9, giving 11 entries.
                for (int iDay = 1; iDay < (lastUsageDate - installationDate).Days; iDay++)
                {
                    DateTime newDate = installationDate.AddDays(iDay);
                    if (!installMap.ContainsKey(newDate.ToString("ddMMMyyyy")))
                        installMap.Add(newDate.ToString("ddMMMyyyy"), newDate);
                }
                
                // In the forward case the result is 90 minus elapsed days, for example 80 after 10
                // days. When the clock is before the earliest entry, the branch above subtracts
                // the number of recorded days instead, so 11 recorded days give 79 and no new day
                // is stored.
                diffnumberOfDaysRemaining = diffnumberOfDaysRemaining - numberOfDaysRemaining;
            }

            //save initial or updated info before returning
            using (Stream stream = new IsolatedStorageFileStream(INSTALADATEFILE, FileMode.Create, installMapExist))
            {
                // FileMode.Create replaces the previous file with the whole map, on the set-back
                // path as well.
                IFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, installMap);
            }

            return diffnumberOfDaysRemaining;
        }

        /// <summary>
        /// This function safely copy file
        /// </summary>
        /// <param name="fromFilePath">from file dir path</param>
        /// <param name="toFilePath">to file dir path</param>
        /// <param name="overrite">overwrite set to true</param>
        /// <param name="errorMsg">error msg if any</param>
        public static bool CopyFile(string fromFilePath, string toFilePath, bool overrite, out string errorMsg)
        {
            // With overrite false, an existing target makes File.Copy throw. That failure, like
            // any other copy failure, is reported as false with errorMsg.
            errorMsg = string.Empty;
            try
            {
                File.Copy(fromFilePath, toFilePath, overrite);
                return true;
            }
            catch (Exception ex)
            {
                errorMsg = "Unable to copy file.\n" + ex.Message;
            }

            return false;
        }

        /// <summary>
        /// This function checks whether the app has write permission.
        /// </summary>
        /// <returns>true if has permission. false otherwise</returns>
        public static bool CheckWritePermission(string dirFullPath)
        {
            // Resolves the current Windows account to its SID, so ACL entries can be matched by
            // identity.
            NTAccount ntAccount = new NTAccount(WindowsIdentity.GetCurrent().Name);
            SecurityIdentifier identifier = ntAccount.Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
            bool isWriteAccessAllowed = false;
            try
            {
                // Includes both explicit and inherited rules, with identities expressed as SIDs.
                // Only rules naming the user's own SID are weighed.
                var resultant = Directory.GetAccessControl(dirFullPath).GetAccessRules(true, true, typeof(SecurityIdentifier));
                foreach (FileSystemAccessRule accessRule in resultant)
                {
                    // Modify and FullControl include every Write right; a rule that denies any of
                    // them wins.
                    if (identifier.CompareTo(accessRule.IdentityReference as SecurityIdentifier) == 0)
                    {
                        // A deny rule carrying any Write bit returns false at once, even when an
                        // allow rule came earlier.
                        if (accessRule.AccessControlType == AccessControlType.Deny &&
                            (accessRule.FileSystemRights & FileSystemRights.Write) != 0)
                        {
                            return false;
                        }
                        // FileSystemRights.Write combines several write bits, and a rule counts
                        // only if it carries all of them.
                        if ((accessRule.FileSystemRights & FileSystemRights.Write) == FileSystemRights.Write)
                        {
                            isWriteAccessAllowed = true;
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Failing to read the ACL, for example without permission to view it, is reported
                // as no write access.
                isWriteAccessAllowed = false;
            }
            catch (Exception)
            {
                isWriteAccessAllowed = false;
            }

            // False when no rule for the user's SID grants the full Write set.
            return isWriteAccessAllowed;
        }

        /// <summary>
        /// This function tries to clear the temporay directory
        /// </summary>
        public static void ClearZALRIVIOTempDirectory()
        {
             // Same folder that GetNewTempDirPathToSaveImage builds paths in.
             string tempDirToSaveImages = Path.Combine(Path.GetTempPath(), Settings.Default.TempDirToSaveImages);

            if(Directory.Exists(tempDirToSaveImages))
            {
                string errorMsg = string.Empty;

                // Only top-level files are removed, and subfolders stay.
                foreach (string file in Directory.GetFiles(tempDirToSaveImages))
                {
                    errorMsg = string.Empty;
                    // Per-file errors are ignored, so one locked file doesn't stop the rest from
                    // being deleted.
                    DeleteFile(file, out errorMsg);
                }
            }
        }
         
        /// <summary>
        /// Used for validation of web Service Respnse
        /// Checks if Value of result Id attribute is 0
        /// </summary>
        /// <param name="response">xml response as string</param>
        /// <returns>true if Id is 0, false otherwise</returns>
        public static bool ValidateServiceResponse(string response)
        {
            // Expects a reply such as <ZALRIVIO><Result Id="0"/></ZALRIVIO>, and only Id 0 returns
            // true. Malformed XML, a missing Result element or Id attribute, and a non-numeric Id
            // all end as false, the missing cases through the exception caught below.
            try
            {
                int id = -1;
                XmlDocument doc = new XmlDocument();
                // A null XmlResolver stops LoadXml from fetching external DTDs or entities named
                // in the reply.
                doc.XmlResolver = null;
                doc.LoadXml(response);
                XmlNode resultsNode = doc.SelectSingleNode("//ZALRIVIO/Result");

                if (Int32.TryParse(resultsNode.Attributes["Id"].Value.ToString(), out id))
                {
                    if (id == 0)
                        return true;
                }
            }
            catch
            { 
                return false;
            }
            return false;
        }

        /// <summary>
        /// This method retrives error msg from the response
        /// </summary>
        public static string RetriveErrorMsg(string response)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(response);
                // Takes the text of the first ErrorMessage element under a ZALRIVIO element. A
                // missing element or an unparsable reply yields empty, which callers replace with
                // their own default text.
                XmlNode node = doc.SelectSingleNode("//ZALRIVIO/ErrorMessage");
                return node.InnerText;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// This function retrive image code info about the mime type
        /// </summary>
        /// <param name="mimeType">mime type that image encoding</param>
        /// <returns>image codec info for the mimetype</returns>
        public static ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;
            // Exact, case-sensitive match against the installed GDI+ encoders, for example
            // "image/jpeg". Returns null when no encoder has that MIME type.
            encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                {
                    return encoders[j];
                }
            }
            return null;
        }
    }
}
