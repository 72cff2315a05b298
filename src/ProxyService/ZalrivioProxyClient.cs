/*
 * Singleton client that checks, activates and records usage of a licence against a remote service.
 * The constructor installs process-wide certificate validation if none is set, gets a reusable
 * channel and subscribes to its ProxyCreated event. That handler applies the endpoint address from
 * settings and the user-name credentials. Each call closes the channel through CloseProxy after it
 * returns, and CloseProvider only clears the cached instance.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;

namespace ZALRIVIO.ProxyService
{
    public class ZalrivioProxyClient : AbstractProxyBase
    {
        private static ZalrivioProxyClient _zalrivioProxyClient;
        private IIRISSService _proxy;

        public static ZalrivioProxyClient Instance
        {
            get
            {
                if (_zalrivioProxyClient == null)
                {
                    _zalrivioProxyClient = new ZalrivioProxyClient();
                }
                return _zalrivioProxyClient;
            }
        }

        private ZalrivioProxyClient()
        {
            // ServicePointManager's callback applies to the whole process, so it is only added
            // when nothing else has set one.
            if (ServicePointManager.ServerCertificateValidationCallback == null)
            {
                ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
            }

            try
            {
                _proxy = TalnevioProxy<IIRISSService>.GetReusableInstance("ZALRIVIOServiceLive");
                BaseProxy = _proxy as IClientBase;
                (_proxy as IClientBase).ProxyCreated += ZalrivioProxyClient_ProxyCreated;
            }
            catch (Exception ex)
            {
            }
        }

        #region Event Methods

        private static Boolean ValidateServerCertificate(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors error )
        {
            // A certificate is accepted only when SSL reports no policy errors. For example, a
            // name mismatch or an untrusted chain makes this return false.
            return error == SslPolicyErrors.None;
        }

        /// <summary>
        /// Settings are applied to the channel passed in by the ProxyCreated event. The configured
        /// URL must be an absolute URI, or the Uri constructor throws.
        /// </summary>
        private void ZalrivioProxyClient_ProxyCreated( IClientBase proxy )
        {
            proxy.Endpoint.Address = new EndpointAddress( new Uri( Properties.Settings.Default.LicenceServiceUrl ) );
            proxy.ClientCredentials.UserName.UserName = "SERVICE_USER_NAME";
            proxy.ClientCredentials.UserName.Password = "SERVICE_PASSWORD";
        }

        #endregion

        /// <summary>
        /// Returns the service's status string, or an empty string when the call throws, including
        /// when the channel is null after a failed constructor.
        /// </summary>
        public string GetLicenceStatus( string MachineID, string LicenceKey )
        {
            try
            {
                string result = _proxy.GetLicenceStatus( MachineID, LicenceKey );
                CloseProxy();
                return result;
            }
            catch (Exception ex)
            {
            }
            return String.Empty;
        }

        public string RecordUsage( string MachineID, bool IsApplicationLaunch, int Corrections )
        {
            try
            {
                string result = _proxy.RecordUsage( MachineID, IsApplicationLaunch, Corrections );
                CloseProxy();
                return result;
            }
            catch (Exception ex)
            {
            }
            return String.Empty;
        }

        /// <summary>
        /// Unlike the other calls, failures here are not caught: exceptions reach the caller and
        /// CloseProxy is skipped.
        /// </summary>
        public string ActivateLicenceKey( string machineID, string licenceKey )
        {
            string result = _proxy.ActivateLicenceKey( machineID, licenceKey );
            CloseProxy();
            return result;
        }

        public override void CloseProvider()
        {
            _zalrivioProxyClient = null;
        }
    }
}
