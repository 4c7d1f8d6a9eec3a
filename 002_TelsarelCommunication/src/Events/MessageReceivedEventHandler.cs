/*
 * Handler signature for received messages: the sender plus MessageEventArgs.
 */
namespace Telsarel.Communication.Events
{
    public delegate void MessageReceivedEventHandler(object sender, MessageEventArgs args);
}
