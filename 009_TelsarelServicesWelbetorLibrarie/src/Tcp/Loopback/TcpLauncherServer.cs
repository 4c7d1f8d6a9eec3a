/*
 * Declares a handler that turns request text into response text, and a listener started by Open.
 */
using Newtonsoft.Json;
using System.Net.Sockets;

namespace Telsarel.Services.Welbetor.Libraries.Tcp.Loopback
{
    public delegate string RequestHandler(string requestData);

    public interface IServerListener
    {
        void Open();
    }
}
