using System;

namespace ZALRIVIO.ProxyService
{
    /// <summary>
    /// Hands out reusable WCF clients for a service contract.
    /// </summary>
    public static class TalnevioProxy<T> where T : class
    {
        private static Type _proxyType;

        /// <summary>
        /// Returns an object that is both T and IClientBase; each of its methods calls the same
        /// method on the current client of the named endpoint configuration.
        /// </summary>
        public static T GetReusableInstance(string endpointConfigurationName)
        {
            if (_proxyType == null)
            {
                _proxyType = new WCFProxyClassBuilder<T>(typeof(WCFAbstractReusableFaultWrapperClientProxy<T>), "DynamicReusableClientProxy").GenerateType();
            }
            return (T)Activator.CreateInstance(_proxyType, endpointConfigurationName);
        }
    }
}
