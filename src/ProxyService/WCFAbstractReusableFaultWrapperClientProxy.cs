/*
 * Base for reusable WCF client proxies that lets derived classes turn a fault back into an
 * exception. If the fault's detail is an `Exception`, it is rethrown. Any other detail returns
 * without throwing, and the caller continues.
 */
using System;
using System.ServiceModel;

namespace ZALRIVIO.ProxyService
{
    public abstract class WCFAbstractReusableFaultWrapperClientProxy<T> : WCFAbstractReusableClientProxy<T> where T:class
    {
        protected WCFAbstractReusableFaultWrapperClientProxy(string configName):base(configName)
        {
        
        }
        
        protected virtual void HandleFault<TFaultDetail>(FaultException<TFaultDetail> fault)
        {
            Exception ex = fault.Detail as Exception;
            if (ex != null)
                throw ex;
        }
    }
}
