/*
 * Singleton client that passes a file path to the command-args service and reports whether the
 * service accepted it. The private constructor obtains the channel once, each call closes it
 * afterwards, and CloseProvider clears the cached instance so the next Instance access builds a
 * fresh client.
 */
using System;
using System.ServiceModel;
using System.Windows;

namespace ZALRIVIO.ProxyService
{
    public class CommandArgProxyClient : AbstractProxyBase
    {
        private static CommandArgProxyClient _commandArgProxyClient;
        private CommandArgServices.ICommandArgsService _proxy;

        public static CommandArgProxyClient Instance
        {
            get
            {
                if (_commandArgProxyClient == null)
                {
                    _commandArgProxyClient = new CommandArgProxyClient();
                }
                return _commandArgProxyClient;
            }
        }

        private CommandArgProxyClient()
        {
            try
            {
                // If this throws, _proxy and BaseProxy stay null and the failure is swallowed.
                // DelegateCommandArgs then hits the null channel inside its try and returns false.
                _proxy = TalnevioProxy<CommandArgServices.ICommandArgsService>.GetReusableInstance("CommandArgsService");
                BaseProxy = _proxy as IClientBase;
            }
            catch (Exception ex)
            {
            }
        }

        public bool DelegateCommandArgs( string filePath )
        {
            try
            {
                bool result = _proxy.DelegateCommandArgs( filePath );
                CloseProxy();
                return result;
            }
            catch
            {
            }
            return false;
        }

        public override void CloseProvider()
        {
            _commandArgProxyClient = null;
        }
    }
}
