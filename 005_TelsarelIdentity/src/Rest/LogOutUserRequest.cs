/*
 * Request carrying only a session token, marked with FieldMask for logging.
 */
using System;
using Telsarel.Libraries.Logging;

namespace Telsarel.Identity.Rest
{
    public class LogOutUserRequest
    {
        [FieldMask("4*4", '0')]
        public Guid SessionToken { get; set; }
    }
}
