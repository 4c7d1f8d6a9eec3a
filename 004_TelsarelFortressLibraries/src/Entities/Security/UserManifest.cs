/*
 * Serializable user summary combining identity, name, security image, email and verification, a
 * UserStatus value, and the active, locked, reset and logon fields also found on User. It has no
 * password or salt members.
 */
namespace Telsarel.Fortress.Libraries.Entities.Security {
    using System;
    using System.Runtime.Serialization;

    using Telsarel.Fortress.Libraries.Entities.Enumerations;
    using Telsarel.Libraries.Mapping;

    /// <summary>
    /// Fortress object representing a UserManifest.
    /// </summary>
    [DataContract]
    public class UserManifest {
        /// <summary>
        /// Aliased Id, the member name User uses for this value, while this class calls it UserId.
        /// </summary>
        [DataMember]
        [MappingAlias(Alias = "Id")]
        public int UserId { get; set; }

        [DataMember]
        public int BusinessEntityId { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public UserStatus Status { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public int Image { get; set; }

        [DataMember]
        public bool ImageSelected { get; set; }

        /// <summary>
        /// Aliased Email, the member name User uses for this value; User in turn aliases its own
        /// Email as eMail.
        /// </summary>
        [DataMember]
        [MappingAlias(Alias = "Email")]
        public string EmailAddress { get; set; }

        [DataMember]
        public bool EmailAddressVerified { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public DateTime? ExpireDateTime { get; set; }

        [DataMember]
        public bool IsLocked { get; set; }

        [DataMember]
        public bool IsReset { get; set; }

        [DataMember]
        public DateTime? ResetDateTime { get; set; }

        [DataMember]
        public DateTime? LastLogon { get; set; }

        [DataMember]
        public bool IsInitialUser { get; set; }

        [DataMember]
        public bool IsUserPassword { get; set; }
    }
}
