/*
 * Client contract: send text without waiting, or send it and return the reply text; ETX appending
 * defaults to on in both.
 */
using System.Net.Sockets;

namespace Telsarel.Services.Welbetor.Libraries.Tcp.Loopback
{
    public interface IServerClient
    {
        void SendAndForget(string data, bool automaticallyAppendEtx = true);

        string SendAndReadResponse(string data, bool automaticallyAppendEtx = true);
    }
}
