/*
 * Data contracts for an SSO access token and for the request that asks for one. Only the token
 * string, application id and expiry are serialized, while the Guid form is computed when read.
 */
using System;
using System.Runtime.Serialization;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Sso
{
    #region AccessToken

    [DataContract]
    public class AccessToken
    {
        [DataMember]
        [FieldMask("4*4", '0')]
        public string Token { get; set; }

        /// <summary>
        /// Not a DataMember, so it is recomputed on every read. A Token that fails Guid.TryParse,
        /// including null, yields Guid.Empty instead of throwing.
        /// </summary>
        [FieldMask("4*4", '0')]
        public Guid TokenAsGuid
        {
            get
            {
                Guid guidValue;
                return Guid.TryParse(Token, out guidValue) ? guidValue : Guid.Empty;
            }
        }

        [DataMember]
        public int ApplicationId { get; set; }

        [DataMember]
        public DateTime Expires { get; set; }
    }

    /// <summary>
    /// Request shape pairing an application id with a Guid authentication code. Unlike AccessToken,
    /// it carries no DataContract attribute.
    /// </summary>
    public class AccessTokenRequest
    {
        public int ApplicationId { get; set; }

        public Guid AuthenticationCode { get; set; }
    }

    #endregion
}
