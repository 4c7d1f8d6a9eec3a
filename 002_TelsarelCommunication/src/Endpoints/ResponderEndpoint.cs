namespace Telsarel.Communication.Endpoints
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Telsarel.Communication.Connections;
    using Telsarel.Communication.Connections.PacketStack;
    using Telsarel.Communication.Endpoints.Balancers;
    using Telsarel.Communication.Events;
    using Telsarel.Communication.Messaging;
    using Telsarel.Communication.Messaging.CommonMessages;
    using Telsarel.Communication.Messaging.Serializers;
    using Telsarel.Communication.Utils;
    using Telsarel.Libraries.Logging;

    /// <summary>
    /// The Responder endpoint models the behavior of a requestor to a bayonet network. This endpoint class is always a requestor and
    /// connecting to a listening endpoint. The endpoint will automatically handle failure of a single procotol proxy in its portfolio.
    /// </summary>
    public class ResponderEndpoint : IResponderEndpoint
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The balancer
        /// </summary>
        private LoadBalancer balancer = new LoadBalancer();

        /// <summary>
        /// The milliseconds wait before connection retry
        /// </summary>
        public int MILLISECONDS_WAIT_BEFORE_CONNECTION_RETRY = Settings.RetryConnectionDelay;

        /// <summary>
        /// The packet stack shutdown timeout
        /// </summary>
        public int PACKET_STACK_SHUTDOWN_TIMEOUT = Settings.PacketStackThreadsShutdownTimeout;

        /// <summary>
        /// The _change connect status lock
        /// </summary>
        private Object _changeConnectStatusLock = new Object();

        /// <summary>
        /// The _packet stack settings
        /// Controls the configuration for the packet stack being used to send and receive messages.
        /// </summary>
        private PacketStackSettings _packetStackSettings = new PacketStackSettings { EndpointType = EndpointType.Responder };

        /// <summary>
        /// The _serializer
        /// </summary>
        private ISerializer _serializer = new DefaultSerializer();

        /// <summary>
        /// The _connection message
        /// </summary>
        protected readonly Message _connectionMessage;

        /// <summary>
        /// The _message types handled
        /// </summary>
        private readonly List<string> _messageTypesHandled;

        /// <summary>
        /// The connecting counter; will always be defaulted to zero, even in the event of an error.
        /// </summary>
        private int connectingCtr = 0;

        /// <summary>
        /// The _connecting proxy; used in conjunction with the _connectingProxyFailed field.
        /// </summary>
        private EndpointProxy _connectingProxy = null;

        /// <summary>
        /// The _connecting proxy failed; w hen a connecting proxy fails, the in-process connection attempt should
        /// be notified, so it can stop trying to use this object and retry a new one.
        /// </summary>
        private bool _connectingProxyFailed = false;

        /// <summary>
        /// Gets or sets the name of the endpoint.
        /// </summary>
        /// <value>
        /// The name of the endpoint.
        /// </value>
        public string EndpointName { get; set; }

        /// <summary>
        /// Connects this instance.
        /// </summary>
        /// <returns>A Task representing the execution of this method.</returns>
        public async Task ConnectAsync()
        {
            try
            {
                await this.ConnectAsync(this.RemoteAddress, this.RemotePort).ConfigureAwait(false);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Connects the specified address.
        /// </summary>
        /// <param name="address">The address of the remote ip to connect to.</param>
        /// <param name="port">The port of the remote ip to connect to.</param>
        /// <returns>A Task representing the execution of this method.</returns>
        /// <exception cref="System.ArgumentException">
        /// The address and port must not be null or empty.
        /// or
        /// Winsock does not support ports larger than 65535. You can only use winsock ports [0-65535].
        /// or
        /// Winsock does not support ports lower than 0. You can only use winsock ports [0-65535].
        /// or
        /// The parameter port[ + port + ] was not parsable.
        /// or
        /// The address or the port string was malformed, and we were unable to parse an ip address.
        /// </exception>
        protected async Task ConnectAsync(string address, string port)
        {
            var remoteEndpoint = this.GetEndpoint(address, port);
            try
            {
                await this.ConnectAsync(remoteEndpoint).ConfigureAwait(false);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Connects to the endpoint described in the parameter.
        /// </summary>
        /// <param name="endpoint">The endpoint to connect to; must be of type IPEndpoint.</param>
        /// <returns>A Task representing the execution of this method.</returns>
        /// <exception cref="System.ArgumentException">endpoint must be of type + typeof(IPEndPoint).AssemblyQualifiedName</exception>
        protected async Task ConnectAsync(EndPoint endpoint)
        {
            var objectHash = GetHashCode(); // Used only in logging.

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - ConnectAsync Start", objectHash, RemoteAddress, RemotePort));
            }

            // The counter check, the shutdown check and setting the Connecting flag all happen
            // under one lock, so a concurrent OnDisconnected or ShutdownAsync sees either no
            // attempt or a fully registered one.
            lock (_changeConnectStatusLock)
            {
                // This lock will prevent a race condition, where two tasks might attempt to connect at the same time.
                // Should there be an instance where we've already received a request to shutdown, we don't want to overright
                // and risk annoying exceptions.
                if (connectingCtr > 0)
                {
                    Logger.Info(string.Format(
                        "Responder Object: {0}, Address: {1}, Port: {2} - An existing connection attempt is already in-progress.",
                        objectHash, RemoteAddress, RemotePort));
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - ConnectAsync Completed", objectHash, RemoteAddress, RemotePort));
                    }
                    return;
                }

                if (EndpointStatus.HasFlag(ConnectionStatus.ShutdownPending) || EndpointStatus.HasFlag(ConnectionStatus.Shutdown))
                {
                    Logger.Info(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - This endpoint is shutting down. Ignoring new endpoint connection attempts.",
                        objectHash, RemoteAddress, RemotePort));
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - ConnectAsync Completed", objectHash, RemoteAddress, RemotePort));
                    }
                    return;
                }

                // After the check above, the counter can only be 0 or negative here; the else
                // branch is reached only when it is negative.
                if (connectingCtr == 0)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Incrementing the connecting counter and updating EndpointStatus to include the connecting state.",
                                            objectHash, RemoteAddress, RemotePort));
                    }

                    connectingCtr++;
                    EndpointStatus = EndpointStatus | ConnectionStatus.Connecting;
                }
                else
                {
                    throw new InvalidOperationException(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Connecting counter is negative. There is a concurrency issue.",
                        objectHash, RemoteAddress, RemotePort));
                }
            }

            try
            {
                // This check runs after the counter was raised, and the throw path never lowers it
                // or clears the Connecting flag, so later ConnectAsync calls will return early as
                // "already in progress".
                if (!(endpoint is IPEndPoint))
                {
                    throw new ArgumentException("endpoint must be of type {0}.".Replace("{0}", typeof(IPEndPoint).AssemblyQualifiedName));
                }

                WinsockConnection c = null;
                EndpointProxy ep = null;

                Logger.Info(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Starting connection loop.", objectHash, RemoteAddress, RemotePort));

                // The loop ends once Connected is set or a shutdown is requested; if
                // ShutdownPending is set between attempts, the method returns without connecting
                // and without decrementing the counter.
                while (!EndpointStatus.HasFlag(ConnectionStatus.Connected) && !EndpointStatus.HasFlag(ConnectionStatus.ShutdownPending))
                {
                    c = new Connections.WinsockConnection(_packetStackSettings, ConnectionType.Responder);
                    ep = new EndpointProxy(c);
                    // The proxy is published before connecting so OnDisconnected can tell a
                    // failure of this attempt (flag it) from a failure of an older proxy (ignore
                    // it).
                    _connectingProxy = ep;

                    try
                    {
                        var proxyHash = ep.GetHashCode();
                        Logger.Info(string.Format("Responder Object: {0}, Address: {1}, Port: {2}, Proxy: {3} - Reaching out to connect...",
                            objectHash, RemoteAddress, RemotePort, proxyHash));
                        // The proxy is registered with the balancer before the socket connects,
                        // presumably so its events reach this endpoint during the handshake; it
                        // only joins the send rotation after the socket connects.
                        balancer.ConnectProxy(ep);

                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Starting connection connect sequence",
                                                objectHash, RemoteAddress, RemotePort));
                        }
                        // If this await throws, control goes to the catch below, which unregisters
                        // and closes both the proxy and the connection before retrying.
                        await c.ConnectAsync((IPEndPoint)endpoint).ConfigureAwait(false);
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Adding new balancer to the rotation",
                                                objectHash, RemoteAddress, RemotePort));
                        }
                        balancer.AddToBalancerRotation(ep);
                        Logger.Info(string.Format("Responder Object: {0}, Address: {1}, Port: {2}, Proxy: {3} - Connection established.",
                            objectHash, RemoteAddress, RemotePort, proxyHash));
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Waiting to obtain the connect status lock.",
                                            objectHash, RemoteAddress, RemotePort));
                        }

                        // OnDisconnected may have flagged this proxy as failed while the await
                        // above ran; checking the flag under the same lock means the failure is
                        // never lost between the connect and setting Connected.
                        lock (_changeConnectStatusLock)
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Connect status lock obtained.",
                                                    objectHash, RemoteAddress, RemotePort));
                            }

                            if (_connectingProxyFailed)
                            {
                                _connectingProxy = null;
                                _connectingProxyFailed = false;
                                Logger.Info(string.Format("Responder Object: {0}, Address: {1}, Port: {2}, Proxy: {3} - The newly connected proxy has failed.",
                                    objectHash, RemoteAddress, RemotePort, proxyHash));
                                // Throwing here sends the attempt to the generic catch below,
                                // which tears the proxy down and retries after the delay, as for
                                // any other connect failure.
                                throw new Exception("The newly connected proxy has failed.");
                            }

                            // Update our state to be instance connected
                            EndpointStatus = EndpointStatus | ConnectionStatus.Connected;
                            // Startup is cleared only on the first success; later reconnects leave
                            // it cleared.
                            EndpointStatus = EndpointStatus & ~ConnectionStatus.Startup;

                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Raising the Connected status event.",
                                                    objectHash, RemoteAddress, RemotePort));
                            }
                            // ProxyConnected handlers run while the status lock is held, so a
                            // handler that calls back into ConnectAsync or ShutdownAsync on
                            // another thread would block until it returns.
                            OnConnected(this, new ConnectionEventEventArgs { EndpointProxy = ep });

                            _connectingProxy = null;
                            // The counter is lowered only on this success path, so 1 means a loop
                            // is still running and 0 means the endpoint is idle.
                            connectingCtr--;
                        }
                        break;
                    }
                    catch (System.InsufficientMemoryException im)
                    { // Bug 86990 
                        // log memory usage for debugging
                        Logging.LogMemoryUsage();
                        // Memory exceptions are rethrown instead of retried, which ends the loop
                        // with the counter still at 1 and Connecting still set.
                        throw;
                    }
                    catch (System.OutOfMemoryException oom)
                    { // Bug 86990 
                        // log memory usage for debugging
                        Logging.LogMemoryUsage();
                        throw;
                    }
                    catch (Exception ex)
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug(string.Format(
                                "Responder Object: {0}, Address: {1}, Port: {2} - An error occurred on connection attempt. Will wait {3} milliseconds before our next connection attempt. Error: {4}.",
                                objectHash, RemoteAddress, RemotePort, MILLISECONDS_WAIT_BEFORE_CONNECTION_RETRY, ex.Message));
                        }
                        // ep is always assigned before the try, so this disconnect and the null
                        // check below never see a null from this iteration.
                        balancer.DisconnectProxy(ep);
                        try
                        {
                            if (ep != null)
                            {
                                // Cleanup the EndpointProxy's threads
                                ep.CloseAsync().Wait(PACKET_STACK_SHUTDOWN_TIMEOUT);
                            }
                        }
                        catch (Exception endPointCycleException)
                        {
                            Logger.Warn(string.Format(
                            "Responder Object: {0}, Address: {1}, Port: {2} - A EndpointProxy failed to close after a failed connection attempt. Will log the exception and continue.",
                            objectHash, RemoteAddress, RemotePort), endPointCycleException);
                        }
                        try
                        {
                            if (c != null)
                            {
                                // Cleanup the Winsock Connection's threads and resources
                                c.CloseAsync().Wait(PACKET_STACK_SHUTDOWN_TIMEOUT);
                            }
                        }
                        catch (Exception winsockCycleException)
                        {
                            // Task.Wait wraps failures in an AggregateException; an
                            // ObjectDisposedException inside it means the connection was already
                            // closed, so it is logged at debug level only.
                            bool isNestedObjectDisposedException = false;
                            var aEx = winsockCycleException as AggregateException;
                            if (aEx != null)
                            {
                                if (aEx.InnerException is ObjectDisposedException)
                                {
                                    isNestedObjectDisposedException = true;
                                }
                                else
                                {
                                    if (aEx.InnerExceptions != null && aEx.InnerExceptions.Any(e => e is ObjectDisposedException))
                                    {
                                        isNestedObjectDisposedException = true;
                                    }
                                }
                            }

                            if (isNestedObjectDisposedException)
                            {
                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.Debug("The WinsockConnection has already successfully closed and disposed.", winsockCycleException);
                                }
                            }
                            else
                            {
                                Logger.Warn(string.Format(
                                "Responder Object: {0}, Address: {1}, Port: {2} - A WinsockConnection failed to close after a failed connection attempt. Will log the exception and continue.",
                                objectHash, RemoteAddress, RemotePort), winsockCycleException);
                            }
                        }

                        // A fixed delay with no backoff or retry limit: the loop retries every
                        // MILLISECONDS_WAIT_BEFORE_CONNECTION_RETRY ms until it connects or a
                        // shutdown is requested.
                        await Task.Delay(MILLISECONDS_WAIT_BEFORE_CONNECTION_RETRY).ConfigureAwait(false);
                    }
                }
            }
            finally
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Exiting ConnectAsync.",
                                objectHash, RemoteAddress, RemotePort));
                }
            }
        }

        /// <summary>
        /// Cleanly shuts down any active connection to the requestor, or no connections. The underlying communications will be 
        /// completed in their entirety before shutdown. No requests will be sent. The optional wait parameter can indicate that
        /// this endpoint should wait to fully shutdown until the wait instance is resolved.
        /// </summary>
        /// <param name="wait">[Optional] A reference to a ManualResetEvent instance that will be waited on before shutdown is completed.</param>
        /// <returns>A Task representing the execution of this method.</returns>
        public async Task ShutdownAsync(ManualResetEventSlim wait = null)
        {
            var objectHash = GetHashCode(); // Used only in logging.

            // Only the first caller moves the status to ShutdownPending; later callers return at
            // once without waiting for the first shutdown to finish.
            lock (_changeConnectStatusLock)
            {
                // This lock will prevent a race condition, where two tasks might attempt to shutdown at the same time.
                // This could end with an exception being thrown on the second invocation.

                if (!EndpointStatus.HasFlag(ConnectionStatus.ShutdownPending) && !EndpointStatus.HasFlag(ConnectionStatus.Shutdown))
                {
                    EndpointStatus = EndpointStatus | ConnectionStatus.ShutdownPending;
                }
                else
                {
                    var evaluatedEndpointStatus = EndpointStatus;
                    Logger.Info(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - A shutdown request was received but ignored. EndpointStatus={3}.",
                        objectHash, RemoteAddress, RemotePort, evaluatedEndpointStatus));
                    return;
                }
            }

            // Sending a pending shutdown message is an optional step, which gives the responder an opportunity to tell the requestor that it wants to shutdown.
            // This saves the requestor from sending messages to a responder that has initiated a shutdown.
            try
            {
                Logger.Info(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Sending Pending shutdown message.",
                    objectHash, RemoteAddress, RemotePort));
                // SendMessageAsync lets internal messages through during ShutdownPending, but it
                // still fails when there is no connection; that failure is logged at debug level
                // and shutdown goes on.
                await SendMessageAsync(Messaging.Message.PendingShutdownMessage).ConfigureAwait(false);
                Logger.Info(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Pending shutdown message sent successfully.",
                    objectHash, RemoteAddress, RemotePort));
            }
            catch (Exception ex)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Failed to send pending shutdown message.",
                        objectHash, RemoteAddress, RemotePort), ex);
                }
            }

            // The outer await still waits for the background task, so callers of ShutdownAsync
            // resume only after the wait handle is set and the balancer is shut down.
            await Task.Run(async () => // Run in the background, so the caller can move forward with managing their threads.
                {
                    if (wait != null)
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Blocking on the provided wait.",
                                        objectHash, RemoteAddress, RemotePort));
                        }
                        // This blocks a pool thread for as long as the caller holds the event
                        // unset; there is no timeout.
                        wait.Wait();
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Wait lifted.",
                                        objectHash, RemoteAddress, RemotePort));
                        }
                    }

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Shutting down the balancer.",
                                    objectHash, RemoteAddress, RemotePort));
                    }
                    await balancer.ShutdownAsync().ConfigureAwait(false);
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Balancer shutdown completed.",
                                    objectHash, RemoteAddress, RemotePort));
                        Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Setting endpoint status to Shutdown.",
                                    objectHash, RemoteAddress, RemotePort));
                    }

                    // Assigning instead of OR-ing drops every other flag, so after shutdown the
                    // status is exactly Shutdown and CanSend reports false.
                    EndpointStatus = ConnectionStatus.Shutdown;
                    // Removing handlers after the balancer shutdown stops any late message from
                    // reaching the application layer.
                    MessageReceived = null;
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// NOT SUPPORTED.
        /// In the Responder endpoint, we are not listening. This method is not supported, and will throw
        /// a NotSupportedException if it is.
        /// </summary>
        /// <exception cref="System.NotSupportedException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        public string Address
        {
            get { throw new NotSupportedException("This is a Responder. There is no need for a listening port or address."); }
            set { throw new NotSupportedException("This is a Responder. There is no need for a listening port or address."); }
        }

        /// <summary>
        /// NOT SUPPORTED.
        /// In the Responder endpoint, we are not listening. This method is not supported, and will throw
        /// a NotSupportedException if it is.
        /// </summary>
        /// <exception cref="System.NotSupportedException"></exception>
        public string Port
        {
            get { throw new NotSupportedException("This is a Responder. There is no need for a listening port or address."); }
            set { throw new NotSupportedException("This is a Responder. There is no need for a listening port or address."); }
        }

        /// <summary>
        /// Gets the _message types handled.
        /// </summary>
        /// <value>
        /// The _message types handled.
        /// </value>
        public List<string> MessageTypesHandled { get { return _messageTypesHandled; } }

        /// <summary>
        /// Gets or sets the serializer.
        /// </summary>
        /// <value>
        /// The serializer; this serializer is set to the value of the _serializer member.
        /// </value>
        public ISerializer Serializer
        {
            get { return _serializer; }
            set { _serializer = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResponderEndpoint" /> class.
        /// </summary>
        /// <param name="remoteAddress">The address of the listening endpoint.</param>
        /// <param name="remotePort">The address of the listening port.</param>
        /// <param name="messageTypesHandled">AThe list of message types handled by this endpoint. These message types will be used by a remote endpoint to understand how to properly message this endpoint..</param>
        /// <param name="responderName">The responder name.</param>
        /// <param name="minThreads">The ideal minimum number of threads to have in the .NET Thread Pool.</param>
        public ResponderEndpoint(string remoteAddress, string remotePort, List<string> messageTypesHandled, string responderName, int minThreads = 256)
        {
            // This changes the thread-pool minimums for the whole process, not just for this
            // endpoint.
            SetThreadMinimums(minThreads);

            Logger.Info(string.Format("Address: {0}, Port: {1} - Creating a new responder endpoint.",
                remoteAddress, remotePort));

            // A null or empty list is rejected because the connect response advertises these
            // types, and an endpoint that handles none is never chosen by a peer.
            if (messageTypesHandled == null || messageTypesHandled.Count == 0)
            {
                throw new ArgumentException("You must provide at least one message type to message types handled. If this endpoint cannot handle any message types, it cannot participate in any communications with other endpoints.");
            }

            // The list is stored by reference, but the connect response below is built from a
            // snapshot of it taken here.
            _messageTypesHandled = messageTypesHandled;
            this.RemotePort = remotePort;
            this.RemoteAddress = remoteAddress;
            EndpointStatus = EndpointStatus | ConnectionStatus.Created;

            // This message is built once and reused for every CONNECT_REQUEST_TYPE; it goes out
            // through CreateResponse in OnMessageReceived.
            _connectionMessage = new Message
            {
                MessageHeaders = new[] { "BAYONET_INTERNAL_MESSAGE" },
                MessageType = "CONNECT_REQUEST_RESPONSE_TYPE",
                Content = Serializer.Serialize<ConnectionMessage>(new ConnectionMessage { EndpointName = responderName, MessageTypesHandled = _messageTypesHandled.ToArray() })
            };

            // These handlers are wired after every field they use is set, so a balancer event
            // cannot see a half-built endpoint.
            balancer.ProxyDisconnected += this.OnDisconnected;
            balancer.MessageReceived += this.OnMessageReceived;

            EndpointName = responderName;
        }

        /// <summary>
        /// Sets the thread minimums to a specific value.
        /// </summary>
        /// <param name="minThreads">The _min threads.</param>
        private static void SetThreadMinimums(int minThreads)
        {
            int threadMinWorker, threadMinIOC;
            ThreadPool.GetMinThreads(out threadMinWorker, out threadMinIOC);

            // When one current value equals minThreads exactly, none of the branches match, so the
            // other value is left as it is.
            if (threadMinWorker < minThreads && threadMinIOC < minThreads)
            {
                ThreadPool.SetMinThreads(minThreads, minThreads);
            }
            else if (threadMinWorker < minThreads && threadMinIOC > minThreads)
            {
                ThreadPool.SetMinThreads(minThreads, threadMinIOC);
            }
            else if (threadMinWorker > minThreads && threadMinIOC < minThreads)
            {
                ThreadPool.SetMinThreads(threadMinWorker, minThreads);
            }
        }

        /// <summary>
        /// Sends the message.
        /// </summary>
        /// <param name="m">The message to be sent.</param>
        /// <returns>A task representing the execution of this method.</returns>
        /// <exception cref="System.InvalidOperationException">
        /// Responder Object: {0}, Address: {1}, Port: {2} - A shutdown is in progress. This endpoint is unable to send messages, except to oustanding requests. If this message is a response, try SendResponse instead.
        /// or
        /// This endpoint is unable to send messages. There is no active connection for this message type: { m[.MessageType].
        /// </exception>
        /// <exception cref="System.InvalidOperationException"></exception>
        public async Task SendMessageAsync(Message m)
        {
            var objectHash = GetHashCode(); // Used only in logging.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Starting SendMessageAsync. Sending an unsolicited message.",
                                objectHash, RemoteAddress, RemotePort));
            }

            // During ShutdownPending only responses and internal messages may go out; that is how
            // the pending-shutdown notices below still get sent.
            if (EndpointStatus.HasFlag(ConnectionStatus.ShutdownPending) && !m.HasHeader("IS_RESPONSE") && !m.HasHeader("BAYONET_INTERNAL_MESSAGE")) // If we are in a pending shutdown state, ignore new requests sent by the implementation layer.
            {
                // This message is a plain string, not a format call, so the {0}/{1}/{2}
                // placeholders show up literally.
                throw new InvalidOperationException("Responder Object: {0}, Address: {1}, Port: {2} - A shutdown is in progress. This endpoint is unable to send messages, except to oustanding requests. If this message is a response, try SendResponse instead.");
            }

            var messageId = m.Id;
            // CanSend lets the connect message types pass even when the endpoint is not Connected;
            // every other type needs both Connected and a usable proxy in the balancer.
            if (CanSend(m.MessageType))
            {
                try
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(string.Format("Message Id: {0} - Sending message through the balancer.",
                            messageId));
                    }
                    await balancer.SendMessageAsync(m).ConfigureAwait(false);
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(string.Format("Message Id: {0} - Message was sent successfully.",
                            messageId));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Info(string.Format("Message Id: {0} - Message send failed.",
                            messageId), ex);

                    throw;
                }
            }
            else
            {
                throw new InvalidOperationException("This endpoint is unable to send messages. There is no active connection for this message type: {0}.".Replace("{0}", m != null ? m.MessageType : string.Empty));
            }
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Completed SendMessageAsync.",
                                            objectHash, RemoteAddress, RemotePort));
            }
        }

        /// <summary>
        /// Sends a response to a message previously receieved.
        /// </summary>
        /// <param name="m">The originating request message.</param>
        /// <returns>A task representing the execution of this method.</returns>
        /// <exception cref="System.InvalidOperationException">This endpoint is unable to send messages. There is no active connection for this message type: { m[.MessageType].</exception>
        /// <exception cref="System.InvalidOperationException"></exception>
        public async Task SendResponseAsync(Message m)
        {
            var objectHash = GetHashCode(); // Used only in logging.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Starting SendResponseAsync. Sending a response to a previous message.",
                                objectHash, RemoteAddress, RemotePort));
            }

            var messageId = m.Id;
            if (CanSend(m.MessageType))
            {
                // Guid.Empty is treated as "not set", so a response must carry the id of the
                // request it answers.
                if (m.RespondingTo == Guid.Empty)
                {
                    throw new ArgumentException("The RespondingTo field on the message is null. For the receiver to properly handle your response, you must indicate what message you are responding to.");
                }

                // The header is added only if missing, so calling this twice on the same message
                // does not add it twice.
                if (!m.HasHeader("IS_RESPONSE"))
                {
                    m.AddHeader("IS_RESPONSE");
                }

                try
                {
                    await SendMessageAsync(m).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Logger.Info(string.Format("Message Id: {0} - Message send failed.",
                                messageId), ex);

                    throw;
                }
            }
            else
            {
                throw new InvalidOperationException("This endpoint is unable to send messages. There is no active connection for this message type: {0}.".Replace("{0}", m != null ? m.MessageType : string.Empty));
            }
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Completed SendResponseAsync.",
                                            objectHash, RemoteAddress, RemotePort));
            }
        }

        /// <summary>
        /// The request must carry IS_REQUEST; RespondingTo on the response is overwritten with the
        /// request id, and IS_RESPONSE is added so the send goes through during ShutdownPending.
        /// </summary>
        public async Task SendResponseAsync(Message request, Message response)
        {
            if (CanSend(response.MessageType))
            {
                if (!request.HasHeader("IS_REQUEST"))
                {
                    throw new InvalidOperationException("You are attempting to respond to a message that is not a request. A response can only be sent to a request. The headers of the request message contain no information to indicate that it was a request.");
                }

                var messageId = response.Id;
                response.RespondingTo = request.Id;

                if (!response.HasHeader("IS_RESPONSE"))
                {
                    response.AddHeader("IS_RESPONSE");
                }

                try
                {
                    await SendMessageAsync(response).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Logger.Info(string.Format("Message Id: {0} - Message send failed.",
                                messageId), ex);

                    throw;
                }
            }
            else
            {
                throw new InvalidOperationException("This endpoint is unable to send messages. There is no active connection for this message type: {0}.".Replace("{0}", response != null ? response.MessageType : string.Empty));
            }
        }

        /// <summary>
        /// Occurs when [message received].
        /// </summary>
        public event MessageReceivedEventHandler MessageReceived;

        /// <summary>
        /// Called when [message received].
        /// </summary>
        /// <param name="args">The <see cref="MessageReceivedEventArgs" /> instance containing the event data.</param>
        protected async void OnMessageReceived(object sender, MessageEventArgs args)
        {
            Message request = null;
            var isActionable = false;

            int objectHash = GetHashCode();
            var messageId = Guid.Empty;

            if (args != null && args.Message != null)
            {
                request = args.Message;
                messageId = request.Id;
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2}, Message Id: {3} - Message received.",
                                objectHash, RemoteAddress, RemotePort, messageId));
                }
                isActionable = true;
            }

            if (isActionable)
            {
                Message response = null;

                if (EndpointStatus.HasFlag(ConnectionStatus.ShutdownPending))
                {
                    // During ShutdownPending, plain responses fall through and are still passed to
                    // MessageReceived; requests, unsolicited messages and internal messages get a
                    // pending-shutdown notice instead and are not passed on.
                    if (!request.HasHeader("IS_RESPONSE") || request.HasHeader("BAYONET_INTERNAL_MESSAGE"))
                    {
                        try
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.Debug(string.Format(
                                    "Responder Object: {0}, Address: {1}, Port: {2} - A message (Message Id: {3}) was received from a remote endpoint during a pending shutdown. Attempting to send a pending shutdown message to the remote endpoint.",
                                    objectHash, RemoteAddress, RemotePort, messageId));
                            }

                            if (request.HasHeader("IS_REQUEST"))
                            {
                                // A request gets a correlated response so the sender can match it
                                // to its pending call; other messages get an unsolicited notice.
                                response = request.CreateResponse(Messaging.Message.PendingShutdownMessage);
                                await SendResponseAsync(response).ConfigureAwait(false);
                            }
                            else
                            {
                                await SendMessageAsync(Messaging.Message.PendingShutdownMessage).ConfigureAwait(false);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn(string.Format(
                                "Message Id: {0} - Failed to send pending shutdown response to the remote endpoint.",
                                messageId), ex);
                        }
                        return;
                    }
                }
                if (EndpointStatus.HasFlag(ConnectionStatus.Shutdown))
                {
                    Logger.Warn(string.Format(
                            "Responder Object: {0}, Address: {1}, Port: {2} - This responder is in a shutdown state yet it received a message. This indicates a likely bug further up the stack. No response will be sent.",
                            objectHash, RemoteAddress, RemotePort));
                    return;
                }

                // Connection handshakes are answered on the proxy that received them, not through
                // the balancer, because during connect that proxy is not in the send rotation yet.
                if (request.MessageType == "CONNECT_REQUEST_TYPE")
                {
                    response = request.CreateResponse(_connectionMessage);
                    var responseId = response.Id;

                    try
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2}, Message Id: {3} - This is a connection request. Responding with a connect response. Response Id: {4}",
                            objectHash, RemoteAddress, RemotePort, messageId, responseId));
                        }
                        await ((EndpointProxy)sender).SendMessageAsync(response).ConfigureAwait(false);
                        // A handshake that was answered is not passed on; if the reply fails, the
                        // message falls through to MessageReceived handlers.
                        return;
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(string.Format("Responder Object: {0}, Address: {1}, Port: {2}, Message Id: {3} - There was an error replying to connection request message.",
                                            objectHash, RemoteAddress, RemotePort, messageId), ex);
                    }
                }

                if (MessageReceived != null)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(string.Format(
                                "Responder Object: {0}, Address: {1}, Port: {2} - Bubbling message up the stack. Message Id: {3}",
                                objectHash, RemoteAddress, RemotePort, messageId));
                    }
                    // The event is read twice, so a handler removed by ShutdownAsync between the
                    // check and the call can cause a NullReferenceException.
                    MessageReceived(this, args);
                }
            }
            else
            {
                Logger.Error(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - A message received event was raised, but there is no message in the event args. This should never occur. This indicates there is a likely bug somewhere in the Bayonet stack.",
                    objectHash, RemoteAddress, RemotePort));
                // This throw happens before any await, so the balancer sees it on the thread that
                // raised the event.
                throw new ArgumentOutOfRangeException(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - A message received event was raised, but there is no message in the event args.",
                    objectHash, RemoteAddress, RemotePort));
            }
        }

        /// <summary>
        /// Occurs when [endpoint connected].
        /// </summary>
        public event ConnectionEventEventHandler ProxyConnected;

        /// <summary>
        /// Called when [endpoint connected].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ConnectionEventEventArgs"/> instance containing the event data.</param>
        private void OnConnected(object sender, ConnectionEventEventArgs args)
        {
            if (ProxyConnected != null)
            {
                ProxyConnected(this, args);
            }
        }

        /// <summary>
        /// Occurs when [endpoint disconnected].
        /// </summary>
        public event ConnectionEventEventHandler ProxyDisconnected;

        /// <summary>
        /// Handles the event when an endpoint proxy disconnects. This method will attempt to reconnect the responder endpoint
        /// to the requestor endpoint.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ConnectionEventEventArgs"/> instance containing the event data.</param>
        private void OnDisconnected(object sender, ConnectionEventEventArgs args)
        {
            var objectHash = GetHashCode(); // Used only in logging.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - OnDisconnected Start",
                                            objectHash, RemoteAddress, RemotePort));
            }

            lock (_changeConnectStatusLock)
            {
                // While an attempt is running, a disconnect from an older proxy is ignored: the
                // running loop will establish the new link.
                if (connectingCtr > 0 && sender != _connectingProxy)
                {
                    var senderHash = sender.GetHashCode();
                    var _connectingProxyHash = _connectingProxy == null ? 0 : _connectingProxy.GetHashCode();
                    Logger.Info(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Proxy has been disconnected, but a connection is being attempted. Will allow the existing attempt to succeed. Returning from OnDisconnected.",
                        objectHash, RemoteAddress, RemotePort));
                    Logger.Info(string.Format("Sender hash: {0}, Connecting proxy hash = {1}", senderHash, _connectingProxyHash));
                    return;
                }
                else if (connectingCtr > 0 && sender == _connectingProxy)
                {
                    var senderHash = sender.GetHashCode();
                    var _connectingProxyHash = _connectingProxy == null ? 0 : _connectingProxy.GetHashCode();
                    // Only the flag is set here; the connecting loop sees it under the lock after
                    // its own connect finishes, then discards that proxy and retries.
                    _connectingProxyFailed = true;
                    Logger.Info(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - The connecting proxy failed. Notified the connecting thread.",
                        objectHash, RemoteAddress, RemotePort));
                    Logger.Info(string.Format("Sender hash: {0}, Connecting proxy hash = {1}", senderHash, _connectingProxyHash));
                    return;
                }

                if (EndpointStatus.HasFlag(ConnectionStatus.ShutdownPending) || EndpointStatus.HasFlag(ConnectionStatus.Shutdown))
                {
                    Logger.Info(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Proxy has been disconnected, but this endpoint is shutting down. Ignoring proxy disconnect messages.",
                        objectHash, RemoteAddress, RemotePort));
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - OnDisconnected Completed",
                            objectHash, RemoteAddress, RemotePort));
                    }
                    return;
                }

                // Connected is cleared only when no attempt is running; ProxyDisconnected handlers
                // run under the status lock before it is cleared.
                if (connectingCtr == 0)
                {
                    Logger.Info(string.Format(
                        "Responder Object: {0}, Address: {1}, Port: {2} - Proxy has been disconnected. Changing responder state to not connected.",
                        objectHash, RemoteAddress, RemotePort));
                    if (ProxyDisconnected != null)
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug(string.Format(
                                "Responder Object: {0}, Address: {1}, Port: {2} - Notifying listeners that this endpoint is disconnected.",
                                objectHash, RemoteAddress, RemotePort));
                        }
                        args.EndpointProxy = (EndpointProxy)sender;
                        ProxyDisconnected(this, args);
                    }

                    EndpointStatus = EndpointStatus & ~ConnectionStatus.Connected;
                }
            }

            Logger.Info(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Attempting to reconnect.",
                objectHash, RemoteAddress, RemotePort));
            // This blocks the thread raising the balancer's disconnect event until a new
            // connection succeeds, which may take many retry delays.
            ConnectAsync().Wait();
        }

        /// <summary>
        /// Gets the remote address.
        /// </summary>
        /// <value>
        /// The remote address.
        /// </value>
        public string RemoteAddress { get; protected set; }

        /// <summary>
        /// Gets the remote port.
        /// </summary>
        /// <value>
        /// The remote port.
        /// </value>
        public string RemotePort { get; protected set; }

        /// <summary>
        /// Gets the endpoint status.
        /// </summary>
        /// <value>
        /// The endpoint status.
        /// </value>
        public ConnectionStatus EndpointStatus { get; private set; }

        /// <summary>
        /// Determines whether we an send messages or not.
        /// </summary>
        /// <param name="messageType">The message type we want to send.</param>
        /// <returns>
        ///   <c>true</c> if this instance can send; otherwise, <c>false</c>.
        /// </returns>
        public bool CanSend(string messageType = null)
        {
            var objectHash = GetHashCode(); // Used only in logging.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Checking if responder has a requestor it can send messages to.",
                            objectHash, RemoteAddress, RemotePort));
            }

            // When Connected, only the balancer decides, so the connect-type exemption below
            // applies only while the endpoint is not Connected.
            if (EndpointStatus.HasFlag(ConnectionStatus.Connected))
            {
                bool canSend = balancer.CanSend;
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - CanSend is: {3}",
                                 objectHash, RemoteAddress, RemotePort, canSend));
                }
                return canSend;
            }

            // The handshake types are allowed before Connected because the connect exchange runs
            // before the endpoint counts as connected.
            if (messageType == "CONNECT_REQUEST_TYPE" || messageType == "CONNECT_REQUEST_RESPONSE_TYPE")
            {
                return true;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Responder Object: {0}, Address: {1}, Port: {2} - Unable to send. There are no connections to requestors.",
                                    objectHash, RemoteAddress, RemotePort));
            }

            return false;
        }
    }
}
