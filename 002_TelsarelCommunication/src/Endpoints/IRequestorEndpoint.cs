/*
 * Requestor endpoint: listens with a connection backlog and sends single requests or broadcast
 * requests, awaiting their responses.
 */
using System.Threading.Tasks;
using Telsarel.Communication.Messaging;

namespace Telsarel.Communication.Endpoints
{
    public interface IRequestorEndpoint : IEndpoint
    {
        void Listen(int backlog = 100);
        Task<Message> SendRequestAsync(Message m);
        Task<Message[]> SendBroadcastRequestAsync(Message m);
        Task ShutdownAsync();
    }
}
