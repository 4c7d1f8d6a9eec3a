/*
 * Handler signature for sent packets, sharing PacketEventArgs with received packets.
 */
namespace Telsarel.Communication.Events
{
    public delegate void PacketSentEventHandler(object sender, PacketEventArgs args);
}
