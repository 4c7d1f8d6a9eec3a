/*
 * Permissions one user has for one application group within one business entity, keyed by the
 * three ids. EffectivePermissionByUserReport collects these for a user.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    [DataContract]
    public class ApplicationGroupPermission
    {
        #region Properties

        [DataMember]
        public int UserId { get; set; }
        [DataMember]
        public int BusinessEntityId { get; set; }
        [DataMember]
        public int ApplicationGroupId { get; set; }

        [DataMember]
        public List<Permission> BusinessEntityPermissions { get; set; }

        #endregion

    }
}
