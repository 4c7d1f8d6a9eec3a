/*
 * Serializable user account record holding credentials, profile, lock, reset and audit fields; it
 * derives from MarshalByRefObject, so instances can be used across application domain boundaries.
 * SetIsPasswordExpired reads the business entity's password settings and the user's password
 * history through a FortressDataAccess and stores the result in IsPasswordExpired.
 * GetNewSystemUserEmailAddress builds a unique placeholder address.
 */
namespace Telsarel.Fortress.Libraries.Entities.Security {
    using System;
    using System.Runtime.Serialization;

    using Telsarel.Fortress.Libraries.Entities.Enumerations;
    using Telsarel.Libraries.Logging;

    using Newtonsoft.Json;
    
    using System.Linq;
    using Telsarel.Fortress.Libraries.Contracts;
    using Telsarel.Libraries.Dates;
    using Telsarel.Libraries.Mapping;
    using Telsarel.Fortress.Libraries.Entities.Security.Enumerations;

    /// <summary>
    /// Fortress object representing a User.
    /// </summary>
    [DataContract]
    [Serializable]
    public class User : MarshalByRefObject, IBaseUser {
        public const int DefaultSystemUserSecurityImageId = 7;
        /// <summary>
        /// Domain part of the addresses built by GetNewSystemUserEmailAddress.
        /// </summary>
        private const string DefaultSystemUserEmailAddressDomain = "localhost";

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        [FieldMask("2*2", '*')]
        public string Username { get; set; }

        [DataMember]
        [FieldMask("*", '*')]
        public string Password { get; set; }

        [DataMember]
        public int BusinessEntityId { get; set; }

        [DataMember]
        public int Image { get; set; }

        [DataMember]
        public string ClerkNumber { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        [MappingAlias(Alias = "eMail")]
        public string Email { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public DateTime? ExpireDateTime { get; set; }

        [DataMember]
        public bool IsLocked { get; set; }

        [DataMember]
        public int LogonAttempt { get; set; }

        [DataMember]
        public DateTime? LastLogonAttempt { get; set; }

        [DataMember]
        public bool IsReset { get; set; }

        [DataMember]
        public DateTime? ResetDateTime { get; set; }

        [DataMember]
        public DateTime? LastLogon { get; set; }

        [DataMember]
        public bool ImageSelected { get; set; }

        [DataMember]
        public bool EmailAddressVerified { get; set; }

        [DataMember]
        public UserType UserType { get; set; }
        
        [DataMember]
        public DateTime LastUpdateDateTime { get; set; }

        [DataMember]
        public int LastUpdateUserId { get; set; }

        [DataMember]
        public bool IsInitialUser { get; set; }

        [DataMember]
        public bool IsUserPassword { get; set; }

        [DataMember]
        public string Salt { get; set; }

        [DataMember] 
        public SaltAlgorithmVersion? SaltAlgorithmVersion { get; set; }

        /// <summary>
        /// Not a data member; it is filled in by SetIsPasswordExpired.
        /// </summary>
        public bool IsPasswordExpired { get; set; }
        
        /// <summary>
        /// Returns true once IsPasswordExpired has been set, and false when the user has no
        /// password history, leaving the property unchanged in that case.
        /// </summary>
        public bool SetIsPasswordExpired(FortressDataAccess dataAccess )
        {
            // System users skip both lookups and are never marked expired.
            if (this.UserType == UserType.System)
            {
                this.IsPasswordExpired = false;
                return true;
            }

            // Password rules are stored as JSON under SecuritySettings and PasswordSettings for
            // the user's business entity, looked up as an OrganizationUnit, and deserialized
            // before use.
            var security = dataAccess.retrieveBusinessEntitySettings(BusinessEntityId, (int)BusinessEntityTypeEnum.OrganizationUnit, "SecuritySettings", "PasswordSettings");
            var passwordSettings = JsonConvert.DeserializeObject<PasswordSettings>(security.Value);

            var passwordHistory = dataAccess.retrievePasswordHistory(this.Id);
            // The newest entry by ChangeDateTime counts as the last change, whatever order the
            // history comes back in.
            var latestChange = passwordHistory.OrderByDescending(uph => uph.ChangeDateTime).FirstOrDefault();

            if(latestChange == null)
            {
                return false;
            }

            // The last change is compared with DateTime.UtcNow passed through SubtractDays with
            // PasswordExpiresAfter; a change strictly earlier than that cutoff marks the password
            // expired, and a change exactly at the cutoff does not.
            if (latestChange.ChangeDateTime < DateTime.UtcNow.SubtractDays(passwordSettings.PasswordExpiresAfter))
            {
                this.IsPasswordExpired = true;
                return true;
            }

            this.IsPasswordExpired = false;
            return true;
        }

        public static string GetNewSystemUserEmailAddress() {
            return string.Format("no-reply-{0}@{1}", Guid.NewGuid(), DefaultSystemUserEmailAddressDomain);
        }
    }
}
