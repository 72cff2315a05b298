using System.Windows;
using ZALRIVIO.SingleInstanceCommandArgs;

namespace ZALRIVIO.ProxyService.CommandArgServices
{
    /// <summary>
    /// Receives the file or folder that a second start hands to the running copy.
    /// </summary>
    public class CommandArgService : ICommandArgsService
    {
        /// <summary>
        /// Passes the path on to the running application and answers true.
        /// </summary>
        public bool DelegateCommandArgs(string filePath)
        {
            ((App)Application.Current).RaiseRecievedCommandLineArgs(this, new CommandLineArgsEventArgs(filePath));
            return true;
        }
    }
}
