/*
 * Response to an auth code exchange: a FieldMask-marked access token, its client id, expiry time
 * and user details.
 */
using System;
using Telsarel.Libraries.Logging;

namespace Telsarel.Identity.Rest
{
    public class ExchangeTokenResponse
    {
        [FieldMask("4*4", '0')]
        public Guid AccessToken { get; set; }

        public int ClientId { get; set; }

        public DateTime ExpiresAt { get; set; }

        public UserResponse User { get; set; }
    }
}
