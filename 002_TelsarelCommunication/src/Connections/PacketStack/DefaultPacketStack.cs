using System;
using System.IO;
using System.Threading.Tasks;
using Telsarel.Communication.Events;
using Telsarel.Communication.Messaging;

namespace Telsarel.Communication.Connections.PacketStack
{
    /// <summary>
    /// PLACEHOLDER, to be replaced by the packet stack itself (a later issue): the packet framing
    /// layer over the socket stream, with Processors/EncryptionLayer. It only lets WinsockConnection,
    /// and the endpoints, hosts and proxies built on it, compile; constructing it throws.
    /// </summary>
    public class DefaultPacketStack : IPacketStack
    {
        private const string NOT_WRITTEN = "DefaultPacketStack is not written yet.";

        public DefaultPacketStack(PacketStackSettings packetStackSettings)
        {
            throw new NotSupportedException(NOT_WRITTEN);
        }

        public Stream InputStream => throw new NotSupportedException(NOT_WRITTEN);
        public Stream OutputStream => throw new NotSupportedException(NOT_WRITTEN);
        public PacketStackSettings StackSettings => throw new NotSupportedException(NOT_WRITTEN);

        public event MessageReceivedEventHandler MessageReceived { add { } remove { } }
        public event PacketReceivedEventHandler PacketReceived { add { } remove { } }
        public event ConnectionEventEventHandler Disconnected { add { } remove { } }

        public void SetIOStream(Stream inStream, Stream outStream) => throw new NotSupportedException(NOT_WRITTEN);
        public Task<Message> SendRequestAsync(Message m) => throw new NotSupportedException(NOT_WRITTEN);
        public Task SendMessageAsync(Message m) => throw new NotSupportedException(NOT_WRITTEN);
        public void Start() => throw new NotSupportedException(NOT_WRITTEN);
        public Task ShutdownAsync() => throw new NotSupportedException(NOT_WRITTEN);
        public void Dispose() { }
    }
}
