/*
 * Contract for an endpoint with a name, an address, a port and the message types it handles. It
 * sends messages, reports its status, and raises events for received messages and for proxies
 * connecting or disconnecting.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Telsarel.Communication.Events;
using Telsarel.Communication.Messaging;

namespace Telsarel.Communication.Endpoints
{
    public interface IEndpoint
    {
        string EndpointName { get; }
        string Address { get; set; }
        string Port { get; set; }
        List<string> MessageTypesHandled { get; }

        bool CanSend(string messageType);
        ConnectionStatus EndpointStatus { get; }

        Task SendMessageAsync(Message m);

        event MessageReceivedEventHandler MessageReceived;
        event ConnectionEventEventHandler ProxyDisconnected;
        event ConnectionEventEventHandler ProxyConnected;
    }
}
