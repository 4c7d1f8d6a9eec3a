using Telsarel.Communication.Connections;
using Telsarel.Communication.Endpoints.Balancers;
using Telsarel.Communication.Events;
using Telsarel.Communication.Messaging;
using Telsarel.Communication.Messaging.CommonMessages;
using Telsarel.Communication.Messaging.Serializers;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Telsarel.Communication.Connections.PacketStack;
using Telsarel.Communication.Utils;
using Logging = Telsarel.Communication.Utils.Logging;

namespace Telsarel.Communication.Endpoints
{
    /// <summary>
    /// Requestor side of the messaging layer: listens for responders, learns the message types each
    /// one handles from the connect handshake, and keeps one load balancer per message type to
    /// route outbound messages.
    /// </summary>
    public class RequestorEndpoint : IRequestorEndpoint
    {
        /// <summary>
        /// Provides a way to obtain an endpoint proxy from a connection.
        /// </summary>
        protected ProxyFactory<EndpointProxy> proxyFactory = new ProxyFactory<EndpointProxy>();

        /// <summary>
        /// The thread that manages listening for new connections coming into the requestor.
        /// </summary>
        private Thread listenLoop;

        /// <summary>
        /// The select/poll queue listener that holds the connection that waits for new connections.
        /// </summary>
        private Connection _listeningConnection;

        /// <summary>
        /// The collection of message types that this particular requestor/responder handles.
        /// This collection is shared with connected requestors/responders for creating requests and 
        /// processing and acknowledging responses.
        /// </summary>
        private readonly List<string> _messageTypesHandled;

        /// <summary>
        /// The serializer used for all messages. Default implementation is Default Bayonet Serializer.
        /// </summary>
        private ISerializer _serializer = new DefaultSerializer();

        /// <summary>
        /// The settings used on all connections that are serviced by this endpoint.
        /// </summary>
        private PacketStackSettings _packetStackSettings = new PacketStackSettings { EndpointType = EndpointType.Requestor };

        /// <summary>
        /// Cancelled by ShutdownAsync to break the listener thread out of its wait on a pending
        /// accept. It is disposed and set to null in Dispose, so Listen and ShutdownAsync must not
        /// run after Dispose.
        /// </summary>
        private CancellationTokenSource requestorCancelTokens = new CancellationTokenSource();

        /// <summary>
        /// Lock object for either balancers dictionary or any individual load balancer. Any use
        /// of the _balancers dictionary or any use of any load balancer in the dictionary should use this
        /// object as a lock.
        /// </summary>
        private readonly object _balancersLock = new object();

        /// <summary>
        /// Dictionary of load balancers for each message type handled.
        /// </summary>
        private readonly Dictionary<string, LoadBalancer> _balancers = new Dictionary<string, LoadBalancer>();

        /// <summary>
        /// A value indicating if this object has already been disposed or is currently being disposed.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// A lock that ensures only one thread is disposing of this object at a time.
        /// </summary>
        private readonly object _disposing = new object();

        public ISerializer Serializer
        {
            get { return _serializer; }
            set { _serializer = value; }
        }

        private Message _connectionMessage
        {
            get
            {
                // Built fresh on each read, so it carries the current EndpointName and a snapshot
                // of the handled types at the moment a responder connects. The internal header
                // lets this message through even during a pending shutdown in SendMessageAsync.
                var message = new Message
                {
                    MessageHeaders = new[] { "BAYONET_INTERNAL_MESSAGE" },
                    MessageType = "CONNECT_REQUEST_TYPE",
                    Content = Serializer.Serialize(
                        new ConnectionMessage
                        {
                            EndpointName = EndpointName,
                            MessageTypesHandled = _messageTypesHandled.ToArray()
                        }
                    )
                };

                return message;
            }
        }

        /// <summary>
        /// The listening address for this requestor instance.
        /// </summary>
        public string Address
        {
            get;
            set;
        }

        /// <summary>
        /// The listening port for this requestor instance.
        /// </summary>
        public string Port
        {
            get;
            set;
        }

        /// <summary>
        /// The list of messageTypesHandled that this endpoint is capable of responding to.
        /// </summary>
        public List<string> MessageTypesHandled
        {
            get { return _messageTypesHandled; }
        }

        /// <summary>
        /// The name of this requestor.
        /// </summary>
        public string EndpointName
        {
            get;
            set;
        }

        /// <summary>
        /// Basic constructor for a protected (inheritance only ) requestor perspective.
        /// </summary>
        protected RequestorEndpoint()
        {
            Logger.Info("Creating a new requestor endpoint.");

            // Flags are OR-ed in (Created, then Listening, then ShutdownPending) so that later
            // checks can test each state on its own with HasFlag.
            EndpointStatus |= ConnectionStatus.Created;

            if (Logger.IsDebugEnabled) { Logger.Debug("Endpoint is in created status."); }
        }

