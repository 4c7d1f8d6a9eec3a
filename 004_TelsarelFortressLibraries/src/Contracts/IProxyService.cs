/*
 * Declares a WCF REST contract that takes a ProxyRequest by POST and returns a ProxyResponse,
 * alongside a file route and a catch-all GET route.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using Telsarel.Fortress.Libraries.Proxy;
using Telsarel.Libraries.Types;
using Telsarel.Communication.Hosting.Rest;

namespace Telsarel.Fortress.Libraries.Contracts
{
    [ServiceContract]
    public interface IProxyService
    {
        /// <summary>
        /// GET paths that match no more specific template land here.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "*")]
        void WildCardUriTemplate();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/request")]
        ProxyResponse ForwardRequest(ProxyRequest request);

        /// <summary>
        /// Uses the same types as ForwardRequest; only the route and the XML request and response
        /// format differ.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "api/request/xml", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        ProxyResponse ForwardRequestXml(ProxyRequest request);
        
        [WebInvoke(Method = "GET", UriTemplate = "/{filename}")]
        ByteResponse GetFile(string filename);
    }
}
