/*
 * Responder endpoint: connects out to a remote address and port, sends responses either alone or
 * paired with their request, and shuts down given a ManualResetEventSlim.
 */
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Telsarel.Communication.Messaging;

namespace Telsarel.Communication.Endpoints
{
    public interface IResponderEndpoint : IEndpoint
    {
        string RemoteAddress { get; }
        string RemotePort { get; }

        Task ConnectAsync();
        Task SendResponseAsync(Message m);
        Task SendResponseAsync(Message request, Message response);
        Task ShutdownAsync(ManualResetEventSlim wait);
    }
}
