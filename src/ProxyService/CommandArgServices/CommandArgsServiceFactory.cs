using System.ServiceModel;
using ZALRIVIO.SingleInstanceCommandArgs;

namespace ZALRIVIO.ProxyService.CommandArgServices
{
    public class CommandArgsServiceFactory
    {
        // open a host to make command arg service available outside process
        public static ServiceHost CreateCommandArgsService()
        {
            // Any failure while creating or opening the host yields null instead of an exception,
            // so callers must check the result for null.
            try
            {
                ServiceHost host = new ServiceHost(typeof(CommandArgService));
                host.Open();

                return host;
            }
            catch
            {
                // if some other instance of ZALRIVIO is already open, this exception might be thrown
                return null;
            }
        }
    }
}
