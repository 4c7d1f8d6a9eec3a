/*
 * Handler signature for received packets: the sender plus PacketEventArgs.
 */
namespace Telsarel.Communication.Events
{
    public delegate void PacketReceivedEventHandler(object sender, PacketEventArgs args);
}
