/*
 * Contract for the circuit manager: choosing proxies by load or by address, sending a message over
 * a new circuit, shutting down, and untracking circuits.
 */
using System;
using Telsarel.Communication.Endpoints;
using Telsarel.Communication.Messaging;

namespace Telsarel.Communication.Circuits
{
    public interface ICircuitManager
    {
        void Shutdown();
        EndpointProxy GetAvailableProxy();
        Circuit SendMessageOverNewCircuit(Message m);
        Circuit SendMessageOverNewCircuit(EndpointProxy ep, Message m);
        EndpointProxy GetProxyByAddress(string ipaddress);
        void DetachCircuit(Guid circuitId, Circuit circuit);
    }
}
