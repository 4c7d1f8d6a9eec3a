/*
 * Built by VerifyPassword; the password stays a char array, tagged with the logging library's
 * FieldMask.
 */
using Telsarel.Libraries.Logging;

namespace Telsarel.Identity.Rest
{
    public class VerifyPasswordRequest
    {
        public int UserId { get; set; }

        [FieldMask("*", '*')]
        public char[] Password { get; set; }

        public int ApplicationId { get; set; }
    }
}
