/*
 * Serializable permission record carrying an id, display name and key, the owning application
 * group, five nullable action flags, and system, active and audit fields. Id, Name and Key each
 * carry a MappingAlias with a differently spelled name (PermissionId, Permission, PermissionKey),
 * while the other members go by their own names.
 */
using Telsarel.Libraries.Mapping;

namespace Telsarel.Fortress.Libraries.Entities.Security {
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Fortress object representing a Permission.
    /// </summary>
    [DataContract]
    public class Permission {
        [DataMember]
        [MappingAlias(Alias = "PermissionId")]
        public int Id { get; set; }

        [DataMember]
        [MappingAlias(Alias = "Permission")]
        public string Name { get; set; }

        [DataMember]
        [MappingAlias(Alias = "PermissionKey")]
        public string Key { get; set; }

        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public int ApplicationGroupId { get; set; }
        /// <summary>
        /// Delete, Edit, Enabled, Grant and View are bool?, so a flag that was never set stays null
        /// rather than reading as false.
        /// </summary>
        [DataMember]
        public bool? Delete { get; set; }
        [DataMember]
        public bool? Edit { get; set; }
        [DataMember]
        public bool? Enabled { get; set; }
        [DataMember]
        public bool? Grant { get; set; }
        [DataMember]
        public bool? View { get; set; }
        [DataMember]
        public bool IsSystem { get; set; }
        [DataMember]
        public bool IsActive { get; set; }
        [DataMember]
        public DateTime LastUpdateDateTime { get; set; }
        [DataMember]
        public int LastUpdateUserId { get; set; }
    }
}
