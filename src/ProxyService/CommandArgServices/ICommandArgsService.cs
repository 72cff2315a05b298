/*
 * WCF contract with a single request-reply operation that sends a file path and gets back a bool.
 */
using System.ServiceModel;
using System.ServiceModel.Description;
using ZALRIVIO.ProxyService;

namespace ZALRIVIO.ProxyService.CommandArgServices
{
    [ServiceContract]
    public interface ICommandArgsService
    {
        [OperationContract]
        bool DelegateCommandArgs(string filePath);
    }
}
