using Telsarel.Communication.Messaging;
using System.Threading.Tasks;

namespace Telsarel.Communication.Connections.PacketStack.Processors
{
    /// <summary>
    /// Send Packet Delegate.
    /// </summary>
    /// <param name="p">Packet.</param>
    /// <returns>A Task.</returns>
    public delegate Task SendPacketDelegate(Packet p);
}
