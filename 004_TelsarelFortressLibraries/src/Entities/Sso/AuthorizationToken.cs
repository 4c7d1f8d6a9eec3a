/*
 * Shapes for authorization. The reply carries a result code and masked session and authentication
 * values as strings, while the request carries user, application, password and an optional session
 * token.
 */
using System;
using System.Runtime.Serialization;
using Telsarel.Fortress.Libraries.Entities.Security;
using Telsarel.Libraries.Logging;


namespace Telsarel.Fortress.Libraries.Entities.Sso
{
    [DataContract]
    public class AuthorizationToken
    {
        [DataMember]
        public int Result { get; set; }

        [DataMember]
        [FieldMask("4*4", '0')]
        public string SessionToken { get; set; }


        [DataMember]
        [FieldMask("4*4", '0')]
        public string AuthenticationCode { get; set; }
    }

    public class AuthorizationTokenRequest
    {
        public int UserId { get; set; }

        public int ApplicationId { get; set; }

        /// <summary>
        /// A char array, unlike a string, can be overwritten in place once the password has been
        /// used.
        /// </summary>
        public char[] Password { get; set; }

        /// <summary>
        /// Nullable, so a request may omit the session token entirely.
        /// </summary>
        public Guid? SessionToken { get; set; }
    }
}
