/*
 * Request body holding a single username string.
 */
namespace Telsarel.Identity.WcfRest
{
    public class VerifyUsernameRequest
    {
        public string Username { get; set; }
    }
}