        /// <summary>
        /// Basic constructor for a protected (inheritance only) requestor perspective setting the
        /// connection parameters.
        /// </summary>
        /// <param name="address">The IP address of the responder endpoint.</param>
        /// <param name="port">The port of the responder endpoint, should be listening.</param>
        /// <param name="minThreads">Minimum number of threads to configure for ThreadPool on this machine.</param>
        protected RequestorEndpoint(string address, string port, int minThreads)
            : this()
        {
            Address = address;
            Port = port;

            SetThreadMinimums(minThreads);
        }

        /// <summary>
        /// Public constructor for a usable requestor perspective configured to have messageTypesHandled
        /// it is capable of handling.
        /// </summary>
        /// <param name="address">The IP address of the responder endpoint</param>
        /// <param name="port">The port of the responder endpoint</param>
        /// <param name="messageTypesHandled">Message types that this Requestor will send along to responders.</param>
        /// <param name="requestorName">The name of this requestor.</param>
        /// <param name="minThreads">Minimum number of threads to configure for ThreadPool on this machine. Default value is 256.</param>
        public RequestorEndpoint(string address, string port, List<string> messageTypesHandled, string requestorName, int minThreads = 256)
            : this(address, port, minThreads)
        {
            // Only this constructor validates the list. The protected constructors leave
            // _messageTypesHandled null, and _connectionMessage would then throw when a responder
            // connects.
            if (messageTypesHandled == null || messageTypesHandled.Count == 0)
            {
                throw new ArgumentException(
                    @"You must provide at least one message type to message types handled. If this endpoint cannot handle any message types, it cannot participate in any communications with other endpoints.");
            }

            // The caller's list is stored, not copied, so later changes to it show up in the
            // handshake sent to responders that connect afterwards.
            _messageTypesHandled = messageTypesHandled;
            EndpointName = requestorName;
        }

        /// <summary>
        /// Sets the minimum allowed threads for the system. This will prevent jumps and drops in the threadpool, allowing Bayonet to operate much more efficiently.
        /// </summary>
        /// <param name="minThreads">The minimum number of threads available to the threadpool.</param>
        private static void SetThreadMinimums(int minThreads)
        {
            //Global set for all queries to the engine.
            int workers, io;

            System.Threading.ThreadPool.GetMinThreads(out workers, out io);
            // Only raises minimums and never lowers them. A count exactly equal to minThreads
            // falls into no branch. For example, with workers = 256 and io = 8, a minThreads of
            // 256 leaves io unchanged. With workers = 8 and io = 8, both are raised to 256.
            if (workers < minThreads && io < minThreads)
            {
                System.Threading.ThreadPool.SetMinThreads(minThreads, minThreads);
            }
            else if (workers < minThreads && io > minThreads)
            {
                System.Threading.ThreadPool.SetMinThreads(minThreads, io);
            }
            else if (io < minThreads && workers > minThreads)
            {
                System.Threading.ThreadPool.SetMinThreads(workers, minThreads);
            }
        }

        #region Events

        /// <summary>
        /// Provides a notification that this endpoint has received an actionable message from the connection.
        /// These should be business logic/malformed protocol type messages. Idle/Timeout messages should be
        /// handled by any endpoints echoing something back.
        /// </summary>
        public event MessageReceivedEventHandler MessageReceived;

        /// <summary>
        /// The connection status of this requestor
        /// </summary>
        public ConnectionStatus EndpointStatus
        {
            get;
            private set;
        }

        /// <summary>
        /// Start a new listening socket.
        /// </summary>
        protected void StartNewListenerConnection(int backlog)
        {
            Logger.Info("Creating and starting a new listener socket.");
            //If there is already a listening socket, we are potentially closing a socket that can see new connections.
            if (_listeningConnection != null)
            {
                if (Logger.IsDebugEnabled)
                { Logger.Debug("An old lisening socket was found, will attempt to close it before replacing it."); }
                try
                {
                    if (Logger.IsDebugEnabled)
                    { Logger.Debug("Closing old listening socket."); }
                    // Not awaited, so the old socket may still be closing while the replacement
                    // below binds. Any failure here is only logged, so a broken old socket never
                    // stops the rebuild.
                    _listeningConnection.CloseAsync();
                    if (Logger.IsDebugEnabled)
                    { Logger.Debug("Old listening socket closed."); }
                }
                catch (Exception ex)
                {
                    if (Logger.IsDebugEnabled)
                    { Logger.Debug("Failure on closing old listening connection.", ex); }
                }
            }


            var listenerConnection = new WinsockConnection(_packetStackSettings, ConnectionType.Listener);
            listenerConnection.WaitAndListen(Address, Port, backlog);
            _listeningConnection = listenerConnection;
            Logger.Info("Setting endpoint status to listening.");
            // Status stays Listening across rebuilds. No flag is cleared when the old socket is
            // closed.
            EndpointStatus |= ConnectionStatus.Listening;
        }

