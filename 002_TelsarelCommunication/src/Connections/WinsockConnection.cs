/*
 * Wraps a TCP Socket as a Connection whose messages travel through a packet stack fed by a
 * NetworkStream over that socket. A listener binds and listens with WaitAndListen, and each
 * AcceptConnectionAsync then yields a new connection around the accepted socket; a requestor calls
 * ConnectAsync, after which the stack gets the stream and is started. Sends and requests go
 * through the stack, and any failure other than a timeout tears the socket down and raises
 * Disconnected. Public operations check _disposed under _sync and bump an outstanding-operation
 * counter that Dispose polls before releasing the socket and stack, while CloseAsync sets _closing
 * to silence disconnect events during a deliberate shutdown.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Telsarel.Communication.Connections.PacketStack;
using Telsarel.Communication.Events;
using Telsarel.Communication.Messaging;
using Telsarel.Libraries.Logging;

namespace Telsarel.Communication.Connections {
    /// <summary>
    /// Holds one socket per instance. A listening instance hands out new instances from
    /// AcceptConnectionAsync, and each of those wraps its accepted socket and owns its own packet
    /// stack.
    /// </summary>
    public class WinsockConnection : Connection {
        /// <summary>
        /// The logger to be utilized.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// An object to lock upon when handling synchronization of execution.
        /// </summary>
        private readonly object _sync = new Object();
        /// <summary>
        /// Guards only the decrements of _outstandingOperations in finally blocks. Increments
        /// happen under _sync together with the disposed check, so an operation is counted only if
        /// it passed that check before disposal.
        /// </summary>
        private readonly object _operationsCounterLock = new Object();

        /// <summary>
        /// Gets or sets the number of milliseconds passed to the inner socket's Close call when a listener or responder disconnects.
        /// </summary>
        public int SHUTDOWN_TIMEOUT = Settings.SocketShutdownTimeout;

        /// <summary>
        /// Gets or sets the number of milliseconds to allow packet stack threads to shutdown gracefully.
        /// </summary>
        public int PACKET_STACK_THREADS_SHUTDOWN_TIMEOUT = Settings.PacketStackThreadsShutdownTimeout;

        /// <summary>
        /// The number of milliseconds to wait between attempts to bind the socket to its address and port.
        /// </summary>
        public int BIND_RETRY_DELAY = 10000;

        /// <summary>
        /// Dispose sleeps this many milliseconds between checks of _outstandingOperations.
        /// </summary>
        public const int DISPOSE_CHECK_FREQUENCY = 1000;
        /// <summary>
        /// Upper bound on those checks. At 1000 ms per check, Dispose waits at most about 61
        /// seconds for in-flight operations before disposing anyway.
        /// </summary>
        public const int DISPOSE_CHECK_MAX_TRIES = 61;
        
        /// <summary>
        /// Number of calls currently between their disposed check and their finally block; Dispose
        /// polls it. ConnectAsync(string, string) counts twice while it runs, once for itself and
        /// once for the endpoint overload it awaits.
        /// </summary>
        private int _outstandingOperations;

        /// <summary>
        /// Adapts the socket's Begin/End accept and connect pairs into awaitable tasks.
        /// </summary>
        private TaskFactory taskFactory = new TaskFactory();

        /// <summary>
        /// Decides in DisconnectSocket whether the socket is closed: Listener and Responder close
        /// it, while Requestor leaves it open.
        /// </summary>
        public override ConnectionType ConnectionType { get; protected set; }

        /// <summary>
        /// Set at the start of CloseAsync and never cleared. While true, packet-stack disconnect
        /// notices are ignored, Disconnect raises no Disconnected event, accept failures log at
        /// Info rather than Warn, and further CloseAsync calls return at once.
        /// </summary>
        private bool _closing;
        
        /// <summary>
        /// The inner Socket object for transmitting and receiving data via the network.
        /// </summary>
        private Socket innerSocket;

        /// <summary>
        /// A helper to ensure only one call to DisconnectSocket has an effect.
        /// </summary>
        private bool _socketShuttingDown;

        /// <summary>
        /// A reference to indicate whether this object is in a disposed state.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// The remote address for this connection. Empty string if not connected.
        /// </summary>
        public string RemoteAddress {
            // Reads under _sync so it cannot race Dispose, which sets innerSocket to null; after
            // disposal the property returns an empty string.
            get {
                int objectHash = this.GetHashCode();
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("WinsockConnection Object: {0}. - Waiting to obtain the sync lock", objectHash));
                }
                lock (_sync) {
                    if (Logger.IsDebugEnabled) {
                        Logger.Debug(String.Format("WinsockConnection Object: {0}. - Sync lock obtained", objectHash));
                    }
                    if (innerSocket != null) {
                        return ((IPEndPoint)innerSocket.RemoteEndPoint).Address.ToString();
                    }
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// The remote port for this connection. 0 if not connected.
        /// </summary>
        public int RemotePort {
            // Same pattern as RemoteAddress, returning 0 once Dispose has cleared innerSocket.
            get {
                int objectHash = this.GetHashCode();
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("WinsockConnection Object: {0}. - Waiting to obtain the sync lock", objectHash));
                }
                lock (_sync) {
                    if (Logger.IsDebugEnabled) {
                        Logger.Debug(String.Format("WinsockConnection Object: {0}. - Sync lock obtained", objectHash));
                    }
                    if (innerSocket != null) {
                        return ((IPEndPoint)innerSocket.RemoteEndPoint).Port;
                    }
                    return 0;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WinsockConnection"/> class.
        /// Utilizes a new instance of the Socket class with the default configurations of TCP protocol type, TCP socket type, and internetwork address family.
        /// </summary>
        /// <param name="packetStackSettings">a <see cref="PacketStackSettings"/> to configure the internal packet stack's</param>
        /// <param name="connectionType">indicates whether this is a connection type of Requestor or Listener</param>
        public WinsockConnection(PacketStackSettings packetStackSettings, ConnectionType connectionType) : this(new Socket(AddressFamily.InterNetwork, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp), packetStackSettings, connectionType) {
            // Chains to the socket constructor with a fresh, unconnected IPv4 TCP socket, so the
            // packet stack is not started here; it starts once ConnectAsync succeeds.
            this.ConnectionType = connectionType;
            if(Logger.IsDebugEnabled) {
                Logger.Debug("Creating a new WinsockConnection with the default socket configuration.");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WinsockConnection"/> class by wrapping an existing Socket.
        /// </summary>
        /// <param name="socket">The Socket object to wrap, to be used when calling Send/Receive PacketStack methods.</param>
        /// <param name="packetStackSettings">a <see cref="PacketStackSettings"/> to configure the internal packet stack's</param>
        /// <param name="connectionType">indicates whether this is a connection type of Requestor or Listener</param>
        public WinsockConnection(Socket socket, PacketStackSettings packetStackSettings, ConnectionType connectionType) : base(new DefaultPacketStack(packetStackSettings)) {
            this.ConnectionType = connectionType;
            innerSocket = socket;
            // A socket that is already connected, such as one returned by an accept, gets its
            // stream attached and the stack started immediately. An unconnected socket waits for
            // ConnectAsync to do the same.
            if (innerSocket.Connected) {
                // One NetworkStream serves as both the input and the output of the packet stack.
                var networkStream = GetNewNetworkStream();
                ((DefaultPacketStack)_packetStack).SetIOStream(networkStream, networkStream);
                _packetStack.Start();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WinsockConnection"/> class by wrapping an existing Socket.
        /// </summary>
        /// <param name="socket">The Socket object to wrap, to be used when calling Send/Receive PacketStack methods.</param>
        /// <param name="packetStack">The stack of containers for handling send and received packets</param>
        /// <param name="connectionType">indicates whether this is a connection type of Requestor or Listener</param>
        public WinsockConnection(Socket socket, IPacketStack packetStack, ConnectionType connectionType) : base(packetStack) {
            this.ConnectionType = connectionType;
            innerSocket = socket;
            // Same start-up rule as the other wrapping constructor, but it uses the caller's stack
            // through the IPacketStack interface without a cast. Later sends, requests and
            // ConnectAsync still cast the stack to DefaultPacketStack, so those calls need that
            // concrete type.
            if (innerSocket.Connected) {
                var networkStream = GetNewNetworkStream();
                _packetStack.SetIOStream(networkStream, networkStream);
                _packetStack.Start();
            }
        }

        private NetworkStream GetNewNetworkStream() {
            int objectHash = this.GetHashCode();
            if (Logger.IsDebugEnabled) {
                Logger.Debug(String.Format("WinsockConnection Object: {0}. - Waiting to obtain the sync lock", objectHash));
            }
            lock (_sync) {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("WinsockConnection Object: {0}. - Sync lock obtained", objectHash));
                }
                // Passing false leaves socket ownership with this connection. Disposing the stream
                // does not close the socket, which only DisconnectSocket and Dispose release.
                return new NetworkStream(innerSocket, false);
            }
        }

        /// <summary>
        /// Assigns an IP address of the destination host, and a port number for TCP traffic,
        /// to the inner C#.NET <see cref="Socket"/> object to prepare to listen for incoming connections.
        /// </summary>
        /// <param name="address">a string representation of an IP address.
        /// Must be able to be parsed into an IPAddress.</param>
        /// <param name="port">The string representation of a port number.
        /// Must be able to be cast into an int.</param>
        /// <param name="backlog">maximum length of the pending connections queue.   Defaults to 100.</param>
        public override void WaitAndListen(string address, string port, int backlog = 100) {
            // The whole bind-and-listen sequence runs inside _sync, including the retry sleeps.
            // Other members that take _sync block until listening starts or an exception escapes.
            int objectHash = this.GetHashCode();
            if (Logger.IsDebugEnabled) {
                Logger.Debug(string.Format("WinsockConnection Object: {0}. - Waiting to obtain the sync lock", objectHash));
            }
            lock (_sync) {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(string.Format("WinsockConnection Object: {0}. - Sync lock obtained", objectHash));
                }
                if (_disposed) {
                    throw new ObjectDisposedException("WinsockConnection");
                }

                IPAddress remoteIpAddress;
                // Only numeric IPv4 or IPv6 text parses here; a host name fails with a plain
                // Exception.
                if (!IPAddress.TryParse(address, out remoteIpAddress)) {
                    throw new Exception(String.Format("The provided string, {0}, could not be parsed into a valid IP address.", address));
                }
                int remotePort;
                // The port text is only checked for being an integer. A value such as 70000
                // parses, but it makes the IPEndPoint constructor below throw
                // ArgumentOutOfRangeException; that constructor sits outside the bind try block,
                // so the exception propagates unlogged.
                if (Int32.TryParse(port, out remotePort)) {
                    bool bindSuccess = false;
                    bool socketInTimeWaitState = false;
                    // Retries without an attempt limit while the bind keeps failing as in use, and
                    // the first attempt runs without delay. Example: two such failures followed by
                    // success spend 2 × 10000 ms = 20 seconds waiting.
                    while(!bindSuccess) {
                        if(socketInTimeWaitState) {
                            if(Logger.IsDebugEnabled) {
                                Logger.Debug(string.Format("Waiting {0} milliseconds until the next bind attempt.", BIND_RETRY_DELAY));
                            }
                            // Blocks the calling thread rather than awaiting, since the method is
                            // synchronous and holds _sync.
                            Task.Delay(BIND_RETRY_DELAY).Wait();
                        }
                        Logger.Info(string.Format("Setting up a listening windows socket on address: {0} port: {1}", remoteIpAddress, remotePort));
                        IPEndPoint endpoint = new IPEndPoint(remoteIpAddress, remotePort);
                        if (Logger.IsDebugEnabled) {
                            Logger.Debug("Attempting to bind the socket to the address and port.");
                        }
                        try {
                            innerSocket.Bind(endpoint);
                            bindSuccess = true;
                        }
                        catch(SocketException ex) {
                            // Only the error code that the warning treats as the port being in use
                            // is retried. Every other socket error is logged and rethrown.
                            if(ex.ErrorCode == 10048) {
                                Logger.Warn("The socket port is in use. This may be because a previous service instance has recently stopped and windows has not released the old socket. Will re-attempt to bind the socket. The maximum time the port will be locked in TIME_WAIT is four minutes. If this proceeds longer than four minutes, another process may be using this port.", ex);
                                socketInTimeWaitState = true;
                            }
                            else {
                                Logger.Error("Non-retryable failure to bind windows socket.", ex);
                                throw;
                            }
                        }
                        catch(Exception ex) {
                            Logger.Error("Failure to bind windows socket.", ex);
                            throw;
                        }
                    }
                    if (Logger.IsDebugEnabled) {
                        Logger.Debug("Attempting to open the socket for listening.");
                    }
                    try {
                        // Listen runs only after a successful bind. The backlog caps how many
                        // connection attempts can queue before AcceptConnectionAsync takes them.
                        innerSocket.Listen(backlog);
                    }
                    catch (Exception ex) {
                        Logger.Error("Failure to open the socket for listening.", ex);
                        throw;
                    }
                }
                else {
                    throw new Exception(String.Format("The listening port provided, {0}, could not be converted to an int.", port));
                }
            }
        }

        /// <summary>
        /// Blocking form of <see cref="AcceptConnectionAsync"/>.
        /// </summary>
        public override Connection AcceptConnection(PacketStackSettings packetStackSettings) {
            // Blocks on the async accept. GetAwaiter().GetResult() rethrows the original exception
            // rather than an AggregateException.
            return AcceptConnectionAsync(packetStackSettings).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Called by the listener to wait for a connection and then produce a new Connection when one has been received.
        /// </summary>
        /// <param name="packetStackSettings">a <see cref="PacketStackSettings"/> to configure the internal packet stack's</param>
        /// <returns>a newly created <see cref="Connection"/>after a remote connection is received.</returns>
        public override async Task<Connection> AcceptConnectionAsync(PacketStackSettings packetStackSettings) {
            Logger.Info("Entering AcceptConnectionAsync");
            // connectSuccess is set just before the return, so the inner finally skips cleanup of
            // a connection being handed to the caller.
            bool connectSuccess = false;
            WinsockConnection newConnection = null;
            Socket newSocket = null;
            try {
                int objectHash = this.GetHashCode();
                if(Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("WinsockConnection Object: {0}. - Waiting to obtain the sync lock", objectHash));
                }
                lock(_sync) {
                    if(Logger.IsDebugEnabled) {
                        Logger.Debug(String.Format("WinsockConnection Object: {0}. - Sync lock obtained", objectHash));
                    }
                    // The disposed check and the counter increment share the lock, so either
                    // Dispose sees this accept counted or this call throws.
                    if(_disposed) {
                        throw new ObjectDisposedException("WinsockConnection");
                    }
                    _outstandingOperations++;
                }
                try {
                    if(Logger.IsDebugEnabled) {
                        Logger.Debug("Accepting connections... Waiting for a connection attempt.");
                    }
                    // Waits asynchronously for the next inbound connection. Closing or disposing
                    // the listening socket during the wait ends it with an exception, which the
                    // handlers below log and rethrow.
                    newSocket = await taskFactory.FromAsync<Socket>(innerSocket.BeginAccept, innerSocket.EndAccept, null).ConfigureAwait(false);
                    string remoteAddress = ((IPEndPoint)newSocket.RemoteEndPoint).Address.ToString();
                    int remotePort = ((IPEndPoint)newSocket.RemoteEndPoint).Port;
                    Logger.Info(string.Format("Received connection attempt. Will return newly created WinsockConnection. Remote Address: {0}, Remote Port: {1}", remoteAddress, remotePort));
                    // The accepted socket is already connected, so the constructor starts the new
                    // connection's packet stack at once. It is typed Requestor, so its
                    // DisconnectSocket shuts the socket down without closing it.
                    newConnection = new WinsockConnection(newSocket, packetStackSettings, ConnectionType.Requestor);
                    connectSuccess = true;
                    Logger.Info("Setup successful. Returning newly created WinsockConnection.");
                    return newConnection;
                } catch(ObjectDisposedException ex) {
                    // _closing decides only the log level. An accept failing during CloseAsync
                    // logs at Info, otherwise at Warn, and either way the exception propagates.
                    if(_closing) {
                        Logger.Info("Error occurred in accept connection. This listening connection is already closing.", ex);
                    } else {
                        Logger.Warn("Error occurred in accept connection.", ex);
                    }
                    throw;
                }
                catch (Exception ex) {
                    if (_closing) {
                        Logger.Info("Error occurred in accept connection. This listening connection is already closing.", ex);
                    }
                    else {
                        Logger.Warn("Error occurred in accept connection.", ex);
                    }
                    throw;
                }
                finally {
                    // Runs only when an exception escaped after the accept or the wrapper
                    // creation. The wrapper is closed with a bounded wait, then the raw socket is
                    // shut down and closed; failures in either step are logged and swallowed so
                    // the original exception still propagates.
                    if (!connectSuccess) {
                        if (newConnection != null) {
                            try {
                                Logger.Info("Cleaning up newConnection.");
                                // The wait with PACKET_STACK_THREADS_SHUTDOWN_TIMEOUT bounds how
                                // long cleanup blocks. If it times out, the close keeps running
                                // without being awaited.
                                newConnection.CloseAsync().Wait(this.PACKET_STACK_THREADS_SHUTDOWN_TIMEOUT);
                            } catch(Exception ex) {
                                Logger.Info("There was a problem closing newConnection. Will continue, since this is not an essential operation.", ex);
                            }

                        }
                        if (newSocket != null) {
                            try {
                                Logger.Info("Cleaning up newSocket.");
                                newSocket.Shutdown(SocketShutdown.Both);
                                newSocket.Close();
                            } catch (Exception ex) {
                                Logger.Info("There was a problem closing newSocket. Will continue, since this is not an essential operation.", ex);
                            }

                        }
                    }
                    // Decremented on every path, success or failure, so Dispose does not keep
                    // waiting on a finished accept.
                    lock (_operationsCounterLock)
                    {
                        _outstandingOperations--;
                    }
                }
            } finally {
                Logger.Info("Leaving AcceptConnectionAsync");
            }
        }

        /// <summary>
        /// Blocking form of <see cref="ConnectAsync"/>.
        /// </summary>
        public override void Connect(string address, string port) {
            // Blocking wrapper with the same exception behavior as AcceptConnection.
            ConnectAsync(address, port).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Turns the text address and port into an endpoint through GetEndpoint and delegates to
        /// the endpoint overload. The counter is held for the whole call.
        /// </summary>
        public override async Task ConnectAsync(string address, string port) {
            int objectHash = this.GetHashCode();
            //Gotta make sure our winsock object hasn't been destroyed while we're waiting to process this operation.
            if (Logger.IsDebugEnabled) {
                Logger.Debug(String.Format("WinsockConnection Object: {0}. - Waiting to obtain the sync lock", objectHash));
            }
            lock (_sync) {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("WinsockConnection Object: {0}. - Sync lock obtained", objectHash));
                }
                if (_disposed) {
                    throw new ObjectDisposedException("WinsockConnection");
                }
                _outstandingOperations++;
            }

            try {
                IPEndPoint remoteEndpoint = this.GetEndpoint(address, port);
                await ConnectAsync(remoteEndpoint).ConfigureAwait(false);
            }
            catch (Exception) {
                throw;
            }
            finally {
                lock (_operationsCounterLock) {
                    _outstandingOperations--;
                }
            }
        }

        /// <summary>
        /// Connects the socket if needed, then attaches the stream and starts the packet stack. A
        /// null endpoint throws before any locking or counting.
        /// </summary>
        public async Task ConnectAsync(IPEndPoint remoteEndpoint) {
            if (remoteEndpoint == null) {
                throw new ArgumentNullException("remoteEndpoint");
            }
            int objectHash = this.GetHashCode();
            string remoteAddress = remoteEndpoint.Address.ToString();
            int remotePort = remoteEndpoint.Port;
            //Gotta make sure our winsock object hasn't been destroyed while we're waiting to process this operation.
            if (Logger.IsDebugEnabled) {
                Logger.Debug(String.Format("WinsockConnection Object: {0}, Address: {1}, Port: {2}. - Waiting to obtain the sync lock", objectHash, remoteAddress, remotePort));
            }
            lock (_sync) {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("WinsockConnection Object: {0}. - Sync lock obtained", objectHash, remoteAddress, remotePort));
                }
                if (_disposed) {
                    throw new ObjectDisposedException("WinsockConnection");
                }
                _outstandingOperations++;
            }

            try {
                // An already-connected socket skips the connect step, but the block after the
                // counter release still attaches a new stream and starts the stack.
                if(!innerSocket.Connected) {
                    try {
                        if(Logger.IsDebugEnabled) {
                            Logger.Debug(String.Format("WinsockConnection Object: {0}, Address: {1}, Port: {2}. - Opening Windows socket connection", objectHash, remoteAddress, remotePort));
                        }
                        // BeginConnect is invoked immediately and FromAsync awaits its
                        // IAsyncResult, so a refused or unreachable host surfaces as the exception
                        // from EndConnect.
                        await taskFactory.FromAsync(innerSocket.BeginConnect(remoteEndpoint, null, null), innerSocket.EndConnect).ConfigureAwait(false);
                        if (Logger.IsDebugEnabled) {
                            Logger.Debug(String.Format("WinsockConnection Object: {0}, Address: {1}, Port: {2}. - Finished connecting on windows socket. Connection status: {3}", objectHash, remoteAddress, remotePort, innerSocket.Connected));
                        }
                    } catch(Exception) {
                        throw;
                    }
                }
            } finally {
                // The counter is released before the stack is started. The second lock below
                // repeats the disposed check because Dispose may proceed once the count drops.
                lock (_operationsCounterLock) {
                    _outstandingOperations--;
                }
            }

            if (Logger.IsDebugEnabled) {
                Logger.Debug(String.Format("WinsockConnection Object: {0}, Address: {1}, Port: {2}. - Waiting to obtain the sync lock", objectHash, remoteAddress, remotePort));
            }
            lock (_sync) {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("WinsockConnection Object: {0}, Address: {1}, Port: {2}. - Sync lock obtained", objectHash, remoteAddress, remotePort));
                }
                // Throws if Dispose ran while the connect was awaited. By then innerSocket may be
                // null, so this check must come before the socket is touched.
                if (_disposed) {
                    throw new ObjectDisposedException("WinsockConnection", "This connection was disposed during the connection operation.");
                }
                // The stack is started only over a live socket; otherwise the generic exception
                // below is thrown.
                if (innerSocket.Connected) {
                    // GetNewNetworkStream takes _sync again, which works because C# locks are
                    // reentrant for the owning thread.
                    var networkStream = GetNewNetworkStream();
                    ((DefaultPacketStack)_packetStack).SetIOStream(networkStream, networkStream);
                    _packetStack.Start();
                    return;
                }
                throw new Exception("Unable to startup the underlying packet stack because the underlying network socket did not connect.");
            }
        }

        /// <summary>
        /// Called to wrap a message in a packet and transmit it over the network.
        /// </summary>
        public override async Task SendMessageAsync(Message m) {
            // Sends one message without awaiting a reply. The remote endpoint is read under _sync
            // only for logging, and the IPEndPoint type test guards the cast.
            int objHash = this.GetHashCode();
            // m is dereferenced here, so a null message throws NullReferenceException before the
            // disposed check.
            Guid messageId = m.Id;
            if(Logger.IsDebugEnabled) {
                Logger.Debug(String.Format("Message Id: {0} - SendMessageAsync Start", messageId));
            }
            if (Logger.IsDebugEnabled) {
                Logger.Debug(String.Format("WinsockConnection Object: {0}. Message Id: {1} - Waiting to obtain the sync lock", objHash, messageId));
            }
            lock (_sync) {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("WinsockConnection Object: {0}. Message Id: {1} - Sync lock obtained.", objHash, messageId));
                }
                if(_disposed) {
                    throw new ObjectDisposedException("WinsockConnection", string.Format("Winsock Object: {0}", objHash));
                }
                if (innerSocket != null && innerSocket.RemoteEndPoint is IPEndPoint) {
                    IPAddress remoteAddress = ((IPEndPoint)innerSocket.RemoteEndPoint).Address;
                    int remotePort = ((IPEndPoint)innerSocket.RemoteEndPoint).Port;
                    Logger.Info(String.Format("Message Id: {0} - Sending message to Address: {1} and Port: {2}", messageId, remoteAddress, remotePort));
                }
                _outstandingOperations++;
            }

            try {
                // Dispose sets _packetStack to null. This case is reported as
                // InvalidOperationException, which the general catch below treats like any other
                // failure, so the connection is disconnected.
                if (_packetStack == null) {
                    string errorMessage = String.Format("WinsockConnection Object: {0}. Message Id: {1} - The packet stack object is null. This WinsockConnection is unable to send responses.", objHash, messageId);
                    Logger.Warn(errorMessage);
                    throw new InvalidOperationException(errorMessage);
                }
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("Message Id: {0} - Sending message through the packet stack.", messageId));
                }
                await ((DefaultPacketStack)_packetStack).SendMessageAsync(m).ConfigureAwait(false);
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("Message Id: {0} - Message sent successfully.", messageId));
                }
            }
            catch (TimeoutException) {
                //Rethrow the timeout exception and let the client catch handle it.
                throw;
            }
            catch(Exception ex) {
                // Any failure other than a timeout is treated as a broken link. The socket is
                // disconnected and Disconnected raised (unless closing) before the exception is
                // rethrown, while a timeout propagates with the connection untouched.
                if (ex is OperationCanceledException) {
                    Logger.Info(String.Format("Message Id: {0} - This operation was canceled, likely by the remote endpoint shutting down.", messageId), ex);
                }
                else {
                    Logger.Info(String.Format("Message Id: {0} - An exception occurred.", messageId), ex);
                }
                // Disconnect runs synchronously, so Disconnected handlers execute before the
                // caller sees the exception.
                Disconnect(new ConnectionEventEventArgs());
                throw;
            }
            finally {
                lock (_operationsCounterLock) {
                    // Released on every path, including timeouts and failures.
                    _outstandingOperations--;
                }
            }
            if (Logger.IsDebugEnabled) {
                Logger.Debug(String.Format("Message Id: {0} - SendMessageAsync Complete", messageId));
            }

        }

        /// <summary>
        /// Sends m and awaits the matching reply from the packet stack. It uses the same locking,
        /// counting and failure handling as SendMessageAsync, and returns the reply as is.
        /// </summary>
        public override async Task<Message> SendRequestAsync(Message m) {
            int objectHash = this.GetHashCode();
            Guid messageId = m.Id;
            if (Logger.IsDebugEnabled) {
                Logger.Debug(String.Format("WinsockConnection Object: {0}. Message Id: {1} - SendRequestAsync Start", objectHash, messageId));
            }
            if (Logger.IsDebugEnabled) {
                Logger.Debug(String.Format("WinsockConnection Object: {0}. Message Id: {1} - Waiting to obtain the sync lock", objectHash, messageId));
            }
            lock (_sync) {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("WinsockConnection Object: {0}. Message Id: {1} - Sync lock obtained.", objectHash, messageId));
                }
                if (_disposed) {
                    throw new ObjectDisposedException("WinsockConnection", string.Format("Winsock Object: {0}", objectHash));
                }
                if (innerSocket != null && innerSocket.RemoteEndPoint is IPEndPoint) {
                    IPAddress remoteAddress = ((IPEndPoint)innerSocket.RemoteEndPoint).Address;
                    int remotePort = ((IPEndPoint)innerSocket.RemoteEndPoint).Port;
                    Logger.Info(String.Format("WinsockConnection Object: {0}. Message Id: {1} - Sending message to Address: {2} and Port: {3}", objectHash, messageId, remoteAddress, remotePort));
                }
                _outstandingOperations++;
            }

            try {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("WinsockConnection Object: {0}. Message Id: {1} - Sending request through the packet stack.", objectHash, messageId));
                }
                if (this._packetStack == null) {
                    string errorMessage = String.Format("WinsockConnection Object: {0}. Message Id: {1} - The packet stack object is null. This WinsockConnection is unable to send responses.", objectHash, messageId);
                    Logger.Warn(errorMessage);
                    throw new InvalidOperationException(errorMessage);
                }

                Message response = await ((DefaultPacketStack)this._packetStack).SendRequestAsync(m).ConfigureAwait(false);

                // A null reply becomes an exception inside the try. The general handler below
                // catches it and disconnects, as it would for a transport failure.
                if (response != null) {
                    if (Logger.IsDebugEnabled) {
                        Logger.Debug(String.Format("WinsockConnection Object: {0}. Message Id: {1} - Received response from packet stack. Response Message Id: {2}", objectHash, messageId, response.Id));
                    }
                } else {
                    throw new Exception(String.Format("WinsockConnection Object: {0}. Message Id: {1} - A null response was received. This is an invalid result.", objectHash, messageId));
                }
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("WinsockConnection Object: {0}. Message Id: {1} - SendRequestAsync Complete", objectHash, messageId));
                }
                return response;
            }
            catch(TimeoutException) {
                // Timeouts leave the socket and stack as they are and go straight to the caller.
                throw;
            }
            catch (Exception ex) {
                if (ex is OperationCanceledException) {
                    Logger.Info(String.Format("WinsockConnection Object: {0}. Message Id: {1} - This operation was canceled, likely by the remote endpoint shutting down.", objectHash, messageId), ex);
                }
                else {
                    Logger.Info(String.Format("WinsockConnection Object: {0}. Message Id: {1} - An exception occurred.", objectHash, messageId), ex);
                }
                Disconnect(new ConnectionEventEventArgs());
                throw;
            }
            finally {
                lock (_operationsCounterLock) {
                    _outstandingOperations--;
                }
            }
        }

        /// <summary>
        /// Shuts down the packet stack and then the socket, without marking the connection
        /// disposed. Dispose is still needed to release the socket and clear the stack field.
        /// </summary>
        public override async Task CloseAsync() {
            int objectHash = this.GetHashCode();
            //Gotta make sure our winsock object hasn't been destroyed while we're preparing to process this operation.
            if (Logger.IsDebugEnabled) {
                Logger.Debug(String.Format("WinsockConnection Object: {0}. - Waiting to obtain the sync lock", objectHash));
            }
            lock (_sync) {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("WinsockConnection Object: {0}. - Sync lock obtained", objectHash));
                }
                // Makes repeated calls, and calls after Dispose, return without doing anything.
                if (_disposed || _closing) {
                    return;
                }
                _outstandingOperations++;
            }

            Logger.Info(String.Format("WinsockConnection Object: {0}. Entering CloseAsync.", this.GetHashCode()));
            try {
                // Set before the stack shuts down, so the stack's disconnect notice is ignored by
                // OnPacketStackDisconnected and no Disconnected event is raised for a deliberate
                // close.
                _closing = true;
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("WinsockConnection Object: {0}. - Waiting to obtain the sync lock", objectHash));
                }
                IPacketStack stackToShutdown;
                lock (_sync) {
                    if (Logger.IsDebugEnabled) {
                        Logger.Debug(String.Format("WinsockConnection Object: {0}. - Sync lock obtained", objectHash));
                    }
                    // The reference is copied under the lock and awaited outside it, since an
                    // await cannot appear inside a lock statement.
                    stackToShutdown = _packetStack;
                }
                if(stackToShutdown != null) {
                    await stackToShutdown.ShutdownAsync().ConfigureAwait(false);
                    stackToShutdown.Dispose();
                }
            } catch (Exception ex) {
                // Shutdown failures are logged only at Debug and swallowed, so the socket is still
                // disconnected in the finally block.
                if (Logger.IsDebugEnabled) {
                    Logger.Debug("Failure when attempting to shutdown the packet stack. Will proceed anyway.", ex);
                }
            } finally {
                Logger.Info(String.Format("WinsockConnection Object: {0}. Leaving CloseAsync. Will attempt to disconnect the underlying socket.", this.GetHashCode()));
                // Runs even when the stack shutdown threw, so the socket teardown is always
                // attempted.
                TryDisconnectSocket();
                lock (_operationsCounterLock) {
                    _outstandingOperations--;
                }
            }
        }

        /// <summary>
        /// Wraps DisconnectSocket and turns any exception into a false result, so cleanup paths
        /// such as CloseAsync and Disconnect do not throw from teardown.
        /// </summary>
        private bool TryDisconnectSocket() {
            int objectHash = this.GetHashCode();
            //Gotta make sure our winsock object hasn't been destroyed while we're preparing to process this operation.
            if (Logger.IsDebugEnabled) {
                Logger.Debug(String.Format("WinsockConnection Object: {0}. - Waiting to obtain the sync lock", objectHash));
            }
            lock (_sync) {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("WinsockConnection Object: {0}. - Sync lock obtained", objectHash));
                }
                try {
                    DisconnectSocket();
                    return true;
                } catch(Exception) {
                    return false;
                }
            }
        }

        /// <summary>
        /// Performs the one-time socket teardown. It first does a graceful Shutdown of both
        /// directions if the socket is still connected, then calls Close with SHUTDOWN_TIMEOUT for
        /// Listener and Responder types only.
        /// </summary>
        private void DisconnectSocket() {
            int objectHash = this.GetHashCode();
            Logger.Info(String.Format("WinsockConnection Object: {0}. Entering DisconnectSocket.", objectHash));
            //Gotta make sure our winsock object hasn't been destroyed while we're preparing to process this operation.
            if (Logger.IsDebugEnabled) {
                Logger.Debug(String.Format("WinsockConnection Object: {0}. - Waiting to obtain the sync lock", objectHash));
            }
            lock (_sync) {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("WinsockConnection Object: {0}. - Sync lock obtained", objectHash));
                }
                try {
                    // _socketShuttingDown is set before any work and never reset, so only the
                    // first call has an effect, even if the teardown fails partway. After Dispose
                    // the socket is not touched.
                    if (!_socketShuttingDown && !_disposed) {
                        if (Logger.IsDebugEnabled) {
                            Logger.Debug("Shutting down the WinsockConnection's inner socket.");
                        }
                        _socketShuttingDown = true;
                        try {
                            // Shutdown errors arise when the socket is no longer usable, for
                            // example after it was disposed. They are logged and the method moves
                            // on to closing.
                            if (innerSocket.Connected) {
                                innerSocket.Shutdown(SocketShutdown.Both);
                            }
                        } catch (SocketException ex) {
                            if (Logger.IsDebugEnabled) {
                                Logger.Debug("Unable to shutdown the underlying inner socket. Will now attempt to forcefully close the socket.", ex);
                            }
                        } catch (ObjectDisposedException ex) {
                            if (Logger.IsDebugEnabled) {
                                Logger.Debug("Unable to shutdown the underlying inner socket. Will now attempt to forcefully close the socket.", ex);
                            }
                        }
                        try {
                            if (Logger.IsDebugEnabled) {
                                Logger.Debug("Attempting to close the inner socket.");
                            }
                            // A requestor shuts down but leaves its socket unclosed, as the debug
                            // message explains, so the socket is released when Dispose disposes
                            // it. Close(timeout) waits up to that many milliseconds for queued
                            // data to be sent.
                            switch (this.ConnectionType) {
                                case ConnectionType.Requestor:
                                    if (Logger.IsDebugEnabled) {
                                        Logger.Debug("This is a requestor. The requestor does not close its own socket to avoid socket TIME_WAIT.");
                                    }
                                    break;
                                case ConnectionType.Listener:
                                case ConnectionType.Responder:
                                    if (Logger.IsDebugEnabled) {
                                        Logger.Debug("Closing the socket.");
                                    }
                                    innerSocket.Close(this.SHUTDOWN_TIMEOUT);
                                    if (Logger.IsDebugEnabled) {
                                        Logger.Debug("Closed the socket.");
                                    }
                                    break;
                                default:
                                    // An unknown ConnectionType throws here; TryDisconnectSocket
                                    // turns that into a false result.
                                    throw new InvalidOperationException("DisconnectSocket has been called for an unrecognized connection type.");
                            }
                        } catch (Exception ex) {
                            if (Logger.IsDebugEnabled) {
                                Logger.Debug("Unable to close the underlying inner socket.", ex);
                            }
                            throw;
                        }
                    }
                } finally {
                    Logger.Info(String.Format("WinsockConnection Object: {0}. Leaving DisconnectSocket.", objectHash));
                }
            }
        }

        public override event MessageReceivedEventHandler MessageReceived;
        /// <summary>
        /// Handles messages arriving from the packet stack. It stamps the peer's address and port
        /// onto each message as headers, then forwards it to MessageReceived subscribers on the
        /// same thread.
        /// </summary>
        protected override void OnMessageReceived(object sender, MessageEventArgs args) {
            int objectHash = this.GetHashCode();
            // A null args or null message throws ArgumentException instead of being forwarded.
            if (args == null || args.Message == null) {
                throw new ArgumentException(String.Format("WinsockConnection Object: {0}. Args contains no message. Contents must not be null in MessageEventArgs.", objectHash));
            }
            Guid messageId = args.Message.Id;
            if (Logger.IsDebugEnabled) {
                Logger.Debug(String.Format("WinsockConnection Object: {0}. - Waiting to obtain the sync lock", objectHash));
            }
            lock (_sync) {
              if (Logger.IsDebugEnabled) {
                  Logger.Debug(String.Format("WinsockConnection Object: {0}. - Sync lock obtained", objectHash));
              }
              // After Dispose innerSocket is null and the headers are skipped, so subscribers can
              // receive a message without them.
              if (innerSocket != null) {
                  // RemoteAddress and RemotePort take _sync again, which is allowed on the same
                  // thread because lock is reentrant.
                  string remoteAddress = this.RemoteAddress;
                  int remotePort = this.RemotePort;
                  args.Message.AddKeyValueHeader("REMOTE_IP_ADDRESS", remoteAddress.ToString());
                  args.Message.AddKeyValueHeader("REMOTE_PORT_ADDRESS", remotePort.ToString());
                  Logger.Info(String.Format("WinsockConnection Object: {0}. Message Id: {1} - Message received from Address: {2} and Port: {3}", objectHash, messageId, remoteAddress, remotePort));
              }
            }


            // Raised outside _sync, so subscriber handlers do not run while this connection's lock
            // is held.
            if (MessageReceived != null) {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("WinsockConnection Object: {0}. Bubbling message up the stack. Message Id: {1}", objectHash, messageId));
                }
                MessageReceived(sender, args);
            }

        }

        public override event ConnectionEventEventHandler Disconnected;
        /// <summary>
        /// Forwards the packet stack's disconnect notice to Disconnect unless CloseAsync is in
        /// progress.
        /// </summary>
        protected override void OnPacketStackDisconnected(object sender, ConnectionEventEventArgs args) {
            int objectHash = this.GetHashCode();
            if(_closing == false) {
                Logger.Info(string.Format("WinsockConnection Object: {0}. Packet stack has notified that it is disconnecting.", objectHash));
                Disconnect(args);
            }
        }

        /// <summary>
        /// Shared by stack notices and send failures. It tears down the socket once and raises
        /// Disconnected with the given args, both under _sync, so handlers run while the lock is
        /// held. A later call raises the event again, because only the socket teardown is guarded.
        /// </summary>
        private void Disconnect(ConnectionEventEventArgs args) {
            int objectHash = this.GetHashCode();
            if (Logger.IsDebugEnabled) {
                Logger.Debug(String.Format("WinsockConnection Object: {0}. - Waiting to obtain the sync lock", objectHash));
            }
            lock (_sync) {
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("WinsockConnection Object: {0}. - Sync lock obtained", objectHash));
                }
                TryDisconnectSocket();
                if (!_closing && this.Disconnected != null) {
                    Logger.Info(String.Format("WinsockConnection Object: {0}. Raising disconnect event for this WinsockConnection", objectHash));
                    this.Disconnected(this, args);
                }
            }
        }

        /// <summary>
        /// Waits for outstanding operations to complete, then disposes the inner socket and the packet stack and marks this connection as disposed.
        /// </summary>
        public override void Dispose() {
            Logger.Info("Entering Dispose");
            try {
                int objectHash = this.GetHashCode();
                if (Logger.IsDebugEnabled) {
                    Logger.Debug(String.Format("WinsockConnection Object: {0}. - Waiting to obtain the sync lock", objectHash));
                }
                // The outstanding count is polled while _sync is held, so no new operation can
                // pass its disposed check during the wait.
                lock (_sync) {
                    if (Logger.IsDebugEnabled) {
                        Logger.Debug(String.Format("WinsockConnection Object: {0}. - Sync lock obtained", objectHash));
                    }
                    Logger.Info(String.Format("WinsockConnection Object: {0}. Disposing WinsockConnection.", objectHash));
                    int waitCounter = 0;
                    // Example: an operation finishing after 2.5 seconds ends the loop after three
                    // one-second delays. If the count never reaches zero, the loop stops after 61
                    // checks and disposal goes ahead with operations still running.
                    while(_outstandingOperations > 0 && waitCounter < DISPOSE_CHECK_MAX_TRIES) {
                        waitCounter++;
                        Logger.Info("Waiting for all outstanding operations to complete before disposing.");
                        Task.Delay(DISPOSE_CHECK_FREQUENCY).Wait();
                    }
                    // On a second Dispose the release is skipped, but the wait loop and logging
                    // still run.
                    if (this._disposed == false) {
                        if (innerSocket != null) {
                            // Disposing the socket here also releases a requestor's socket, which
                            // DisconnectSocket left open.
                            innerSocket.Dispose();
                        }
                        innerSocket = null;
                        if(_packetStack != null) {
                            _packetStack.Dispose();
                        }
                        // Clearing the fields is what the null checks in RemoteAddress,
                        // RemotePort, OnMessageReceived and the send methods detect after
                        // disposal.
                        _packetStack = null;
                        _disposed = true;
                    }

                    Logger.Info(String.Format("WinsockConnection Object: {0}. Finished disposing WinsockConnection.", objectHash));
                }
            } finally {
                Logger.Info("Leaving Dispose");
            }
        }
    }


}
