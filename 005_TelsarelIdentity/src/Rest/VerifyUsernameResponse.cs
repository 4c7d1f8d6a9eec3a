/*
 * Status and user id from VerifyUsername; LogIn passes UserId on to the password step.
 */
using Telsarel.Fortress.Libraries.Entities.Enumerations;

namespace Telsarel.Identity.Rest
{
    public class VerifyUsernameResponse
    {
        public UserStatus Result { get; set; }
        public int UserId { get; set; }
        public int Image { get; set; }
    }
}
