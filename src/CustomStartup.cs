/*
 * Entry point that keeps one running instance per user session name. The first process to create
 * the named mutex runs the WPF application, and the `using` block spans the blocking `Run`, so the
 * mutex lives as long as the app. Any later process starts no window. It only passes its first
 * command-line argument to the running instance through the proxy client, retrying until the call
 * succeeds, and then exits.
 */
using System;
using System.Threading;
using System.Windows;
using ZALRIVIO.ProxyService;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using ZALRIVIO.SingleInstanceCommandArgs;


namespace ZALRIVIO
{
    class CustomStartup
    {
        /// <summary>
        /// Defines entry point for ZALRIVIO PhotoView. 
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Set by the Mutex constructor: true only when this call created the mutex, and with
            // `initiallyOwned` true this process then owns it.
            bool CreatedNew = false;

            //please do not use Guid as the uri for specifing a single app
            const string uri = "ZALRIVIO";

            //synchronize several process of the application
            using (Mutex mutexPhotoView = new Mutex(true, uri, out CreatedNew))
            {
                if (CreatedNew)
                {
                    //start the app
                    App app = new App();
                    app.InitializeComponent();
                    app.MainWindow = new ZALRIVIOPhotoView();
                    app.Run();
                }
                else
                {
                    //communicate with the instance runs in the memory
                    string[] cmdargs = Environment.GetCommandLineArgs();
                   
                    if (cmdargs != null)
                    {
                        // Index 0 holds the executable path, so a length above 1 means a user
                        // argument exists. When there is none, the second process exits without
                        // contacting the first.
                        if (cmdargs.Length > 1)
                        {
                            bool Done = false;
                            int i = 0;
                            // Thrown errors and a false return both count as failures. With 30
                            // attempts 2000 ms apart, the loop gives up after about a minute, and
                            // the argument is then dropped.
                            while (!Done && i < 30)
                            {
                                try
                                {
                                    Done = CommandArgProxyClient.Instance.DelegateCommandArgs(cmdargs[1]);
                                }
                                catch
                                {                               
                                }
                                if (!Done)
                                {
                                    i++;
                                    Thread.Sleep(2000);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
