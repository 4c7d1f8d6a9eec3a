/*
 * Runs a requestor endpoint and a responder endpoint against each other on a free loopback port.
 * The requestor listens and the responder connects and registers. A request sent by the requestor
 * then comes back through the responder's MessageReceived handler as an echoed response. The
 * signing certificate is installed first because the link between them is encrypted TCP.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telsarel.Communication.Endpoints;
using Telsarel.Communication.Messaging;
using Xunit;

namespace Telsarel.Tests.Communication
{
    public class PacketConnectionTests
    {
        [Fact]
        public async Task Requestor_and_responder_exchange_request_and_response_over_encrypted_tcp()
        {
            SigningCertificate.Install();
            var port = LoopbackHttpServer.FreePort().ToString();
            var requestor = new RequestorEndpoint("127.0.0.1", port, new List<string> { "PING" }, "test requestor");
            // The request is sent only after ProxyConnected fires, so it never goes out before the
            // responder has registered with the requestor.
            var connected = new ManualResetEventSlim();
            requestor.ProxyConnected += (s, a) => connected.Set();
            requestor.Listen();

            var responder = new ResponderEndpoint("127.0.0.1", port, new List<string> { "ECHO" }, "test responder");
            responder.MessageReceived += async (s, a) =>
                await responder.SendResponseAsync(a.Message.CreateResponse(new Message { MessageType = "ECHO", Content = "echo " + a.Message.Content }));
            try
            {
                await responder.ConnectAsync();
                Assert.True(connected.Wait(30000), "the responder never registered with the requestor");

                var response = await requestor.SendRequestAsync(new Message { MessageType = "ECHO", Content = "hello" });

                Assert.Equal("echo hello", response.Content);
                Assert.True(response.HasHeader("IS_RESPONSE"));
            }
            finally
            {
                // Shutdown is capped at ten seconds so that a hung close cannot stall the test
                // run. Failures from the shutdown tasks are not observed.
                await Task.WhenAny(Task.WhenAll(responder.ShutdownAsync(), requestor.ShutdownAsync()), Task.Delay(10000));
            }
        }
    }
}