        /// <summary>
        /// Start this endpoint listening for connections and messages.
        /// </summary>
        public void Listen(int backlog = 100)
        {
            // Only a null Address is rejected here. An empty or malformed value fails later, when
            // the listener binds.
            if (Address == null)
            {
                Logger.Fatal(string.Format("The address configured for this requestor: {0} is null or invalid.", Address));
                throw new InvalidOperationException(string.Format("The address configured for this requestor: {0} is null or invalid.", Address));
            }

            StartNewListenerConnection(backlog);
            listenLoop = new Thread(() =>
                {
                    bool rebuild = false;
                    try
                    {
                        // The loop exits cleanly when ShutdownPending is set, but a blocked accept
                        // is only released by the cancellation token. ShutdownAsync therefore sets
                        // the flag and cancels the token together.
                        while (!EndpointStatus.HasFlag(ConnectionStatus.ShutdownPending))
                        {
                            try
                            {
                                rebuild = false;
                                var acceptTask = ((WinsockConnection)_listeningConnection).AcceptConnectionAsync(_packetStackSettings);

                                try
                                {
                                    // WaitAny with the token throws OperationCanceledException on
                                    // cancel. The return that follows still runs the outer
                                    // finally, which closes the listening socket.
                                    Task.WaitAny(new[] { acceptTask }, requestorCancelTokens.Token);
                                }
                                catch (OperationCanceledException)
                                {
                                    if (Logger.IsDebugEnabled)
                                        Logger.Debug(
                                            "Listening thread recieved a cancellation request. Thread is shutting down.");
                                    return;
                                }

                                WinsockConnection responderConnection = null;
                                try
                                {
                                    // Result wraps accept failures in AggregateException, so they
                                    // reach the general catch below. The loop then continues with
                                    // the same listener rather than rebuilding.
                                    responderConnection = (WinsockConnection)acceptTask.Result;
                                }
                                catch (OutOfMemoryException outOfMemoryException)
                                {
                                    Logger.Fatal(
                                        "Responder attempted to connect but failed with an out of memory error. This is an unrecoverable error.",
                                        outOfMemoryException);
                                    Logging.LogMemoryUsage();

                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    Logger.Info("Responder attempted to connect but failed. Aborting this connect attempt.",
                                        ex);
                                    continue;
                                }
                                Logger.Info("Connection request accepted.");
                                // The handshake runs off the listener thread, so a slow responder
                                // never delays the next accept. responderConnection is a fresh
                                // local on each iteration, so each closure captures its own
                                // connection.
                                Task.Run(async () =>
                                    {
                                        if (Logger.IsDebugEnabled)
                                        {
                                            Logger.Debug(
                                                "Connection request recieved from new responder. Preparing to send connection message.");
                                        }

                                        try
                                        {
                                            // The requestor speaks first: it sends its name and
                                            // handled types, and the responder's reply lists the
                                            // types the responder handles.
                                            var response = await responderConnection.SendRequestAsync(_connectionMessage).ConfigureAwait(false);

                                            ConnectionRequestOnListener(responderConnection, new MessageEventArgs(response));
                                            Logger.Info("Finished handling connection negotiation.");
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Warn(
                                                "A connection request was attempted, but completion failed. Abandoning connection attempt.",
                                                ex);
                                        }
                                    });
                            }
                            catch (ObjectDisposedException ex)
                            {
                                // These socket-level failures mark the listener as broken. The
                                // finally block replaces it before the next iteration.
                                rebuild = true;
                                Logger.Warn("The listening socket failed.", ex);
                            }
                            catch (ArgumentNullException ex)
                            {
                                rebuild = true;
                                Logger.Warn("The connect failed to complete.", ex);
                            }
                            catch (SocketException ex)
                            {
                                // Socket failed.
                                rebuild = true;
                                Logger.Warn("Received SocketException on listener socket.", ex);
                            }
                            catch (Exception ex)
                            {
                                //Bad thing happened we don't know about so we catch, make sure this gets logged.
                                Logger.Warn("An error occurred on listen, but is being left unhandled.", ex);
                                // Unknown exceptions end the listener thread. The outer finally
                                // still closes the socket, but no new connections are accepted
                                // after that.
                                throw;
                            }
                            finally
                            {
                                //if the connection is killed by the responder or the responder did not successfully attempt a connection
                                //then rebuild the connection and try again.
                                if (rebuild)
                                {
                                    // The rebuild itself is not guarded. If binding fails here,
                                    // the exception leaves the finally block and ends the thread.
                                    StartNewListenerConnection(backlog);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Runs on every exit path, including cancellation, so the socket is
                        // released before ShutdownAsync's Join returns.
                        _listeningConnection.CloseAsync().Wait();
                    }

                }) { Name = EndpointName + " Connection Listener" };

            // This allows the process to exit if the user hits CTRL+C.
            listenLoop.IsBackground = true;

            listenLoop.Start();
        }

        /// <summary>
        /// Do not wire up a connection received from this event handler to the event handler itself on some 
        /// other function. This is used to establish a connection and add a connection to the load balancers and then
        /// discarded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ConnectionRequestOnListener(object sender, MessageEventArgs args)
        {
            Guid connectionRequestId = args.Message.Id;
            string remoteIpAddress = null;
            string remotePort = null;

            if (args.Message.HasHeader("REMOTE_IP_ADDRESS"))
                remoteIpAddress = args.Message.GetHeaderValue("REMOTE_IP_ADDRESS");

            if (args.Message.HasHeader("REMOTE_PORT_ADDRESS"))
                remotePort = args.Message.GetHeaderValue("REMOTE_PORT_ADDRESS");

            Logger.Info(
                string.Format(
                    "Connect Request Id: {0} - Received connection request on listener from responder at: {1}",
                    connectionRequestId, remoteIpAddress));

            // Any other reply type is ignored, so a connection that answers with something
            // unexpected is never added to a balancer.
            if (args.Message.MessageType == "CONNECT_REQUEST_RESPONSE_TYPE")
            {
                Connection newConnection = (Connection)sender;

                // One proxy is shared across every message type the responder reports. It
                // therefore sits in several balancers and may receive duplicate proxy-connected
                // events, one per type.
                var proxy = proxyFactory.CreateProxy(newConnection);

                string receivedMessageContent = args.Message != null ? args.Message.Content : null;

                // An empty reply, an undeserializable payload, or an empty type list leaves the
                // connection unregistered without any error.
                if (!string.IsNullOrWhiteSpace(receivedMessageContent))
                {
                    ConnectionMessage connectionMessage =
                        Serializer.Deserialize<ConnectionMessage>(receivedMessageContent);

                    if (connectionMessage != null && connectionMessage.MessageTypesHandled != null &&
                        connectionMessage.MessageTypesHandled.Length > 0)
                    {
                        foreach (string messageType in connectionMessage.MessageTypesHandled)
                        {
                            Logger.Info(
                                string.Format(
                                    "Connect Request Id: {0} - Connected endpoint can handle message type: {1}",
                                    connectionRequestId, messageType));
                            AddRemoteEndpoint(messageType, proxy, remoteIpAddress, remotePort);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Begins the process of shutting this endpoint down. All endpoint proxies will be shut down.
        /// Pending send and receives will be allowed to timeout, but all future requests will be
        /// refused.
        /// </summary>
        public async Task ShutdownAsync()
        {
            //we only want this to happen once.
            if (!EndpointStatus.HasFlag(ConnectionStatus.ShutdownPending))
            {
                // Setting the flag first makes the listener loop and the public send methods
                // refuse new work before the notification phase starts.
                EndpointStatus |= ConnectionStatus.ShutdownPending;
                requestorCancelTokens.Cancel();
                //Stop the thread managing the listening socket.
                try
                {
                    Logger.Info("Waiting for listener loop to shutdown.");
                    // Join throws ThreadStateException if Listen was never called and the thread
                    // never started. That case is logged and shutdown proceeds.
                    listenLoop.Join();
                    Logger.Info("The listener loop has stopped successfully.");
                }
                catch (ThreadStateException ex)
                {
                    Logger.Info(
                        "An error was encountered when trying to wait on the listenLoop thread to stop. Proceeding with requestor shutdown.",
                        ex);
                }

                //Get a list of the balancers so we can tell the responders we're shutting down (and block until they know about it.)
                LoadBalancer[] requestorLoadBalancers = new LoadBalancer[_balancers.Values.Count];
                // This copy is taken outside _balancersLock. Handshake tasks that are still
                // running could add balancers concurrently, which the lock comment says should not
                // happen.
                _balancers.Values.CopyTo(requestorLoadBalancers, 0);

                //Start a shutdown message that will propagate to all the endpoints we have balancers for.
                //These are clients that this requestor has that the requestor can no longer send any messages to.
                var pendingShutdownProcessList = new List<Task>();
                foreach (var loadBalancer in requestorLoadBalancers)
                {
                    EndpointProxy[] allProxies = new EndpointProxy[loadBalancer.Proxies.Count];
                    loadBalancer.Proxies.CopyTo(allProxies);
                    foreach (var proxy in allProxies)
                    {
                        // A proxy registered under several message types appears in several
                        // balancers, so it is sent the shutdown notice once per balancer.
                        pendingShutdownProcessList.Add(proxy.SendMessageAsync(Message.PendingShutdownMessage));
                    }
                }

                //Wait until the message has been sent to all the endpoints we have balancers for. We only wait a little bit though, because some endpoints
                //will not hear us since the responder is likely to have already gone down, or the responder might also be in a pending shutdown.
                //End result is: It is possible for responders to not be notified that this requestor is going offline. The responder will eventually figure that out though.
                try
                {
                    // Bounded to twice the packet ack timeout. Responders that are already down do
                    // not stall shutdown past this limit.
                    Task.WaitAll(pendingShutdownProcessList.ToArray(), Settings.PacketAckTimeout * 2);
                }
                catch (Exception ex)
                {
                    Logger.Info(
                        @"Some responders may not have received the pending shutdown message. Proceeding with shutdown.",
                        ex);
                }

                //Shutdown all the balancers.
                var balancerShutdownProcessList = new List<Task>();
                foreach (var loadBalancer in requestorLoadBalancers)
                {
                    // Entries come from Dictionary values that are never set to null, so this
                    // check never excludes anything.
                    if (loadBalancer != null)
                    {
                        balancerShutdownProcessList.Add(loadBalancer.ShutdownAsync());
                    }
                }

                await Task.WhenAll(balancerShutdownProcessList.ToArray()).ConfigureAwait(false);

                // Assigned rather than OR-ed, so after shutdown the status is exactly Shutdown,
                // and ShutdownPending is no longer set.
                EndpointStatus = ConnectionStatus.Shutdown;
            }
        }

        /// <summary>
        /// Adds the connection to a balancer for a specific handled message type. This allows
        /// all messages of the given type to be load balanced over all available matching
        /// connections.
        /// </summary>
        /// <param name="messageType">The message type that the load balancer will handle</param>
        /// <param name="proxy">The proxy to the responder endpoint containing the remote connection.</param>
        /// <param name="ipAddress">The remote endpoints IP address.</param>
        /// <param name="port">The port the remote endpoint is listening on.</param>
        protected void AddRemoteEndpoint(string messageType, EndpointProxy proxy, string ipAddress, string port)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Waiting on the _balancers lock.");
            }
            lock (_balancersLock)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Obtained _balancers lock.");
                }
                // The balancer for a type is created lazily on the first responder that reports
                // it. Event handlers are attached only once, at creation, so they are never
                // duplicated.
                if (!_balancers.ContainsKey(messageType))
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(string.Format("Creating a new balancer for message type: {0}", messageType));
                    }
                    var loadBalancer = new LoadBalancer();
                    _balancers.Add(messageType, loadBalancer);
                    //register for events on the balancer, so we can bubble them up and down the proper paths.
                    loadBalancer.ProxyDisconnected += OnProxyDisconnect;
                    loadBalancer.MessageReceived += OnMessageReceived;
                }

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(
                        string.Format(
                            "Adding this proxy to the available set in balancers for message type: {0}",
                            messageType));
                }
                // ConnectProxy and then AddToBalancerRotation run under the same lock. The proxy
                // is therefore visible in rotation only after it is connected in the balancer.
                _balancers[messageType].ConnectProxy(proxy);
                _balancers[messageType].AddToBalancerRotation(proxy);
                //Notify anyone listening to proxy connection events.

                ConnectionEventEventArgs eventArgs = new ConnectionEventEventArgs() { EndpointProxy = proxy, HandledMessageType = messageType, RemoteAddress = ipAddress, RemotePort = port };
                // Raised while _balancersLock is held. A handler that calls back into
                // AddRemoteEndpoint on another thread, or waits on one that does, can deadlock.
                OnProxyConnected(proxy, eventArgs);

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(
                        string.Format(
                            "Proxy successfully added to the load balancer for message type: {0}",
                            messageType));
                }
            }
        }

