/*
 * Body LogIn posts to authorizationtokens; the char[] password carries a FieldMask attribute from
 * the logging library.
 */
using System;
using Telsarel.Libraries.Logging;

namespace Telsarel.Identity.WcfRest
{
    public class VerifyPasswordRequest
    {
        public int UserId { get; set; }

        [FieldMask("*", '*')]
        public char[] Password { get; set; }

        public int ApplicationId { get; set; }
    }
}
