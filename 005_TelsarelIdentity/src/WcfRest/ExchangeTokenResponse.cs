using System;
using Telsarel.Libraries.Logging;

namespace Telsarel.Identity.WcfRest
{
    public class ExchangeTokenResponse
    {
        /// <summary>
        ///     Digital key to the api
        /// </summary>
        [FieldMask("4*4", '0')]
        public Guid AccessToken { get; set; } // access token key

        /// <summary>
        ///     id of client associated with this access
        /// </summary>
        public int ClientId { get; set; }

        /// <summary>
        ///     time at which token expires
        /// </summary>
        public DateTime ExpiresAt { get; set; }

        /// <summary>
        ///     user associated with this token (if applicable)
        /// </summary>
        public UserResponse User { get; set; }
    }
}
