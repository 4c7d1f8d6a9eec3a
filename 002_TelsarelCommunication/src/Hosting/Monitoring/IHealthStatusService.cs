/*
 * WCF web contract: a GET on "status" returns the health status, and a wildcard GET template
 * catches other paths.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using Telsarel.Libraries.Monitoring;



namespace Telsarel.Communication.Hosting.Monitoring
{
    [ServiceContract]
    public interface IHealthStatusService
    {
        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "status")]
        ServiceStatus GetHealthStatus();

        [OperationContract]
        [WebInvoke(Method = "GET",
            UriTemplate = "*")]
        void WildCardUriTemplate();
    }
}
