/*
 * Serializable assignment of a role to a user within a business entity, with LastUpdatedAt and
 * LastUpdatedBy as the audit members for IAuditedEntity.
 */
namespace Telsarel.Fortress.Libraries.Entities.Security {
    using System;
    using System.Runtime.Serialization;

    using Telsarel.Fortress.Libraries.Entities.Enumerations;
    using Telsarel.Products.Libraries.Contracts;

    /// <summary>
    /// Fortress object representing a RoleBusinessEntity.
    /// </summary>
    [DataContract]
    public class RoleBusinessEntity : IAuditedEntity {
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// UserType has no DataMember attribute, so it is left out of the serialized data contract.
        /// </summary>
        public UserType UserType { get; set; }

        /// <summary>
        /// UserId and EphemeralUserId are both nullable, so either one may be absent on a given
        /// record.
        /// </summary>
        [DataMember]
        public int? UserId { get; set; }

        [DataMember]
        public int? EphemeralUserId { get; set; }

        [DataMember]
        public int BusinessEntityId { get; set; }

        [DataMember]
        public int RoleId { get; set; }

        [DataMember]
        public DateTime LastUpdatedAt { get; set; }

        [DataMember]
        public int LastUpdatedBy { get; set; }
    }
}
