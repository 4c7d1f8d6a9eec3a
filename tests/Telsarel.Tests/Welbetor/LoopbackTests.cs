/*
 * Starts a ServerListener on a free loopback port with a handler that parses the Request JSON and
 * answers with Response JSON, then sends a StartProcess request through ServerClient and checks
 * the reply. The handler is a plain string-to-string function, so the listener only carries JSON
 * text.
 */
using System.Net.Sockets;
using System.Threading;
using Telsarel.Services.Welbetor.Libraries.Entities.Launcher;
using Telsarel.Services.Welbetor.Libraries.Tcp.Loopback;
using Xunit;

namespace Telsarel.Tests.Welbetor
{
    public class LoopbackTests
    {
        [Fact]
        public void W7_listener_answers_a_client_request_over_loopback()
        {
            var port = LoopbackHttpServer.FreePort();

            var listener = new ServerListener(data =>
            {
                var request = Request.FromJson(data);
                return new Response { ResponseType = ResponseType.Success, ResponseData = "started " + request.RequestData }.ToJson();
            }, port);
            listener.Open();

            // The listener binds on its own thread, so the first connect may come before it listens.
            var client = new ServerClient(port);
            string answer = null;
            // Up to 50 failed connects are retried 20 ms apart, about one second in all; once
            // attempt reaches 50 the filter no longer matches and the SocketException fails the
            // test.
            for (var attempt = 0; answer == null; attempt++)
            {
                try
                {
                    answer = client.SendAndReadResponse(new Request { RequestType = RequestType.StartProcess, RequestData = "agent.exe" }.ToJson());
                }
                catch (SocketException) when (attempt < 50)
                {
                    Thread.Sleep(20);
                }
            }
            // The handler prefixes "started " to RequestData, which gives "started agent.exe".
            var response = Response.FromJson(answer);

            Assert.Equal(ResponseType.Success, response.ResponseType);
            Assert.Equal("started agent.exe", response.ResponseData);
        }
    }
}
