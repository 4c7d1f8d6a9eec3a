/*
 * Report of one user's permissions in one business entity, split by application group into
 * ApplicationGroupPermission entries, which repeat the user and entity ids.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    [DataContract]
    public class EffectivePermissionByUserReport
    {
        [DataMember]
        public int UserId { get; set; }
        [DataMember]
        public int BusinessEntityId { get; set; }
        [DataMember]
        public int BusinessEntityTypeId { get; set; }
        [DataMember]
        public List<ApplicationGroupPermission> ApplicationGroupPermissions { get; set; }
    }
}
