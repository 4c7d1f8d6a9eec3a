/*
 * Incoming or outgoing direction, used within the packet stack.
 */
namespace Telsarel.Communication.Connections.PacketStack
{
    public enum Direction
    {
        Incoming,
        Outgoing
    }
}
