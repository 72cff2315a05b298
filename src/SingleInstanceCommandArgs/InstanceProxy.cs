using System;
using System.Windows;

namespace ZALRIVIO.SingleInstanceCommandArgs
{
    /// <summary>
    /// The remoting object through which another copy hands its command line to this one.
    /// </summary>
    public class InstanceProxy : MarshalByRefObject
    {
        /// <summary>
        /// Passes the argument on to the running application.
        /// </summary>
        public void SetCommandLineArgs(bool isFirstInstance, string commandLineArgs)
        {
            ((App)Application.Current).RaiseRecievedCommandLineArgs(this, new CommandLineArgsEventArgs(commandLineArgs));
        }
    }
}
