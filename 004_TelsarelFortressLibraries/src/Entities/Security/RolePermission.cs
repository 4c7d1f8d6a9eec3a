/*
 * Permission bound to a role: it adds RoleId and its own audit fields, and redeclares Id and
 * IsActive.
 */
using Telsarel.Libraries.Mapping;

namespace Telsarel.Fortress.Libraries.Entities.Security {
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Fortress object representing a RolePermission.
    /// </summary>
    [DataContract]
    public class RolePermission : Permission {
        /// <summary>
        /// Hides the inherited Id, which is aliased PermissionId, with a separate Id aliased as Id.
        /// </summary>
        [DataMember]
        [MappingAlias(Alias = "Id")]
        public new int Id { get; set; }
        [DataMember]
        public int RoleId { get; set; }
        [DataMember]
        public new bool? IsActive { get; set; }
        public DateTime LastUpdatedAt { get; set; }
        public int LastUpdatedBy { get; set; }
    }
}
