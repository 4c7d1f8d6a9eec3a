/*
 * Adds a Connection extension that turns address and port strings into an IPEndPoint, using a
 * shared helper to do the parsing.
 */
using System.Net;
using Telsarel.Communication.Utils;

namespace Telsarel.Communication.Connections
{ 
    public static class ConnectionExtensionMethods
    {
        public static IPEndPoint GetEndpoint(this Connection endpoint, string address, string port)
        {
            return ExtensionMethodHelpers.IPEndPointFromAddressAndPort(address, port);
        }
    }
}
