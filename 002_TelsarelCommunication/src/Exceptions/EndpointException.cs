/*
 * A serializable SocketException subtype with only a parameterless constructor and no extra data.
 */
using System;
using System.Net.Sockets;

namespace Telsarel.Communication.Exceptions
{
	[Serializable]
	public class EndpointException : SocketException
	{
		public EndpointException() :base() {}
	}
}
