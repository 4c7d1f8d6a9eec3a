/*
 * Request pairing an auth code with a client id; the code is FieldMask-marked.
 */
using System;
using Telsarel.Libraries.Logging;

namespace Telsarel.Identity.Rest
{
    public class ExchangeTokenRequest
    {
        [FieldMask("4*4", '0')]
        public Guid AuthCode { get; set; }

        public int ClientId { get; set; }
    }
}
