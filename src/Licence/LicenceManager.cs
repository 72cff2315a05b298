/*
 * Holds one process-wide licence state: this machine's identity, the registration decrypted from
 * local protected storage, and trial-usage counters reported by a remote proxy service. Callers
 * read the machine id first (ReadUniqueMachineId) and then the stored registration
 * (ReadMachineStore). The offline, trial and online checks compare these two values and ask the
 * service for licence status or usage. A failed online check removes the stored licence and shows
 * a registration dialog on the UI thread. A passing check looks for an update manifest and, if the
 * user agrees, downloads the installer on a background worker, starts it and shuts the application
 * down.
 */
using System;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Windows.Threading;
using System.Xml;
using ZALRIVIO.AutoUpdate;
using System.Windows;
using System.Reflection;
using ZALRIVIO.Utilities;
using System.Diagnostics;
using ZALRIVIO.Properties;

namespace ZALRIVIO.Licence
{
    /// <summary>
    /// Singleton with a private constructor, reached only through Instance.
    /// </summary>
    public sealed class LicenceManager
    {
        /// <summary>
        /// Created lazily on the first read of Instance and kept for the rest of the process.
        /// </summary>
        private static LicenceManager _licenceManager;
        public bool IsReadMachineId { get; private set; }
        public string MachineId { get; private set; }
        public string EncryptedMachineLicenceUniqueId { get; private set; }

        /// <summary>
        /// Filled by ReadMachineStore from the decrypted store. Both of its fields are cleared to
        /// empty at the start of every read, so a failed read leaves no stale registration behind.
        /// </summary>
        public MachineRegistration CurrentMachineRegistration;


        /// <summary>
        /// -1 means the usage is unknown: it has not been fetched yet, MachineId is empty or the
        /// service reply was invalid. CanApplicationContinueTrail refuses to run when either
        /// counter is -1.
        /// </summary>
        public int TrialLaunches { get; private set; }
        public int TrialCorrections { get; private set; }

        public bool IsValidMachineLicenceCombination { get; private set; }

        /// <summary>
        /// Static and publicly settable. It becomes true once a launch has been recorded with the
        /// service, or once the licence-status query gets any non-empty reply, so each process
        /// records at most one launch.
        /// </summary>
        public static bool IsApplicationLaunchVerified { get; set; }

        /// <summary>
        /// Target path of the downloaded installer. UpdateApplication must set it before
        /// DownloadUpgrade starts, because the worker and its completion handler both read it.
        /// </summary>
        string _finalFileToSave = string.Empty;

        /// <summary>
        /// Lets UpdateApplication be marshalled onto the application dispatcher with its manifest
        /// argument.
        /// </summary>
        private delegate void UpdateApplicationDel (ProductUpdateManifest upgradeManifest);

        private LicenceManager()
        {
            MachineId = EncryptedMachineLicenceUniqueId = string.Empty;
            TrialLaunches = TrialCorrections = -1;
            // Starts as valid, so the licence counts as acceptable until
            // CheckValidMachineLicenceValidationAndUpdate has queried the service.
            IsValidMachineLicenceCombination = true;
            IsReadMachineId = false;
            IsApplicationLaunchVerified = false;
        }

        public static LicenceManager Instance
        {
            get
            {
                if (_licenceManager == null)
                {
                    _licenceManager = new LicenceManager();
                }
                return _licenceManager;
            }
        }

        /// <summary>
        /// Must run before the offline, trial and usage checks, which return false or set -1
        /// counters while MachineId is empty.
        /// </summary>
        public void ReadUniqueMachineId()
        {

            MachineId = UniqueSystemIdentity.Value();
            IsReadMachineId = true;

        }

        /// <summary>
        /// The stored value decrypts to machineId + "zalrivio" + licenceKey, as written by
        /// writeLicenceInfo. For example, a decrypted "ABCzalrivioK1" gives MachineId "ABC" and
        /// LicenceKey "K1". If the separator is missing, IndexOf returns -1, Substring throws, and
        /// the catch returns false with the fields still empty. Trial counters are reset to -1 on
        /// every call.
        /// </summary>
        public bool ReadMachineStore()
        {

            try
            {
                TrialLaunches = TrialCorrections = -1;
                EncryptedMachineLicenceUniqueId = string.Empty;
                CurrentMachineRegistration.MachineId = CurrentMachineRegistration.LicenceKey = string.Empty;


                EncryptedMachineLicenceUniqueId = ProtectedLicenceInfo.ReadLicence();

                if (!string.IsNullOrEmpty(EncryptedMachineLicenceUniqueId))
                {
                    string DecryptedMachineLicenceUniqueId = CryptographyUtility.Decrypt(EncryptedMachineLicenceUniqueId);
                    string readMachineId, readLicenceKey;
                    readMachineId = DecryptedMachineLicenceUniqueId.Substring(0, DecryptedMachineLicenceUniqueId.IndexOf("zalrivio"));
                    // The split is made at the first occurrence of the separator, and the key is
                    // everything after it.
                    readLicenceKey = DecryptedMachineLicenceUniqueId.Substring(DecryptedMachineLicenceUniqueId.IndexOf("zalrivio") + "zalrivio".Length);

                    CurrentMachineRegistration.MachineId = readMachineId;
                    CurrentMachineRegistration.LicenceKey = readLicenceKey;

                    return true;
                }
                return false;
            }
            catch
            {
            }
            return false;
        }


