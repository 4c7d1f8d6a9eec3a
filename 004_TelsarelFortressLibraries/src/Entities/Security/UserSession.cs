/*
 * Serializable session record for a user or an ephemeral user, holding the session token, its
 * issue and last access times, and an active flag.
 */
namespace Telsarel.Fortress.Libraries.Entities.Security {
    using System;
    using System.Runtime.Serialization;

    using Telsarel.Fortress.Libraries.Entities.Enumerations;
    using Telsarel.Libraries.Logging;

    /// <summary>
    /// Fortress object representing a UserSession.
    /// </summary>
    [DataContract]
    public class UserSession {
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Not a data member, so it is not part of the serialized contract.
        /// </summary>
        public UserType UserType { get; set; }

        [DataMember]
        public int? UserId { get; set; }

        [DataMember]
        public int? EphemeralUserId { get; set; }

        /// <summary>
        /// Same FieldMask settings as Token.AccessToken.
        /// </summary>
        [DataMember]
        [FieldMask("4*4", '0')]
        public string SessionToken { get; set; }

        [DataMember]
        public DateTime IssueDateTime { get; set; }

        [DataMember]
        public DateTime LastAccessDateTime { get; set; }

        [DataMember]
        public bool IsActive { get; set; }
    }
}
