/*
 * Carries only the username that VerifyUsername posts.
 */
namespace Telsarel.Identity.Rest
{
    public class VerifyUsernameRequest
    {
        public string Username { get; set; }
    }
}
