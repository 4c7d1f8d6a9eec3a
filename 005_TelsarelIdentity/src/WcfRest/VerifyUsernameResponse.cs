/*
 * Username check result: LogIn reads Result to gate login and UserId for the password step.
 */
using Telsarel.Fortress.Libraries.Entities.Enumerations;

namespace Telsarel.Identity.WcfRest
{
    public class VerifyUsernameResponse
	{
		public UserStatus Result { get; set; }

		public int UserId { get; set; }

		public int Image { get; set; }
    }
}
