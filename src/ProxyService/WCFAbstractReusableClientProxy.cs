using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace ZALRIVIO.ProxyService
{
    /// <summary>
    /// Holds one WCF client for an endpoint configuration at a time. The client is made when first
    /// needed and made again once the last one is closed or faulted; ProxyCreated is raised for
    /// each new one.
    /// </summary>
    public abstract class WCFAbstractReusableClientProxy<T> : IClientBase where T : class
    {
        private static Type _clientType;
        private readonly string _configName;
        private ClientBase<T> _client;

        public event ProxyCreatedHandler ProxyCreated;

        protected WCFAbstractReusableClientProxy(string configName)
        {
            _configName = configName;
        }

        /// <summary>
        /// The current client, made anew where there is none or it is closed or faulted.
        /// </summary>
        private ClientBase<T> Client
        {
            get
            {
                if (_client == null || _client.State == CommunicationState.Closed || _client.State == CommunicationState.Faulted)
                {
                    if (_client != null)
                    {
                        _client.Abort();
                    }
                    if (_clientType == null)
                    {
                        _clientType = new WCFProxyClassBuilder<T>().GenerateType();
                    }
                    _client = (ClientBase<T>)Activator.CreateInstance(_clientType, _configName);
                    if (ProxyCreated != null)
                    {
                        ProxyCreated(this);
                    }
                }
                return _client;
            }
        }

        /// <summary>
        /// The current client as the service contract.
        /// </summary>
        protected T Channel
        {
            get
            {
                return (T)(object)Client;
            }
        }

        public ClientCredentials ClientCredentials
        {
            get { return Client.ClientCredentials; }
        }

        public ServiceEndpoint Endpoint
        {
            get { return Client.Endpoint; }
        }

        public IClientChannel InnerChannel
        {
            get { return Client.InnerChannel; }
        }

        public CommunicationState State
        {
            get { return Client.State; }
        }

        public void Abort()
        {
            Client.Abort();
        }

        public void Close()
        {
            Client.Close();
        }

        public void Open()
        {
            Client.Open();
        }
    }
}
