/*
 * Runs the modal registration window, where the user can open a purchase page, continue the trial,
 * or enter and activate a licence key. All licence state comes from the GlobalLicenceManager on
 * the running App. The Loaded handler picks the trial text from its launch and correction
 * counters, Continue asks it whether the trial may go on, and OK sends the key to
 * ZalrivioProxyClient, checks the XML reply with FileUtility and stores the key through the
 * manager. DialogResult tells the caller whether to proceed: true after a passed trial check or an
 * activation, false on Cancel.
 */
namespace ZALRIVIO.Licence
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ZALRIVIO.Utilities;
    using ZALRIVIO.ProxyService;
    using CustomWindowDialog;
    using ZALRIVIO.Schema;
    using ZALRIVIO.Properties;
    using System.Windows.Navigation;
    using System.Diagnostics;
    using System.ComponentModel;

    /// <summary>
    /// Dialog offering to buy, continue the trial or activate a licence key.
    /// </summary>
    public partial class RegistrationDialog : Window
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public RegistrationDialog()
        {
            InitializeComponent();
            // The trial text is filled in when the window loads, after InitializeComponent has
            // created _uiTrailEditiontextLabel.
            Loaded += new RoutedEventHandler(RegistrationDialog_Loaded);
        }

        #region RegistrationDialog_Loaded
        /// <summary>
        /// Code to handle Error Messages for expirations//
        /// </summary>
        void RegistrationDialog_Loaded(object sender, RoutedEventArgs e)
        {
            int trails, corrections;
            trails = ((App)Application.Current).GlobalLicenceManager.TrialLaunches;
            corrections = ((App)Application.Current).GlobalLicenceManager.TrialCorrections;
            string licenceKey = ((App)Application.Current).GlobalLicenceManager.CurrentMachineRegistration.LicenceKey;
            string machineId=((App)Application.Current).GlobalLicenceManager.CurrentMachineRegistration.MachineId;
            //this if loop handles the case of expiration
            if (trails >= 5 || corrections >= 50)
            {
                // Either limit switches to the exceeded text: 5 trial launches, or 50 corrections
                // even if only 2 launches were used, while 4 launches and 49 corrections still
                // show the initial text.
                _uiTrailEditiontextLabel.Text = ZALRIVIO.Properties.Resources.TrialVersionUsageExceeded;
            }
            else
            {
                _uiTrailEditiontextLabel.Text = ZALRIVIO.Properties.Resources.TrialVersionInitial;
            }           
            
        }//EOM
        #endregion

        #region Overrides
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        #endregion Overrides

        #region Public methods
        /// <summary>
        /// Callers use this rather than ShowDialog, so the key-entry row starts collapsed. Owner is
        /// set only when owner is already loaded, because WPF rejects an owner window that has not
        /// been shown. The call blocks until the window closes, and DialogResult is read
        /// afterwards.
        /// </summary>
        public void InitialiseAndShowDialog(Window owner)
        {
            // initially this is hidden
            // will only show if user hits bring registration key //
            ShowHideRegistration(false);

            // Set the window properties.
            Owner = (owner != null && owner.IsLoaded) ? owner : null;
            // Display the window at the center of the "owner" window, or the application startup windows.
            WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            ShowDialog();
        }
        #endregion Public methods

        #region Private methods
        /// <summary>
        /// Hides or reveals the key-entry row by height rather than by Visibility. A height of 0
        /// collapses the enter row, label, text box and OK button, and the window shrinks from 280
        /// to 220 units so no empty gap is left.
        /// </summary>
        void ShowHideRegistration(bool show)
        {
            if (show)
            {
                _uiRegistrationKeyEnter.Height = 35;
                _uiRegistrationKeylbl.Height = 28;
                _uiRegistrationKeyTxtBox.Height = 28;
                _uiOkbtn.Height = 28;
                this.Height = 280.00;
            }
            else
            {
                _uiRegistrationKeyEnter.Height = 0;
                _uiRegistrationKeylbl.Height = 0;
                _uiRegistrationKeyTxtBox.Height = 0;
                _uiOkbtn.Height = 0;
                this.Height = 220.00;
            }
        }
        #endregion Private methods

        private void _uiEnterRegKeybtn_Click(object sender, RoutedEventArgs e)
        {
            // Reveals the key entry, which is the only way to reach the OK button.
            ShowHideRegistration(true);
        }

        private void _uiBuyNowbtn_Click(object sender, RoutedEventArgs e)
        {
            string uri = "https://www.vendor.example/checkout1/";

            // Opens the checkout page in the default browser. The dialog stays open, so the user
            // can enter a key afterwards.
            Process.Start(new ProcessStartInfo(uri));
            e.Handled = true;
        }

        private void _uiContinueTrailbtn_Click(object sender, RoutedEventArgs e)
        {
            string warningMsg = string.Empty;
            // The manager decides whether the trial may continue and may supply its own warning.
            // When it refuses without text, a generic register prompt is shown. When it allows the
            // trial, the dialog closes with true.
            if (((App)Application.Current).GlobalLicenceManager.CanApplicationContinueTrail(out warningMsg))
            {
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                warningMsg = string.IsNullOrEmpty(warningMsg) ? "Please register the application." : warningMsg;
                CustomMessageBox.ShowError(this, warningMsg);
            }
        }

        private void _uiOkbtn_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only input counts as empty. The same trimmed text is sent to the service
            // and written to the licence info, so the stored key matches the activated one.
            if (!string.IsNullOrEmpty(_uiRegistrationKeyTxtBox.Text.Trim()))
            {
                //call the webservice which validates the licence key for this machine
                  try
                    {
                          // Make Connection to ZALRIVIO Web Service and validate key
                        string response = ZalrivioProxyClient.Instance.ActivateLicenceKey(((App)Application.Current).GlobalLicenceManager.MachineId,
                                                                                        _uiRegistrationKeyTxtBox.Text.Trim());
                        //on success
                        //write the licence key in the settings file
                        if (FileUtility.ValidateServiceResponse(response))
                        {
                            ((App)Application.Current).GlobalLicenceManager.writeLicenceInfo( ((App)Application.Current).GlobalLicenceManager.MachineId , 
                                                                                            _uiRegistrationKeyTxtBox.Text.Trim());

                            // Activation counts only when the reply's Result Id is 0. The dialog
                            // closes with true only after writeLicenceInfo has stored the key
                            // under the manager's MachineId.
                            this.DialogResult = true;
                            // we close the window
                            this.Close();
                        }
                        else
                        {
                            // RetriveErrorMsg returns empty when the reply has no ErrorMessage
                            // element or is not XML, and the default text is shown instead.
                            string responseMsg = FileUtility.RetriveErrorMsg(response);
                            responseMsg = string.IsNullOrEmpty(responseMsg) ? "Unable to activate licence Key" : responseMsg;
                            CustomMessageBox.ShowError(null,responseMsg);
                        }
                    }
                    catch
                    {
                        // Any exception from the proxy call or from writing the licence lands here
                        // and is reported as a connection problem. The dialog stays open for
                        // another try.
                        CustomMessageBox.ShowError(null, "Unable to activate licence Key. Please make sure you are connected to internet.");
                    }                    
            }
            else
            {
                CustomMessageBox.ShowError(null, "Please enter LicenceKey.");
            }
        }

        private void _uiCancelbtn_Click(object sender, RoutedEventArgs e)
        {
               // Cancel always reports false, whatever the trial state.
               this.DialogResult = false;
               this.Close();
        }

        private void hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Serves hyperlinks declared in the window: the link's absolute URI opens in the
            // default browser, and the event is marked handled so no in-window navigation happens.
            string uri = e.Uri.AbsoluteUri;
            Process.Start(new ProcessStartInfo(uri));
            e.Handled = true;
        }
    }
}
