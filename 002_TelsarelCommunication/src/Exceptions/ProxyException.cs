/*
 * An internal serializable exception that carries the proxy involved, whether the message went
 * out, and the original message, all filled in by the thrower.
 */
using Telsarel.Communication.Endpoints;
using Telsarel.Communication.Messaging;
using System;

namespace Telsarel.Communication.Exceptions
{
    [Serializable]
    class ProxyException : Exception
    {
        public ProxyException() { }

        public ProxyException(string message) : base(message) { }

        public EndpointProxy Proxy { get; set; }
        public bool MessageSent { get; set; }
        public Message OriginalMessage { get; set; }
    }
}
