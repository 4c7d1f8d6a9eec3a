/*
 * Declares a WCF REST contract whose single GET operation returns the business entity nodes
 * changed since a query-string timestamp.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Telsarel.Fortress.Libraries.Contracts {
    [ServiceContract]
    public interface ITreeSyncEngine {
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/GetNodesChangedSince?timestamp={timestamp}")]
        BusinessEntityNode[] GetNodesChangedSince(System.DateTime timestamp);
    }
}
