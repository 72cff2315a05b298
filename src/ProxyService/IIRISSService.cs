/*
 * Declares a WCF licence contract whose three operations each send the machine id and return a
 * string. IClientBase lists the same members as WCF's ClientBase (credentials, endpoint, channel,
 * state, Open, Close and Abort) plus a ProxyCreated event that passes the proxy itself.
 */
using System.ServiceModel;
using System.ServiceModel.Description;

namespace ZALRIVIO.ProxyService
{
    [ServiceContract]
    public interface IIRISSService
    {
        /// <summary>
        /// IsOneWay false is the WCF default, so each call waits for the string reply.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        string GetLicenceStatus(string MachineID, string LicenceKey);

        [OperationContract(IsOneWay=false)]
        string RecordUsage(string MachineID, bool IsApplicationLaunch, int Corrections);

        [OperationContract(IsOneWay=false)]
        string ActivateLicenceKey(string MachineID, string LicenceKey);
    }

    public delegate void ProxyCreatedHandler(IClientBase proxy);

    public interface IClientBase
    {
        event ProxyCreatedHandler ProxyCreated;
        ClientCredentials ClientCredentials { get; }
        ServiceEndpoint Endpoint { get; }
        IClientChannel InnerChannel { get; }
        CommunicationState State { get; }
        void Abort();
        void Close();
        void Open();
    }
}
