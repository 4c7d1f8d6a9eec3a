/*
 * Internal constants naming the gzip message encoding in policy assertions: the element name, the
 * XML namespace and the prefix.
 */
namespace Telsarel.Communication.Hosting.Rest.GzipCompression
{
    internal static class GZipMessageEncodingPolicyConstants
    {
        public const string GZipEncodingName = "GZipEncoding";
        public const string GZipEncodingNamespace = "http://schemas.microsoft.com/ws/06/2004/mspolicy/netgzip1";
        public const string GZipEncodingPrefix = "gzip";
    }
}
