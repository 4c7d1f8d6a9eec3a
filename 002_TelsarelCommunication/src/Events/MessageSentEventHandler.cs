/*
 * Handler signature for sent messages, sharing MessageEventArgs with received messages.
 */
namespace Telsarel.Communication.Events
{
    public delegate void MessageSentEventHandler(object sender, MessageEventArgs args);
}
