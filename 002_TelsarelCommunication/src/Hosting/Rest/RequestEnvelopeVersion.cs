/*
 * Versions of the request envelope format, V1 or V2.
 */
namespace Telsarel.Communication.Hosting.Rest
{
    public enum RequestEnvelopeVersion
    {
        V1,
        V2
    }
}
