/*
 * Single-instance support over .NET Remoting IPC. With `isFirstInstance` true, `Make` creates a
 * named event and hosts a singleton InstanceProxy on a channel named from the machine name plus
 * `name`. Otherwise `Make` connects to that endpoint and hands over the first command-line
 * argument. Both paths return true on success. The second path catches every error and returns
 * false.
 */
using System;
using System.Threading;
using System.Windows;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;

namespace ZALRIVIO.SingleInstanceCommandArgs
{
    public static class WpfSingleInstance
    {
        /// <summary>
        /// Makes the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="app">The app.</param>
        /// <param name="isFirstInstance">if set to <c>true</c> [is first instance].</param>
        /// <returns></returns>
        internal static bool Make(string name, Application app, bool isFirstInstance)
        {
            bool res = false;
            EventWaitHandle singleEvent = null;

            //creates a string to control single instance app
            string uri = Environment.MachineName + "-"+ Environment.CurrentDirectory.Replace('\\', '-') + "-" + name; 
            
            string[] cmdargs = Environment.GetCommandLineArgs();
 
       
        if (isFirstInstance)
            {
                try
                {
                    singleEvent = EventWaitHandle.OpenExisting(uri);
                }
                catch { }
                singleEvent = new EventWaitHandle(false, EventResetMode.AutoReset, uri);
                // Waits with no timeout (-1), and `executeOnlyOnce` false keeps the registration
                // active after each signal, passing `app` as the callback state.
                ThreadPool.RegisterWaitForSingleObject(singleEvent, waitOrTimerCallback, app, -1, false);

                singleEvent.Close();
                // Must run in the first instance before any later instance calls
                // `UpdateRemoteObject`; otherwise the connect fails and `Make` returns false.
                RegisterRemoteType(name);
                res = true;
            }
            else
            {
                try
                {
                    UpdateRemoteObject(name, cmdargs);
                    if (singleEvent != null)
                        singleEvent.Set();
                    res = true;
                }
                catch
                {
                    res = false;
                }

            }
            return res;
        }

        private static void UpdateRemoteObject(string uri, string[] args)
        {

            // With no user argument nothing is sent, yet `Make` still reports success.
            if (args.Length > 1)
            {
                IpcClientChannel updateChannel = new IpcClientChannel();
                updateChannel.IsSecured = true;

                ChannelServices.RegisterChannel(updateChannel, true);
                try
                {
                    InstanceProxy updateProxy = Activator.GetObject(typeof(InstanceProxy), string.Format("ipc://{0}{1}/{1}", Environment.MachineName, uri)) as InstanceProxy;

                    if (updateProxy != null)
                        updateProxy.SetCommandLineArgs(false, args[1]);
                }
                finally
                {
                    // Unregistered also when the call to the first instance throws.
                    ChannelServices.UnregisterChannel(updateChannel);
                }
            }
        }

        private static void RegisterRemoteType(string uri)
        {
            // The port name is the machine name concatenated with `uri` and no separator, which
            // the client URL format repeats exactly.
            IpcServerChannel IpcServer = new IpcServerChannel(Environment.MachineName + uri);
            ChannelServices.RegisterChannel(IpcServer, true);
            // Singleton mode makes every connecting client call the same InstanceProxy object
            // inside this process.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(InstanceProxy), uri, WellKnownObjectMode.Singleton);

            //remove the remote handle when the application exits; a process's own Exited event
            //never fires in that process
            AppDomain.CurrentDomain.ProcessExit += ((d, e) =>
            {
                ChannelServices.UnregisterChannel(IpcServer);
            });
        }

        private static void waitOrTimerCallback(object state, bool timedOut)
        {
        }
    }
}
