/*
 * Builds a connected pair of loopback sockets and wraps each end in a WinsockConnection, one as
 * responder and one as requestor. It then closes the responder while a request is still
 * unanswered. The pending SendRequestAsync task must end as canceled, and the requestor must raise
 * Disconnected.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Telsarel.Communication.Connections;
using Telsarel.Communication.Connections.PacketStack;
using Telsarel.Communication.Endpoints;
using Telsarel.Communication.Messaging;
using Xunit;

namespace Telsarel.Tests.Communication
{
    public class PacketStackDisconnectTests
    {
        [Fact]
        public async Task Remote_close_fails_the_waiting_request_and_reports_the_disconnect()
        {
            SigningCertificate.Install();
            // Port 0 lets the operating system pick a free port. The listener is stopped once the
            // one accepted socket exists, since no other connection is needed.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            var accepted = listener.AcceptSocket();
            listener.Stop();

            var responder = new WinsockConnection(client, new PacketStackSettings { EndpointType = EndpointType.Responder }, ConnectionType.Responder);
            // The requestor's stack does its key exchange with the responder's while it starts.
            var requestor = new WinsockConnection(accepted, new PacketStackSettings { EndpointType = EndpointType.Requestor }, ConnectionType.Requestor);
            var disconnected = new ManualResetEventSlim();
            requestor.Disconnected += (s, a) => disconnected.Set();
            var received = new ManualResetEventSlim();
            responder.MessageReceived += (s, a) => received.Set();
            try
            {
                // Not awaited here, because the responder never answers and the task stays
                // pending. The received event confirms the request arrived before the close, so
                // the cancellation comes from the disconnect and not from a lost send.
                var pending = requestor.SendRequestAsync(new Message { MessageType = "UNANSWERED" });
                Assert.True(received.Wait(10000), "the request never reached the responder");
                await responder.CloseAsync();

                // ThrowsAnyAsync also accepts TaskCanceledException, which derives from
                // OperationCanceledException.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => pending);
                Assert.True(disconnected.Wait(10000), "the requestor never reported the disconnect");
            }
            finally
            {
                await requestor.CloseAsync();
            }
        }
    }
}
