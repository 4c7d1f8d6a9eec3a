/*
 * Event data for a connection: the remote address and port as strings, the handled message type,
 * and a proxy settable only within this assembly.
 */
using Telsarel.Communication.Endpoints;
using System;

namespace Telsarel.Communication.Events
{
    public class ConnectionEventEventArgs : EventArgs
    {
        public string HandledMessageType { get; set; }
        public EndpointProxy EndpointProxy { get; internal set; }
        public string RemoteAddress { get; set; }
        public string RemotePort { get; set; }
    }
}