        /// <summary>
        /// True only when MachineId has been read, matches the stored registration's id exactly
        /// (ordinal, case-sensitive ==) and a licence key is stored. No network call is made.
        /// </summary>
        public bool CanApplicationLaunchInOfflineMode()
        {
            if (string.IsNullOrEmpty(MachineId))
            {
               return false;
            }

            if (!string.IsNullOrEmpty(CurrentMachineRegistration.MachineId) && !string.IsNullOrEmpty(CurrentMachineRegistration.LicenceKey))
            {
                if (MachineId == CurrentMachineRegistration.MachineId && !string.IsNullOrEmpty(CurrentMachineRegistration.LicenceKey))
                {
                    return true;
                }
                else
                { 
                    return false; 
                }
            }
            else
            {
                //registration not done at all.
               return false; 
            }
        }


        public bool CanApplicationContinueTrail(out string errMsg)
        { // this will check for trial period.

           // Reads the current counts first. onlyGetUsage=true makes the service call with no
           // launch and no corrections, so nothing is counted at this step.
           errMsg = string.Empty;
           GetOrSetUsageRecord(true, false, 0);
           
           if(TrialLaunches == -1 || TrialCorrections == -1)
            {
                errMsg = "Unable to Identify application registration and or application usage.";
                return false;
            }

            // A counter equal to its maximum is already refused. With MaxLaunches 5, TrialLaunches
            // 5 fails while 4 passes.
            if (TrialLaunches >= (Application.Current as App).MaxLaunches || TrialCorrections >= (Application.Current as App).MaxCorrections)
            {
                errMsg = "You have exceeded the trial launches and or trial corrections. Please register the application.";
                return false;
            }
            else if (TrialLaunches < (Application.Current as App).MaxLaunches && TrialCorrections < (Application.Current as App).MaxCorrections)
            {

                // The launch is recorded only once per process. The recording call also replaces
                // both counters with the values the server returns after counting it.
                if (!IsApplicationLaunchVerified)
                {
                    if (GetOrSetUsageRecord(false, true, 0))
                    { IsApplicationLaunchVerified = true; }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// When onlyGetUsage is true, isAppLaunch and corrections are ignored and RecordUsage
        /// receives (false, 0). The reply must hold a ZALRIVIO/Usage element with both attributes.
        /// If an attribute value fails TryParse, that counter becomes 0 rather than -1.
        /// </summary>
        public bool GetOrSetUsageRecord(bool onlyGetUsage, bool isAppLaunch, int corrections)
        {
            bool funRes = false;
            int FuntrialLaunches = -1;
            int FuntrialCorrections = -1;

            if (!string.IsNullOrEmpty(MachineId))
            {
                string qUsage = string.Empty;
                if (onlyGetUsage)
                {
                    qUsage = ZALRIVIO.ProxyService.ZalrivioProxyClient.Instance.RecordUsage(MachineId, false, 0);
                }
                else
                {
                    qUsage = ZALRIVIO.ProxyService.ZalrivioProxyClient.Instance.RecordUsage(MachineId, isAppLaunch, corrections);
                }

                if (FileUtility.ValidateServiceResponse(qUsage))
                {
                    XmlDocument qUsageDoc = new XmlDocument();
                    qUsageDoc.LoadXml(qUsage);
                    XmlNode usageNode = qUsageDoc.SelectSingleNode("//ZALRIVIO/Usage");
                    int.TryParse(usageNode.Attributes["TrialLaunches"].Value.ToString(), out FuntrialLaunches);
                    int.TryParse(usageNode.Attributes["TrialCorrections"].Value.ToString(), out FuntrialCorrections);
                    funRes = true;
                }
            }

            // Assigned whatever the outcome, so an empty MachineId or an invalid reply resets both
            // counters to -1.
            TrialLaunches = FuntrialLaunches;
            TrialCorrections = FuntrialCorrections;
            return funRes;

        }

        #region Download and upgrade Application

        /// <summary>
        /// Runs on the UI thread through the dispatcher. It does nothing unless the user answers
        /// Yes to the warning.
        /// </summary>
        private void UpdateApplication(ProductUpdateManifest upgradeManifest)
        {
            
            //For this to work the installation process of the products should be silent.

            MessageBoxResult msgRes = CustomWindowDialog.CustomMessageBox.ShowWarning(null, Properties.Resources.UpdatesAvailable);
            if (msgRes == MessageBoxResult.Yes)
            {
                ZalrivioProgress progressDialog = (Application.Current as App).GlobalZalrivioProgressDialog;
                progressDialog.ShowProgressDialogCrossThread("ZALRIVIO Updates");
                progressDialog.UpdateStatusCrossThread("Downloading updates...");


                progressDialog.UpdateStatusCrossThread("Downloading updates...");
                
                progressDialog.UpdateStatusCrossThread("Downloading updates...");

                // GetTempFileName creates a uniquely named file, and only its name is reused here
                // with the extension swapped. For example, tmpA1.tmp with FileExtension "msi"
                // becomes tmpA1.msi in the same temp folder.
                string msiTempFile = System.IO.Path.GetTempFileName();
                FileInfo tempMsiFileInfo = new FileInfo(msiTempFile);
                string msiFile = System.IO.Path.GetFileNameWithoutExtension(msiTempFile) + "." + upgradeManifest.FileExtension;
                _finalFileToSave = System.IO.Path.Combine(tempMsiFileInfo.DirectoryName, msiFile);

                DownloadUpgrade(upgradeManifest);
            }
        }

        /// <summary>
        /// The download runs on a BackgroundWorker so the dialog stays responsive. Started from the
        /// UI thread, its RunWorkerCompleted handler is raised back on that thread.
        /// </summary>
        private void DownloadUpgrade(ProductUpdateManifest upgradeManifest)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.RunWorkerAsync(upgradeManifest);
                
              
        }
       
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            ProductUpdateManifest upgradeManifest = e.Argument as ProductUpdateManifest;
            string errMessage = string.Empty;


            if ((worker != null) && upgradeManifest != null)
            {

                // If the download fails, any partial file is deleted, so the completion handler
                // treats the file's absence as the failure signal.
                bool isSucessFull= FileUtility.SaveFileFromURL(upgradeManifest.DownloadLink, _finalFileToSave, out errMessage);

                if (!(isSucessFull) && System.IO.File.Exists(_finalFileToSave))
                {
                    FileUtility.DeleteFile(_finalFileToSave, out errMessage);
                }
            }
        }

       
            /// <summary>
            /// The file's existence is the only success test. The installer is started with the
            /// given arguments and the application shuts down straight after. Only
            /// ExternalException is caught here, which includes Win32Exception from Process.Start;
            /// other exceptions propagate.
            /// </summary>
            void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
            {
                ZalrivioProgress progressDialog = (Application.Current as App).GlobalZalrivioProgressDialog;
                progressDialog.HideProgressDialogCrossThread();

            


                if (File.Exists(_finalFileToSave))
                {
                    try
                    {
                        Process.Start(_finalFileToSave, "/S /V/Passive");
                        (Application.Current as App).Shutdown();
                    }
                    catch (System.Runtime.InteropServices.ExternalException ext)
                    {
                        CustomWindowDialog.CustomMessageBox.ShowError(null, "Error occured while updating the application.");

                    }

                }else
                {
                    CustomWindowDialog.CustomMessageBox.ShowError(null, "Error occured while updating the application.");
                }
          
            }


        #endregion

        public bool CheckValidMachineLicenceValidationAndUpdate()
        {
           // The result is stored, so IsValidMachineLicenceCombination always reflects the latest
           // query.
           IsValidMachineLicenceCombination = QueryWebServiceForMachineLicenceCombination();
           if (!IsValidMachineLicenceCombination)
           {
                // Deletes the stored licence and rereads the store, which empties
                // CurrentMachineRegistration and resets the trial counters to -1.
                RemoveLicenceInfo();
                (Application.Current as App).Dispatcher.Invoke(new Action(
                                                                          () =>
                                                                              {
                                                                                  // Scans the open windows so that repeated checks do
                                                                                  // not stack a second registration dialog over one
                                                                                  // that is already showing.
                                                                                  bool alreadyPresent = false;
                                                                                  WindowCollection winCol = (Application.Current as App).Windows;
                                                                                  foreach(Window win in winCol)
                                                                                  {
                                                                                      if(win.GetType().Equals(typeof(RegistrationDialog)))
                                                                                      { alreadyPresent = true; }
                                                                                  }



                                                                                  if (!alreadyPresent)
                                                                                  {
                                                                                      bool registrationResult = false;
                                                                                      RegistrationDialog rd = new RegistrationDialog();
                                                                                      rd.InitialiseAndShowDialog(null);


                                                                                      // A null DialogResult, from a dialog closed without
                                                                                      // a result, counts as failure just like false and
                                                                                      // shuts the application down.
                                                                                      if (rd.DialogResult != null)
                                                                                      {
                                                                                          if (rd.DialogResult.Value)
                                                                                          {
                                                                                              registrationResult = true;
                                                                                          }
                                                                                      }

                                                                                      if (!registrationResult)
                                                                                      { (Application.Current as App).Shutdown(); }
                                                                                  }
                                                                              }
                                    ), DispatcherPriority.ContextIdle, null);
                    
           }
           else
           {
                //Checked here if the copy is updated.
                //-----------------------------------------------------
                #region Check Update Again and Again

                try
                {
                    string manifestPath = Settings.Default.UpdatedManifestLink;
                    Assembly executingAssembly = Assembly.GetExecutingAssembly();
                    // The running assembly's version is the baseline that ProductUpdate compares
                    // the manifest against.
                    Version appInitialVersion = executingAssembly.GetName().Version;

                    ProductUpdate productUpdate = new ProductUpdate(manifestPath, appInitialVersion);
                    // A non-null manifest is treated as an available update. UpdateApplication is
                    // invoked synchronously on the dispatcher because it shows UI.
                    if (productUpdate.UpdateManifest != null)
                    {
                     
                       (Application.Current as App).Dispatcher.Invoke(new UpdateApplicationDel(UpdateApplication), DispatcherPriority.Normal, productUpdate.UpdateManifest);
                    }

                    
                }
                catch (Exception ex)
                {
                    // Errors from the update check reach the caller instead of being swallowed.
                    throw ex;
                }
                #endregion
                //-----------------------------------------------------
           }
           
            return IsValidMachineLicenceCombination;
        }


        /// <summary>
        /// Returns false without a stored registration. An empty reply and any exception return
        /// true, so an unreachable service does not invalidate the licence. A non-empty reply that
        /// fails validation returns false. A valid reply passes only if some ZALRIVIO/Status node
        /// has LicenceStatus "Activated", compared case-insensitively.
        /// </summary>
        public bool QueryWebServiceForMachineLicenceCombination()
        {
            if (!string.IsNullOrEmpty(CurrentMachineRegistration.MachineId) && !string.IsNullOrEmpty(CurrentMachineRegistration.LicenceKey))
            {
                try
                {
                    bool querResult = true;
                    string queryLicenceStatus = ZALRIVIO.ProxyService.ZalrivioProxyClient.Instance.GetLicenceStatus(CurrentMachineRegistration.MachineId, CurrentMachineRegistration.LicenceKey);

                    if (string.IsNullOrEmpty(queryLicenceStatus))
                    {
                        return true;
                    }

                    // Set for any non-empty reply, before it is validated.
                    IsApplicationLaunchVerified = true;

                    if (FileUtility.ValidateServiceResponse(queryLicenceStatus))
                    {
                        querResult = false;
                        XmlDocument responseDoc = new XmlDocument();
                        responseDoc.LoadXml(queryLicenceStatus);
                        XmlNodeList responseLicenceNode = responseDoc.SelectNodes("ZALRIVIO/Status");
                        foreach (XmlNode node in responseLicenceNode)
                        {
                            if (string.Compare(node.Attributes["LicenceStatus"].Value.ToString(), "Activated", true) == 0)
                            {
                                querResult = true;
                                break;
                            }
                        }

                        return querResult;
                    }
                    return false;
                }
                catch
                { }
                return true;
            }
            else
            {
                return false; // as if no registration is available the checks are always invalid.
            }
        }



        /// <summary>
        /// Falls back to the defaults when the reply is invalid or an exception occurs. The finally
        /// block also runs after the early return for an empty MachineId, so the counters are
        /// always overwritten. A value that fails TryParse gives 0, not the default.
        /// </summary>
        private void IntialiseMachineLicenceUsage()
        {
            int defaultLaunches = 5, defaultCorrections=50;
            try
            {

                if (string.IsNullOrEmpty(MachineId))
                {
                    CustomWindowDialog.CustomMessageBox.ShowError(null, "Unable to detect the Unique Identity of the system.");
                    return;
                }

                string qUsage = ZALRIVIO.ProxyService.ZalrivioProxyClient.Instance.RecordUsage(MachineId, false, 0);
                if (FileUtility.ValidateServiceResponse(qUsage))
                {
                    XmlDocument qUsageDoc = new XmlDocument();
                    qUsageDoc.LoadXml(qUsage);
                    XmlNode usageNode = qUsageDoc.SelectSingleNode("//ZALRIVIO/Usage");
                    int.TryParse(usageNode.Attributes["TrialLaunches"].Value.ToString(), out defaultLaunches);
                    int.TryParse(usageNode.Attributes["TrialCorrections"].Value.ToString(), out defaultCorrections);
                }
            }
            catch
            { }
            finally
            {
                TrialLaunches = defaultLaunches;
                TrialCorrections = defaultCorrections;
            }
        }

        /// <summary>
        /// With no stored licence, it compares the trial counters with the App maxima. With a
        /// stored licence, it splits the decrypted value as ReadMachineStore does and requires a
        /// case-insensitive id match and a non-empty key. It then needs an "Activated" status from
        /// a valid reply, while an invalid reply is accepted. A mismatched id or any exception
        /// gives false.
        /// </summary>
        private bool ValidateMachineLicenceUsage()
        {
            try
            {

                if (string.IsNullOrEmpty(EncryptedMachineLicenceUniqueId))
                {//During Evaluation this is what logically happens to validate machine usage.

                    if (TrialLaunches >= (Application.Current as App).MaxLaunches || TrialCorrections >= (Application.Current as App).MaxCorrections)
                    { return false; }
                    return true;
                }

                //New method to validate machine Usage, in case of network connectivity only: Checks the status of Registration from the webserver for newer devices.
                string DecryptedMachineLicenceUniqueId = CryptographyUtility.Decrypt(EncryptedMachineLicenceUniqueId);
                string machineId = DecryptedMachineLicenceUniqueId.Substring(0, DecryptedMachineLicenceUniqueId.IndexOf("zalrivio"));
                string licenceKey = DecryptedMachineLicenceUniqueId.Substring(DecryptedMachineLicenceUniqueId.IndexOf("zalrivio") + "zalrivio".Length);


                if (string.Compare(machineId, MachineId, true) == 0 && !string.IsNullOrEmpty(licenceKey))
                {
                    string qLicence = ZALRIVIO.ProxyService.ZalrivioProxyClient.Instance.GetLicenceStatus(machineId, licenceKey);
                    if (FileUtility.ValidateServiceResponse(qLicence))
                    {
                        XmlDocument qLicenceDoc = new XmlDocument();
                        qLicenceDoc.LoadXml(qLicence);
                        XmlNodeList qLicenceNodes = qLicenceDoc.SelectNodes("//ZALRIVIO/Status");
                        foreach (XmlNode node in qLicenceNodes)
                        {
                            if (string.Compare(node.Attributes["LicenceStatus"].Value.ToString(), "Activated", true) == 0)
                            {
                                return true;
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(licenceKey))
                    {
                        return true; ;//skip this step as there is no connectivity;
                    }
                    return false;
                }
            }
            catch
            { }
            return false;
        }


        /// <summary>
        /// Reports corrections without a launch. On a valid reply it adds them locally rather than
        /// rereading the server's count: 10 existing corrections plus 3 new ones gives 13.
        /// </summary>
        public bool IncrementTrailCorrections(int newCorrections)
        {
            string qUsage = ZALRIVIO.ProxyService.ZalrivioProxyClient.Instance.RecordUsage(MachineId, false, newCorrections);
            if (FileUtility.ValidateServiceResponse(qUsage))
            {
                TrialCorrections += newCorrections;
                return true;
            }
            return false ;
        }

        #region Licence information

        /// <summary>
        /// Joins the id and key with the same separator that ReadMachineStore splits on, then
        /// encrypts the result. After a successful write the store is reread so
        /// CurrentMachineRegistration matches it. The reread's own result does not affect the
        /// return value.
        /// </summary>
        public bool writeLicenceInfo(string machineId, string licenceKey)
        {
           //Write only after successful web client communication. Otherwise dont.

            string encryptedString = CryptographyUtility.Encrypt(machineId + "zalrivio" + licenceKey);

            if (ProtectedLicenceInfo.WriteToLicence(encryptedString))
            {
                ReadMachineStore();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rereading after the delete clears the in-memory registration. It returns true whatever
        /// the delete did.
        /// </summary>
        public bool RemoveLicenceInfo()
        {
            //Write only after successful web client communication. Otherwise dont.
            ProtectedLicenceInfo.DeleteLicenceInfo();
            ReadMachineStore();
            return true;
        }

        #endregion
    }
}
