/*
 * Holds the application-wide state for a WPF app: a licence manager taken at construction, a
 * progress dialog, buffered command-line arguments and trial limits. OnStartup creates the command
 * argument service host and hooks a handler for unhandled dispatcher exceptions.
 * InitialiseGlobalWindows starts a WinForms timer whose ticks launch background licence checks.
 * Once the launch is verified, the worker stops that timer. Command-line arguments that arrive
 * before IsApplicationReadyToRecieveCommands is set are queued in GlobalCommandLineArgsList
 * instead of being raised as events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ServiceModel;
using ZALRIVIO.ProxyService;
using ZALRIVIO.ProxyService.CommandArgServices;
using ZALRIVIO.Licence;
using System.Windows;
using System.Windows.Forms;
using ZALRIVIO.SingleInstanceCommandArgs;
using System.ComponentModel;

namespace ZALRIVIO
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {  
        #region Global Variable Declaration
        public ZalrivioProgress GlobalZalrivioProgressDialog = null;
        public List<string> GlobalCommandLineArgsList = new List<string>(); 
        public LicenceManager GlobalLicenceManager = null;
        /// <summary>
        /// The worker sets this while a licence check runs, and the timer tick reads it to decide
        /// whether to start another worker.
        /// </summary>
        public bool _inProcessChecking = false;

        private ServiceHost GlobalCommandArgsServiceHost = null;
        public bool IsApplicationReadyToRecieveCommands = false;
        /// <summary>
        /// Trial limit for CanRedEyeBeCorrected, compared strictly: with 499 corrections used one
        /// more is allowed, and with 500 none is.
        /// </summary>
        public readonly int MaxCorrections = 500;
        public readonly int MaxLaunches = 5;
        #endregion

        #region Constructor
        public App()
        {
            GlobalLicenceManager = LicenceManager.Instance;
        }
        #endregion

        #region Global Variable And Class Initialisation
        public void InitialiseGlobalVariables()
        {
            // Loads licence data in this order: machine store first, then the machine id.
            GlobalLicenceManager.ReadMachineStore();
            GlobalLicenceManager.ReadUniqueMachineId();
        }

        public void InitialiseGlobalWindows()
        {
            GlobalZalrivioProgressDialog = new ZalrivioProgress();
            
            System.Windows.Forms.Timer tm = new System.Windows.Forms.Timer();
            // The first check fires after 10 seconds, and later ticks may find a longer interval
            // or a stopped timer.
            tm.Interval = 10000;
            tm.Tick += new EventHandler(CheckValidMachineLicenceKey);
            tm.Start();
        }
        #endregion

        #region Command Line Handler Event
        public event EventHandler<CommandLineArgsEventArgs> RecievedCommandLineArgs;

        public IntPtr WindHandleForZALRIVIO { get; set; }
        /// <summary>
        /// Before the app is ready, the argument string is only appended to the list and no event
        /// fires. Afterwards it goes straight to subscribers, and it is dropped if there are none.
        /// </summary>
        public void RaiseRecievedCommandLineArgs(object sender, CommandLineArgsEventArgs e)
        {
            if (!IsApplicationReadyToRecieveCommands)
            {
                GlobalCommandLineArgsList.Add(e.CommandLineArgs);
                return;
            }

            if (RecievedCommandLineArgs != null)
            {
                RecievedCommandLineArgs(sender, e);
            }
        }
        #endregion

        #region Red Eye Correctable Check
        public bool CanRedEyeBeCorrected()
        {
            // A machine with both a MachineId and a LicenceKey is allowed without looking at trial
            // counts.
            if (!String.IsNullOrEmpty(GlobalLicenceManager.CurrentMachineRegistration.MachineId) && !String.IsNullOrEmpty(GlobalLicenceManager.CurrentMachineRegistration.LicenceKey))
                return true;

            int corrections = GlobalLicenceManager.TrialCorrections;
            bool allowed = (corrections < ((App)System.Windows.Application.Current).MaxCorrections);
            // Because && short-circuits, GetOrSetUsageRecord is called only while the limit is not
            // yet reached, and its result must also be true.
            return (allowed && GlobalLicenceManager.GetOrSetUsageRecord(false, false, 1));
        }
        #endregion 

        #region Background Checking
        private void CheckValidMachineLicenceKey(object sender, EventArgs e)
        {
            if (!_inProcessChecking)
            {
                // The timer is passed as the worker argument so that DoWork can stop it once
                // verification succeeds.
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += new DoWorkEventHandler(workerProcess_DoWork);
                worker.RunWorkerAsync(sender);
            }
            else
            {
                System.Windows.Forms.Timer timer = sender as System.Windows.Forms.Timer;
                if (timer != null)
                {
                    // While a check is still busy, later ticks come every 5 minutes instead of 10
                    // seconds, and nothing here sets the interval back.
                    timer.Interval = 300000;
                }
            }
        }

        void workerProcess_DoWork(object sender, DoWorkEventArgs e)
        {
            if (!_inProcessChecking)
            {
                _inProcessChecking = true;

                //check valid in cache
                if (!LicenceManager.IsApplicationLaunchVerified )
                {
                    // Called only while the launch is unverified, and the static flag is read
                    // again below because this call may change it.
                    GlobalLicenceManager.CheckValidMachineLicenceValidationAndUpdate();
                }
                _inProcessChecking = false;
            }

            if (LicenceManager.IsApplicationLaunchVerified )
            {
                System.Windows.Forms.Timer timer = e.Argument as System.Windows.Forms.Timer;
                if (timer != null)
                {
                    // Stopping the timer ends all further ticks, so no more licence checks start
                    // after verification.
                    timer.Stop();
                }
            }
        }
        #endregion

        #region OnStartup, Application load event handlers
        protected override void OnStartup(StartupEventArgs e)
        {
            // Created before base.OnStartup so the service host exists before the Startup event
            // handlers run.
            GlobalCommandArgsServiceHost = CommandArgsServiceFactory.CreateCommandArgsService();
            System.Windows.Application.Current.DispatcherUnhandledException+=new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);
            base.OnStartup(e);
        }

        void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Shows only a generic message and leaves e.Handled false, so WPF still treats the
            // exception as unhandled after the box closes.
            System.Windows.MessageBox.Show("An unexpected error occurred.", "ZALRIVIO", MessageBoxButton.OK);
        }

        private void Application_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            BackgroundWorker testWebServiceWorker = new BackgroundWorker();
            testWebServiceWorker.DoWork += new DoWorkEventHandler(testWebServiceWorker_DoWork);
            // The first proxy call runs on a background thread, so it does not hold up the UI
            // after load.
            testWebServiceWorker.RunWorkerAsync();
        }

        void testWebServiceWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            //dummy call to enable web reference to be constructed
            ZalrivioProxyClient.Instance.RecordUsage(String.Empty, false, 0);           
        }
        #endregion 
    }
}