        /// <summary>
        /// Attempts to send a message onto the wire. 
        /// </summary>
        /// <param name="m">The message to send</param>
        public async Task SendMessageAsync(Message m)
        {
            if (m == null)
            {
                const string reason = "SendMessageAsync - Message is null. Null is an invalid parameter.";
                Logger.Info(reason);
                throw new ArgumentNullException("m", reason);
            }

            Guid messageId = m.Id;

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Message Id: {0} - SendMessageAsync Start", messageId));
            }

            // During shutdown, only messages carrying the internal header may pass. This is what
            // lets the pending shutdown notice from OnMessageReceived go out.
            if (EndpointStatus.HasFlag(ConnectionStatus.ShutdownPending) &&
                !m.HasHeader("BAYONET_INTERNAL_MESSAGE"))
            {
                throw new InvalidOperationException(
                    string.Format(
                        "Message Id: {0} - A shutdown is in progress. This endpoint is unable to send messages.",
                        messageId));
            }

            var messageType = m.MessageType;

            if (CanSend(m.MessageType))
            {
                // CanSend returns true for the connect request types even when no balancer exists
                // for them. In that case this lookup throws KeyNotFoundException rather than
                // InvalidOperationException.
                LoadBalancer balancer = _balancers[m.MessageType];
                try
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(
                            string.Format("Message Id: {0} - Sending message through the balancer.",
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
                    Logger.Info(string.Format("Message Id: {0} - Message send failed.", messageId), ex);
                    throw;
                }
            }
            else
            {
                throw new InvalidOperationException(
                    string.Format(
                        "Message Id: {0} - This endpoint is unable to send messages. There is no active connection for this message type: {1}.",
                        messageId, messageType));
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Message Id: {0} - SendMessageAsync Complete", messageId));
            }
        }

