/*
 * Event data carrying a command-line string, set once through the constructor.
 */
namespace ZALRIVIO.SingleInstanceCommandArgs
{
    using System;

    public class CommandLineArgsEventArgs : EventArgs
    {
        public string CommandLineArgs { get; protected set; }

        public CommandLineArgsEventArgs(string args)
        {
            CommandLineArgs = args;
        }
    }
}
