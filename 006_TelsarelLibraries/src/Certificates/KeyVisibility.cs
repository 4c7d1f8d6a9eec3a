/*
 * Both is the first member, value 0, so it is the default.
 */
namespace Telsarel.Libraries.Certificates
{
    public enum KeyVisibility
    {
        Both,
        PublicKeyOnly,
        PrivateKeyOnly
    }
}