        /// <summary>
        /// Attempts to send a message onto the wire and await a response.
        /// </summary>
        /// <param name="m">The message to send.</param>
        /// <returns>Response from remote endpoint.</returns>
        public async Task<Message> SendRequestAsync(Message m)
        {
            if (m == null)
            {
                const string reason = "SendRequestAsync - Message is null. Null is an invalid parameter.";
                Logger.Info(reason);
                throw new ArgumentNullException("m", reason);
            }

            Guid messageId = m.Id;

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Message Id: {0} - SendRequestAsync Start", messageId));
            }

            if (EndpointStatus.HasFlag(ConnectionStatus.ShutdownPending))
            {
                throw new InvalidOperationException(
                    string.Format(
                        "Message Id: {0} - A shutdown is in progress. This endpoint is unable to send new requests.", messageId));
            }

            string messageType = m.MessageType;

            if (CanSend(m.MessageType))
            {
                Message response = null;
                string outboundMessageType = m.MessageType;

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(
                        string.Format(
                            "Message Id: {0} - Grabbing a balancer from the proxy for message type: {1}",
                            messageId, outboundMessageType));
                }
                LoadBalancer balancer = _balancers[m.MessageType];

                try
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(string.Format("Message Id: {0} - Sending message through the balancer.",
                            messageId));
                    }
                    response = await balancer.SendRequestAsync(m).ConfigureAwait(false);

