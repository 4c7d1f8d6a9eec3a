using System;
using System.Threading.Tasks;
using Telsarel.Communication.Connections.PacketStack;
using Telsarel.Communication.Events;
using Telsarel.Communication.Messaging;
using Telsarel.Communication.Utils;
using Telsarel.Libraries.Logging;

namespace Telsarel.Communication.Connections
{
    /// <summary>
    /// Represents a communication state between two nodes.
    /// A <see cref="Connection"/> uses an <see cref="IPacketStack"/> to read and write information above the transport layer.
    /// </summary>
    public abstract class Connection : IDisposable
    {
        protected IPacketStack _packetStack;
        /// <summary>
        /// Each concrete connection sets this to say which kind it is.
        /// </summary>
        public abstract ConnectionType ConnectionType { get; protected set; }
        protected abstract void OnMessageReceived(object sender, MessageEventArgs args);
        protected abstract void OnPacketStackDisconnected(object sender, ConnectionEventEventArgs args);

        /// <param name="packetStackSettings">The proposed settings for the new connection.</param>
        /// <returns>A valid connection object in the <see cref="ConnectionState.Connected"/> state. Ready to use. </returns>
        public abstract Connection AcceptConnection(PacketStackSettings packetStackSettings);

        public abstract Task<Connection> AcceptConnectionAsync(PacketStackSettings packetStackSettings);
        public abstract event MessageReceivedEventHandler MessageReceived;
        public abstract event ConnectionEventEventHandler Disconnected;
        public abstract void WaitAndListen(string address, string port, int backlog);
        public abstract void Connect(string address, string port);
        public abstract Task ConnectAsync(string address, string port);
        public abstract Task<Message> SendRequestAsync(Message m);
        public abstract Task SendMessageAsync(Message m);
        public abstract Task CloseAsync();
        /// <summary>
        /// Dispose does not graceully close the connection
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Event handlers are wired before the derived constructor body runs, so overrides may be
        /// called on a partly built object; a null stack throws.
        /// </summary>
        public Connection(IPacketStack packetStack)
        {
            _packetStack = packetStack;
            _packetStack.MessageReceived += OnMessageReceived;
            _packetStack.Disconnected += OnPacketStackDisconnected;
        }
    }
}
