/*
 * Session response adding no members; all its properties come from VerifyPasswordResponse.
 */
namespace Telsarel.Identity.Rest
{
    public class NewUserSessionResponse : VerifyPasswordResponse
    {

    }
}
