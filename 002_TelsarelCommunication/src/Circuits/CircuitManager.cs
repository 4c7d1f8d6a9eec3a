/*
 * Routes request messages over the proxies of one endpoint and returns each response to the
 * circuit that sent the request. Connect and disconnect events from the endpoint maintain a table
 * of proxies for the service contract named by the type parameter. Sending a message picks a proxy
 * or uses the one given, registers a Circuit under the message Id, and then sends. Any received
 * message whose RespondingTo names that Id is queued on the circuit until DetachCircuit removes
 * it. Every change to the tables runs under one lock, but incoming messages are routed without
 * taking it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Telsarel.Communication.Endpoints;
using Telsarel.Communication.Events;
using Telsarel.Communication.Messaging;
using Telsarel.Libraries.Logging;

namespace Telsarel.Communication.Circuits
{
    public class CircuitManager<TServiceContract> : ICircuitManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection
            .MethodBase.GetCurrentMethod().DeclaringType);

        private IEndpoint _endpoint;
        /// <summary>
        /// Guards both dictionaries and _endpoint. The receive handler does not take this lock, so
        /// responses still reach their circuits while a send holds it.
        /// </summary>
        private object sync = new object();
        /// <summary>
        /// Keyed by remote address, then port. Tuple compares by value, so a newly built key finds
        /// the existing entry.
        /// </summary>
        private ConcurrentDictionary<Tuple<string, string>, EndpointProxy> _proxies
            = new ConcurrentDictionary<Tuple<string, string>, EndpointProxy>();
        /// <summary>
        /// Keyed by the Id of the message that opened each circuit.
        /// </summary>
        private ConcurrentDictionary<Guid, Circuit> _openCircuits
            = new ConcurrentDictionary<Guid, Circuit>();

        public CircuitManager(IEndpoint endpoint)
        {
            _endpoint = endpoint;
            _endpoint.ProxyConnected += EndpointProxyConnected;
            _endpoint.ProxyDisconnected += EndpointProxyDisconnected;
        }

        /// <summary>
        /// Stops tracking future connect and disconnect events only; proxies and open circuits
        /// already tracked are left in place.
        /// </summary>
        public void Shutdown()
        {
            lock (sync)
            {
                _endpoint.ProxyConnected -= EndpointProxyConnected;
                _endpoint.ProxyDisconnected -= EndpointProxyDisconnected;

                _endpoint = null;
            }
        }

        public EndpointProxy GetAvailableProxy()
        {
            lock (sync)
            {
                // The start value sits above any real count, so the first proxy with circuits
                // replaces it; with no proxies, null is returned.
                var minCount = new Tuple<int, EndpointProxy>(int.MaxValue, null);

                foreach (var proxy in _proxies)
                {
                    // Load is counted by address alone, so ports sharing an address share a count.
                    // Example: A with 2 circuits, then B with 1, then C with 1 gives B, since 1 is
                    // not less than 1; a proxy with 0 circuits is returned at once.
                    var count = _openCircuits.Where(((kvp) => { return kvp.Value.IpAddress == proxy.Key.Item1; })).Count();
                    if (count == 0)
                    {
                        return proxy.Value;
                    }
                    else if (count < minCount.Item1)
                    {
                        minCount = new Tuple<int, EndpointProxy>(count, proxy.Value);
                    }
                }

                return minCount.Item2;
            }                
        }

        public EndpointProxy GetProxyByAddress(string ipaddress)
        {
            lock (sync)
            {
                // Matches on address only, ignoring port; when nothing matches, the default pair
                // yields null.
                var kvp = _proxies.FirstOrDefault(pair => pair.Key.Item1 == ipaddress);
                return kvp.Value;
            }                
        }

        public Circuit SendMessageOverNewCircuit(EndpointProxy ep, Message m)
        {
            if (ep == null)
            {
                throw new ArgumentNullException("ep", "No endpoint proxy was provided.");
            }

            if (m == null)
            {
                throw new ArgumentNullException("m", "A null message cannot be sent.");
            }

            var messageId = m.Id;

            lock (sync)
            {
                // Recovers the address and port stored with this proxy. A proxy removed by a
                // disconnect is not found here.
                var kvp = _proxies.FirstOrDefault(pair => pair.Value == ep);
                if (kvp.Value == null)
                {
                    Logger.Info($"Message Id: {messageId} - The specified endpoint proxy is no longer available.");
                    throw new InvalidOperationException("The endpoint proxy you requested is no longer available. Please try again.");
                }

                var circuit = new Circuit(this, m, kvp.Key.Item1, kvp.Key.Item2);

                // Registered before sending so that a response arriving mid-send finds its
                // circuit. Adding fails while a circuit with this message Id is still open.
                if (!_openCircuits.TryAdd(messageId, circuit))
                {
                    Logger.Info($"Message Id: {messageId} - The was an error adding the circuit for this message to the list of open circuits.");
                    throw new Exception("Unable to track this request. There was a failure to insert the message into the dictionary.");
                }

                try
                {
                    // The send blocks with the lock held, so other calls on this manager wait for
                    // it. A failure is logged, not rethrown, and the circuit is untracked but
                    // still returned, so no response will reach it.
                    ep.SendMessageAsync(m).Wait();
                }
                catch (Exception e)
                {
                    Logger.Info($"Message Id: {messageId} - Unable to send this message over the provided endpoint proxy.", e);
                    _openCircuits.TryRemove(m.Id, out circuit);
                }

                return circuit;
            }
        }

        public Circuit SendMessageOverNewCircuit(Message m)
        {
            lock (sync)
            {
                // Holding the lock across the choice and the send stops a disconnect from removing
                // the proxy in between. The lock is reentrant, and a null proxy makes the inner
                // call throw ArgumentNullException.
                var bestKnownEp = GetAvailableProxy();
                return SendMessageOverNewCircuit(bestKnownEp, m);
            }
        }

        public void DetachCircuit(Guid circuitId, Circuit circuit)
        {
            lock (sync)
            {
                Circuit c;
                _openCircuits.TryRemove(circuitId, out c);

                // Also warns when nothing was registered under that Id, since the removed value is
                // then null.
                if (c != circuit)
                {
                    Logger.Warn("The found circuit and the closed circuit are not the same.");
                }
            }
        }        

        private void EndpointProxyConnected(object sender, ConnectionEventEventArgs args)
        {
            lock (sync)
            {
                // Compares with the contract type's simple name, without its namespace; proxies
                // for other types are ignored.
                if (args.HandledMessageType == typeof(TServiceContract).Name)
                {
                    if (_proxies.TryAdd(new Tuple<string, string>(args.RemoteAddress, args.RemotePort), (EndpointProxy)sender))
                    {
                        ((EndpointProxy)sender).MessageReceived += EndpointProxyManager_MessageReceived;
                    }
                    else
                    {
                        // An existing key means a new proxy at the same address and port. It
                        // replaces the stored one and receives the handler.
                        var proxy = _proxies[new Tuple<string, string>(args.RemoteAddress, args.RemotePort)];
                        ((EndpointProxy) sender).MessageReceived += EndpointProxyManager_MessageReceived;
                        _proxies.TryUpdate(
                            new Tuple<string, string>(args.RemoteAddress, args.RemotePort), (EndpointProxy) sender,
                            proxy);
                    }
                }
            }                        
        }

        private void EndpointProxyManager_MessageReceived(object sender, MessageEventArgs args)
        {
            var messageId = args.Message.Id;
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Message Id: {messageId} - Circuit manager received message.");
            }

            try
            {
                // Only responses are routed; RespondingTo carries the Id the circuit was
                // registered under.
                if (args.Message.RespondingTo != Guid.Empty)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"Message Id: {messageId} - This is a response message.");
                    }
                    Circuit c;
                    _openCircuits.TryGetValue(args.Message.RespondingTo, out c);

                    if (c != null)
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug($"Message Id: {messageId} - Found the circuit and injecting the message onto its queue.");
                        }
                        c.AddMessageToQueue(args.Message);
                    }
                    else
                    {
                        Logger.Info($"Message Id: {messageId} - The originating circuit was not found.");
                    }
                }
            }
            catch (Exception e)
            {
                // Logged and swallowed so that an error does not propagate into the proxy raising
                // the event.
                Logger.Warn("There was an error handling a received message for a Circuit.", e);
            }
        }

        private void EndpointProxyDisconnected(object sender, ConnectionEventEventArgs args)
        {
            lock (sync)
            {
                ((EndpointProxy)sender).MessageReceived -= EndpointProxyManager_MessageReceived;

                // Copied to a list before removal; every key mapped to this proxy is removed,
                // while its open circuits stay tracked.
                var proxyKeysToRemove = _proxies
                    .Where(kvp => kvp.Value == sender)
                    .Select(k => k.Key)
                    .ToList();
                foreach (var key in proxyKeysToRemove)
                {
                    EndpointProxy proxy;
                    _proxies.TryRemove(key, out proxy);
                }                
            }                       
        }
    }
}
