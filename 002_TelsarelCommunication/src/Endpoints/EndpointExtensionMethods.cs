/*
 * Turns address and port strings into an IPEndPoint through a shared helper; the extended endpoint
 * is never read.
 */
using Telsarel.Communication.Utils;
using System.Net;

namespace Telsarel.Communication.Endpoints
{
	public static class EndpointExtensionMethods
	{
		public static IPEndPoint GetEndpoint(this IEndpoint endpoint, string address, string port)
		{
			return ExtensionMethodHelpers.IPEndPointFromAddressAndPort(address, port);
		}
	}
}
