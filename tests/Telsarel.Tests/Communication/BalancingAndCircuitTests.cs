/*
 * Tests that requests from a RequestorEndpoint are spread round-robin over its connected
 * ResponderEndpoints, and that a CircuitManager gathers the answer to the message that opened a
 * circuit. Each test starts a requestor on a free loopback port and connects echo responders. Each
 * responder names itself in the answer's first header and prefixes the content with "echo ". Both
 * tests then shut everything down with a time limit on each shutdown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Telsarel.Communication.Circuits;
using Telsarel.Communication.Endpoints;
using Telsarel.Communication.Messaging;
using Xunit;

namespace Telsarel.Tests.Communication
{
    public interface IEcho
    {
    }

    public class BalancingAndCircuitTests
    {
        private const string EchoType = nameof(IEcho);

        [Fact]
        public async Task Requests_go_round_robin_over_connected_responders()
        {
            var requestor = StartRequestor();
            var responders = await ConnectRespondersAsync(requestor, 2);
            try
            {
                var first = await requestor.SendRequestAsync(new Message { MessageType = EchoType, Content = "a" });
                var second = await requestor.SendRequestAsync(new Message { MessageType = EchoType, Content = "b" });
                var third = await requestor.SendRequestAsync(new Message { MessageType = EchoType, Content = "c" });

                // The first header names the answering responder. With two responders, the first
                // two requests must reach different ones and the third must come back to the
                // first, a cycle of length 2.
                Assert.NotEqual(first.MessageHeaders[0], second.MessageHeaders[0]);
                Assert.Equal(first.MessageHeaders[0], third.MessageHeaders[0]);
            }
            finally
            {
                await ShutdownAsync(requestor, responders);
            }
        }

        [Fact]
        public async Task Circuit_collects_the_messages_answering_its_opening_message()
        {
            var requestor = StartRequestor();
            // The manager learns of proxies as they connect.
            var circuits = new CircuitManager<IEcho>(requestor);
            var responders = await ConnectRespondersAsync(requestor, 1);
            try
            {
                using (var circuit = circuits.SendMessageOverNewCircuit(new Message { MessageType = EchoType, Content = "hi" }))
                {
                    var watch = Stopwatch.StartNew();
                    // The answer arrives asynchronously, so the test polls every 20 ms for at most
                    // 10 s before reading the circuit.
                    while (!circuit.HasMessages() && watch.ElapsedMilliseconds < 10000)
                    {
                        Thread.Sleep(20);
                    }
                    Assert.Equal("echo hi", circuit.GetNextMessage().Content);
                }
            }
            finally
            {
                circuits.Shutdown();
                await ShutdownAsync(requestor, responders);
            }
        }

        private static RequestorEndpoint StartRequestor()
        {
            SigningCertificate.Install();
            var requestor = new RequestorEndpoint("127.0.0.1", LoopbackHttpServer.FreePort().ToString(), new List<string> { "ECHO_CLIENT" }, "echo client");
            requestor.Listen();
            return requestor;
        }

        /// <summary>
        /// Responders that answer each IEcho message, naming themselves in the answer's first header.
        /// </summary>
        private static async Task<List<ResponderEndpoint>> ConnectRespondersAsync(RequestorEndpoint requestor, int count)
        {
            var connected = new SemaphoreSlim(0);
            // The semaphore is released once for each ProxyConnected event, so the loop below can
            // wait for each responder's registration.
            requestor.ProxyConnected += (s, a) => connected.Release();
            var responders = new List<ResponderEndpoint>();
            for (int i = 0; i < count; i++)
            {
                var name = "responder " + i;
                var responder = new ResponderEndpoint("127.0.0.1", requestor.Port, new List<string> { EchoType }, name);
                // RespondingTo carries the incoming message's Id. The header carries this
                // responder's name, which the round-robin test compares.
                responder.MessageReceived += async (s, a) => await responder.SendResponseAsync(
                    new Message { MessageType = EchoType, RespondingTo = a.Message.Id, MessageHeaders = new[] { name }, Content = "echo " + a.Message.Content });
                responders.Add(responder);
                await responder.ConnectAsync();
                // Each responder must register within 30 s before the next one connects, so when
                // this method returns, all count responders are known to the requestor.
                Assert.True(await connected.WaitAsync(30000), "a responder never registered with the requestor");
            }
            return responders;
        }

        private static async Task ShutdownAsync(RequestorEndpoint requestor, List<ResponderEndpoint> responders)
        {
            foreach (var responder in responders)
            {
                // Task.WhenAny caps each wait at 10 s, so a shutdown that hangs cannot stall the
                // test. Because a task that finishes with an exception only wins the race, WhenAny
                // does not rethrow its exception. Responders are shut down before the requestor.
                await Task.WhenAny(responder.ShutdownAsync(), Task.Delay(10000));
            }
            await Task.WhenAny(requestor.ShutdownAsync(), Task.Delay(10000));
        }
    }
}
