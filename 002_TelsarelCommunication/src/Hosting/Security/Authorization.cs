/*
 * Authorization decision, deny or allow; Deny is the default value 0.
 */
namespace Telsarel.Communication.Hosting.Security
{
    public enum Authorization
    {
        Deny,
        Allow
    }
}
