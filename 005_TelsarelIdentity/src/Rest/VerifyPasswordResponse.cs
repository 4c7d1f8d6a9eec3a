/*
 * Result of the password post: Result goes to ValidateUserStatus, and LogIn branches on which of
 * the two tokens is empty.
 */
using Telsarel.Fortress.Libraries.Entities.Enumerations;
using Telsarel.Libraries.Logging;
using System;

namespace Telsarel.Identity.Rest
{
    public class VerifyPasswordResponse
    {
        public UserStatus Result { get; set; }

        [FieldMask("4*4", '0')]
        public Guid SessionToken { get; set; }

        [FieldMask("4*4", '0')]
        public Guid AuthenticationCode { get; set; }
    }
}
