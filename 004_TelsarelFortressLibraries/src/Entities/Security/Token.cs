/*
 * Serializable access token record that links a merchant and an application to a token string,
 * with an active flag and audit fields.
 */
namespace Telsarel.Fortress.Libraries.Entities.Security {
    using System;
    using System.Runtime.Serialization;

    using Telsarel.Libraries.Logging;

    /// <summary>
    /// Fortress object representing a <see cref="Token" />.
    /// </summary>
    [DataContract]
    public class Token {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int MerchantId { get; set; }

        [DataMember]
        public int ApplicationId { get; set; }

        /// <summary>
        /// The token string carries the same FieldMask settings as UserSession.SessionToken.
        /// </summary>
        [DataMember]
        [FieldMask("4*4", '0')]
        public string AccessToken { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public DateTime LastUpdatedAt { get; set; }

        [DataMember]
        public int LastUpdatedBy { get; set; }
    }
}