                    if (response != null)
                    {
                        Guid responseId = response.Id;
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug(string.Format("Message Id: {0} - Received response from balancer. Response Message Id: {1}",
                                messageId, responseId));
                        }
                    }
                    else
                    {
                        // A null response from the balancer is treated as a failure, unlike in the
                        // broadcast path. The throw is logged by the catch below and rethrown to
                        // the caller.
                        throw new Exception(string.Format("Message Id: {0} - A null response was received. This is an invalid result.",
                            messageId));
                    }

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(string.Format("Message Id: {0} - SendRequestAsync Complete", messageId));
                    }

                    return response;
                }
                catch (Exception ex)
                {
                    Logger.Info(string.Format("Message Id: {0} - Request failed.", messageId), ex);
                    throw;
                }
            }
            else
            {
                throw new InvalidOperationException(
                    string.Format(
                        "Message Id: {0} - This endpoint is unable to send messages. There is no active connection for this message type: {1}.", messageId,
                        messageType));
            }
        }

        /// <summary>
        /// Attempts to send a message onto the wire and await a response.
        /// </summary>
        /// <param name="m">The message to send.</param>
        /// <returns>Response list from remote endpoint(s).</returns>
        public async Task<Message[]> SendBroadcastRequestAsync(Message m)
        {
            if (m == null)
            {
                const string reason = "SendBroadcastRequestAsync - Message is null. Null is an invalid parameter.";
                Logger.Info(reason);
                throw new ArgumentNullException("m", reason);
            }

            Guid messageId = m.Id;

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Message Id: {0} - SendBroadcastRequestAsync Start", messageId));
            }

            if (EndpointStatus.HasFlag(ConnectionStatus.ShutdownPending))
            {
                throw new InvalidOperationException(
                    string.Format(
                        "Message Id: {0} - A shutdown is in progress. This endpoint is unable to send new requests.", messageId));
            }

            if (CanSend(m.MessageType))
            {
                string outboundMessageType = m.MessageType;

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(
                        string.Format(
                            "Message Id: {0} - Grabbing a balancer from the proxy for message type: {1}",
                            messageId, outboundMessageType));
                }
                LoadBalancer balancer = _balancers[m.MessageType];

                try
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(string.Format("Message Id: {0} - Sending message through the balancer.",
                            messageId));
                    }

                    List<Task<Message>> tasks = new List<Task<Message>>();
                    // Count and CopyTo run without _balancersLock. A proxy added between them can
                    // make CopyTo throw because the array is too small.
                    int numProxies = balancer.Proxies.Count;
                    EndpointProxy[] proxies = new EndpointProxy[numProxies];

                    Logger.Info(string.Format("Sending requests to {0} proxies", numProxies));

                    balancer.Proxies.CopyTo(proxies);

                    Func<EndpointProxy, Message, Task<Message>> func =
                        async (EndpointProxy endpointProxy, Message request) =>
                        {
                            // Each per-proxy failure is absorbed and becomes a null entry, so one
                            // bad responder never fails the whole broadcast.
                            try
                            {
                                int proxyHash = endpointProxy.GetHashCode();
                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.Debug(
                                        string.Format(
                                            "Sending request. Endpoint proxy hash: {0}",
                                            proxyHash));
                                }

                                Message response = await endpointProxy.SendRequestAsync(request).ConfigureAwait(false);

                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.Debug(
                                        string.Format(
                                            "Received response. Endpoint proxy hash: {0}",
                                            proxyHash));
                                }

                                if (response != null)
                                {
                                    Guid responseId = response.Id;
                                    if (Logger.IsDebugEnabled)
                                    {
                                        Logger.Debug(
                                            string.Format(
                                                "Endpoint proxy hash: {0}, Message Id: {1} - Received response from balancer. Response Message Id: {2}",
                                                proxyHash, messageId, responseId));
                                    }
                                }
                                else if (Logger.IsDebugEnabled)
                                {
                                    Logger.Debug(
                                        string.Format(
                                            "Endpoint proxy hash: {0}, Message Id: {1} - Received null response.",
                                            proxyHash, messageId));
                                }

                                return response;
                            }
                            catch (Exception ex)
                            {
                                Logger.Info(
                                    string.Format(
                                        "Message Id: {0}, EndpointProxy Hash: {1} - Attempted to send a broadcast. One of the proxies failed to send.",
                                        messageId, endpointProxy.GetHashCode()), ex);
                                return null;
                            }
                        };

                    foreach (EndpointProxy endpointProxy in proxies)
                    {
                        tasks.Add(func(endpointProxy, m));
                    }

                    Logger.Info("Waiting for all endpoint proxies to send and get responses.");
                    // Results come back in proxy order and may contain nulls for failed or empty
                    // replies. With zero proxies, the result is an empty array.
                    Message[] results = await Task.WhenAll(tasks).ConfigureAwait(false);
                    Logger.Info("Completed wait.");

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(string.Format("Message Id: {0} - SendBroadcastRequestAsync Complete",
                            messageId));
                    }

                    return results;
                }
                catch (Exception ex)
                {
                    Logger.Info(string.Format("Message Id: {0} - SendBroadcastRequest failed.", messageId), ex);
                    throw;
                }
            }
            else
            {
                throw new InvalidOperationException(
                    string.Format(
                        "Message Id: {0} - This endpoint is unable to send messages. There is no active connection for this message type: {1}.", messageId,
                        m != null ? m.MessageType : string.Empty));
            }
        }

        /// <summary>
        /// Receive a message from a remote endpoint. If the endpoint has been told to shutdown, a pending shutdown message will be sent
        /// to the remote endpoint that sent this message. Then the message will be dropped.
        /// 
        /// Since the pending shutdown message will cause the remote endpoint to pull this endpoint's proxy out of rotation, they should
        /// not send any more messages to this endpoint. However, messages can be on the wire or pending send to this endpoint that this
        /// requestor cannot prevent from showing up.
        /// </summary>
        /// <param name="sender">The proxy the message came from</param>
        /// <param name="args">The message that was sent through the proxy.</param>
        protected async void OnMessageReceived(object sender, MessageEventArgs args)
        {
            // Responses are completed by the request path itself. Only unsolicited messages
            // continue past this point.
            if (args != null && args.Message != null && args.Message.HasHeader("IS_RESPONSE"))
            {
                return;
            }

            Message message = null;

            if (args != null && args.Message != null)
            {
                message = args.Message;
            }
            else
            {
                Logger.Error(
                    "RequestorEndpoint.OnMessageReceived Args contains no message. Contents cannot be null in MessageEventArgs. This indicates a likely bug in the Bayonet stack.");
                return;
            }

            Guid messageId = message.Id;

            if (message.MessageType == "PENDING_SHUTDOWN")
            {
                Logger.Info(
                    string.Format(
                        "Requestor notified of pending shutdown. Raising OnProxyPendingShutdown. Message Id: {0}",
                        messageId));
                // The args carry no proxy or address information. Listeners must use sender to
                // identify which responder is going down.
                OnProxyPendingShutdown(sender, new ConnectionEventEventArgs());
            }

            if (EndpointStatus.HasFlag(ConnectionStatus.ShutdownPending) &&
                !message.HasHeader("IS_RESPONSE"))
            {
                try
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(
                            string.Format(
                                "A message (Message Id: {0}) was received from a remote endpoint during a pending shutdown. Attempting to send a pending shutdown message to the remote endpoint.",
                                messageId));
                    }
                    // SendMessageAsync routes by the message type of the shutdown notice through a
                    // load balancer. It is not sent back to the specific endpoint that sent this
                    // message.
                    await SendMessageAsync(Message.PendingShutdownMessage).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    Logger.Warn(@"Failed to send pending shutdown message to the remote endpoint.");
                }
            }
            else
            {
                if (MessageReceived != null)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug(
                            string.Format("Bubbling message up the stack. Message Id: {0}",
                                messageId));
                    }
                    // MessageReceived is read twice, so a handler that unsubscribes between the
                    // check and the call can cause a NullReferenceException.
                    MessageReceived(sender, args);
                }
            }
        }

        /// <summary>
        /// Notifies anyone registered that a proxy has received a pending shutdown notification.
        /// </summary>
        public event ConnectionEventEventHandler ProxyPendingShutdown;
        private void OnProxyPendingShutdown(object sender, ConnectionEventEventArgs args)
        {
            if (ProxyPendingShutdown != null)
            {
                ProxyPendingShutdown(sender, args);
            }
        }

        /// <summary>
        /// Notifies anyone registered that a proxy has had its connection reset.
        /// </summary>
        public event ConnectionEventEventHandler ProxyDisconnected;
        private void OnProxyDisconnect(object sender, ConnectionEventEventArgs args)
        {
            if (ProxyDisconnected != null)
            {
                // Overwrites whatever proxy the balancer set in args, and assumes the sender is
                // always an EndpointProxy.
                args.EndpointProxy = ((EndpointProxy)sender);
                ProxyDisconnected(sender, args);
            }
        }

        /// <summary>
        /// Notifies anyone registered that a proxy has connected.
        /// </summary>
        public event ConnectionEventEventHandler ProxyConnected;
        private void OnProxyConnected(object sender, ConnectionEventEventArgs args)
        {
            if (ProxyConnected != null)
            {
                ProxyConnected(sender, args);
            }
        }

        #endregion

        #region Utility

        /// <summary>
        /// Determines if this requestor can send a message of the specified message type.
        /// </summary>
        /// <param name="messageType">The type of message to send.</param>
        /// <returns>True if this requestor can send a message of the specified type; False otherwise.</returns>
        public bool CanSend(string messageType)
        {
            if (messageType == null)
            {
                var nullMessageTypeException =
                    new ArgumentNullException(
                        "A message type must be provided to tell you if this endpoint has a remote endpoint for a specific message type.");
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("CanSend call failed.", nullMessageTypeException);
                }

                throw nullMessageTypeException;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Checking if requestor can send messages for message type: {0}", messageType));
            }

            // Reads the dictionary without _balancersLock, so it can race with AddRemoteEndpoint
            // adding a new balancer.
            if (this._balancers.ContainsKey(messageType))
            {
                var canSend = this._balancers[messageType].CanSend;

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(string.Format("CanSend is: {0}", canSend));
                }

                return canSend;
            }

            // Handshake types report as sendable even when no responder is registered for them.
            if (messageType == "CONNECT_REQUEST_TYPE" || messageType == "CONNECT_REQUEST_RESPONSE_TYPE")
                return true;

            Logger.Info(string.Format("Unable to send. There are no connections for message type: {0}", messageType));
            return false;
        }

        /// <summary>
        /// Dispose of the requestor and all resources associated with it.
        /// </summary>
        public virtual void Dispose()
        {
            lock (_disposing)
            {
                if (!_disposed)
                {
                    try
                    {
                        // Only the cancellation source is released here. Sockets and balancers are
                        // closed by ShutdownAsync, so that should run first.
                        requestorCancelTokens.Dispose();
                    }
                    catch (Exception)
                    {
                        //Ignore
                    }

                    requestorCancelTokens = null;

                    _disposed = true;
                }
            }
        }

        private static readonly Libraries.Logging.ILog Logger =
            Libraries.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()
                .DeclaringType);

        #endregion
    }
}
