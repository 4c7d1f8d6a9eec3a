/*
 * Response pairing a version key with the SingleSignOnPages settings, serialized as a data
 * contract.
 */
using System.Runtime.Serialization;
using Telsarel.Fortress.Libraries.Entities.Security;

namespace Telsarel.Fortress.Libraries.Entities.Sso
{
    [DataContract]
    public class SsoPanelsSettingsResponse
    {
        [DataMember]
        public string VersionKey { get; set; }

        [DataMember]
        public SingleSignOnPages SsoPages { get; set; }
    }
}
