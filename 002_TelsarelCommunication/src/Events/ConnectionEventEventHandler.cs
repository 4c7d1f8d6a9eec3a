/*
 * Handler signature for connection events: the sender plus ConnectionEventEventArgs.
 */
namespace Telsarel.Communication.Events
{
    public delegate void ConnectionEventEventHandler(object sender, ConnectionEventEventArgs args);
}
