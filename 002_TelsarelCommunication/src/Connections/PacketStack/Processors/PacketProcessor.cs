using Telsarel.Communication.Messaging;
using System;
using System.Collections.Concurrent;

namespace Telsarel.Communication.Connections.PacketStack.Processors
{
    /// <summary>
    /// Base for processors that work on packets. Outgoing packets go down the stack through the
    /// delegate given at construction.
    /// </summary>
    public abstract class PacketProcessor : Processor<Packet>
    {
        /// <summary>
        /// Send Packet Delegate variable.
        /// </summary>
        protected SendPacketDelegate _SendPacket;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">The <see cref="PacketStackSettings"/> settings.</param>
        /// <param name="sendPacketDelegate">Send Packet Delegate.</param>
        public PacketProcessor(PacketStackSettings settings, SendPacketDelegate sendPacketDelegate)
        {
            _packetStackSettings = settings;
            // Not checked for null; a null delegate fails only when a packet is sent.
            _SendPacket = sendPacketDelegate;
        }
    }
}
