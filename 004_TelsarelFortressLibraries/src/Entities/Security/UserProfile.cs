/*
 * Serializable user profile payload: current identity, status and email, plus the existing and new
 * passwords, a security image choice and a new email address. Two of the changes, the security
 * image and the new email address, each have a dirty flag beside them.
 */
namespace Telsarel.Fortress.Libraries.Entities.Security {
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;

    using Telsarel.Fortress.Libraries.Entities.Enumerations;
    using Telsarel.Fortress.Libraries.Entities.Security.Enumerations;
    using Telsarel.Libraries.Logging;

    /// <summary>
    /// Fortress object representing a User.
    /// </summary>
    [DataContract]
    public class UserProfile {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public UserStatus Status { get; set; }

        [DataMember]
        public bool ImageSelected { get; set; }

        [DataMember]
        public string EmailAddress { get; set; }

        [DataMember]
        public bool EmailAddressVerified { get; set; }

        /// <summary>
        /// Both password fields are limited to 255 characters and carry a full FieldMask.
        /// </summary>
        [DataMember]
        [StringLength(255)]
        [FieldMask("*", '*')]
        public string ExistingPassword { get; set; }

        [DataMember]
        [StringLength(255)]
        [FieldMask("*", '*')]
        public string NewPassword { get; set; }

        /// <summary>
        /// The DataAnnotations Range allows 0 through 16 inclusive; it is checked only when a
        /// caller runs the validators.
        /// </summary>
        [DataMember]
        [Range(0, 16)]
        public int SecurityImage { get; set; }

        /// <summary>
        /// SecurityImageDirty and NewEmailAddressDirty pair with SecurityImage and NewEmailAddress;
        /// the password fields have no such flag.
        /// </summary>
        [DataMember]
        public bool SecurityImageDirty { get; set; }

        [DataMember]
        [StringLength(255)]
        public string NewEmailAddress { get; set; }

        [DataMember]
        public bool NewEmailAddressDirty { get; set; }

        [DataMember]
        public bool IsUserPassword { get; set; }
    }
}
