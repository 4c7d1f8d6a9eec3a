/*
 * Declares a WCF REST contract with three GET routes: room stay charges filtered by merchant id
 * and limit, a single-segment file download, and a catch-all route.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using Telsarel.Fortress.Libraries.Entities.Htng;
using Telsarel.Communication.Hosting.Rest;

namespace Telsarel.Fortress.Libraries.Contracts
{
    [ServiceContract]
    public interface IHtngDemoPms
    {
        /// <summary>
        /// When called directly in code, limit defaults to 0.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "api/roomstaycharges" + "?merchantid={merchantId}&limit={limit}")]
        List<RoomStayCharge> GetRoomStayCharges(string merchantId, int limit = 0);

        [WebInvoke(Method = "GET", UriTemplate = "/{filename}")]
        ByteResponse GetFile(string filename);

        /// <summary>
        /// UriTemplate matching prefers more specific templates, so "*" only receives GET paths the
        /// two routes above miss, such as a/b.txt.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "*")]
        void WildCardUriTemplate();
    }
}
