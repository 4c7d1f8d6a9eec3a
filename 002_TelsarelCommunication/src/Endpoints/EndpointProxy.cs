/*
 * Wraps one Connection so callers can send one-way messages and request/response messages through
 * it, receive incoming messages tagged with this proxy, and hear about disconnections. The
 * connection is assigned once, through the setter or the internal constructor. That assignment
 * subscribes this proxy to the connection's Disconnected and MessageReceived events. ProxyStatus
 * is a flags value that gains ShutdownPending when a PENDING_SHUTDOWN message arrives or a close
 * begins, and becomes Shutdown after CloseAsync finishes. Disconnect notifications are suppressed
 * once either flag is set. The send methods need the connection to be set before they are called.
 */
using System;
using System.Threading.Tasks;
using Telsarel.Libraries.Logging;
using Telsarel.Communication.Connections;
using Telsarel.Communication.Events;
using Telsarel.Communication.Messaging;

namespace Telsarel.Communication.Endpoints
{
    public class EndpointProxy
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Becomes true only inside the locked setter, so it enforces the set-once rule and also
        /// backs CanSend.
        /// </summary>
        private bool _connectionSet;
        private Connection _connection;
        /// <summary>
        /// Guards the one-time connection assignment and the close counter.
        /// </summary>
        private object _sync = new object();
        /// <summary>
        /// Acts as a reentrancy guard: a CloseAsync call returns at once while another is in
        /// progress, and the count drops back to zero when that call ends.
        /// </summary>
        private int _closeCounter;

        public bool CanSend
        {
            get { return this._connectionSet; }
        }

        public Connection Connection
        {
            protected get
            {
                return _connection;
            }

            set
            {
                // Checking and assigning under the lock stops two concurrent setters from both
                // subscribing; the second one gets InvalidOperationException.
                lock(_sync)
                {
                    if(!_connectionSet)
                    {
                        _connection = value;
                        _connection.Disconnected += OnConnectionDisconnected;
                        _connection.MessageReceived += OnMessageReceived;
                        _connectionSet = true;
                    }
                    else
                    {
                        throw new InvalidOperationException("Connection can only be set once. If you need to add a new connection, you should create a new EndpointProxy object.");
                    }
                }
            }
        }

        /// <summary>
        /// Flags are combined with |= so they accumulate; only a completed CloseAsync overwrites
        /// the value outright with Shutdown.
        /// </summary>
        public ConnectionStatus ProxyStatus { get; private set; }

        public EndpointProxy()
        {
        }

        internal EndpointProxy(Connection connection) : this()
        {
            // Goes through the public setter, so the event wiring and the set-once rule apply here
            // too.
            this.Connection = connection;
        }

        #region Send Messages
        /// <summary>
        /// Awaits the connection's send; any exception from the connection reaches the caller
        /// unchanged. The object hash in each log line shows which proxy instance handled the send.
        /// </summary>
        public virtual async Task SendMessageAsync(Message m)
        {
            var messageId = m.Id;
            var objectHash = GetHashCode();

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Object hash: {objectHash}, Message Id: {messageId} - SendMessageAsync Start");
            }

            try
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Object hash: {objectHash}, Message Id: {messageId} - Sending message through the active connection.");
                }
                await this.Connection.SendMessageAsync(m).ConfigureAwait(false);
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Object hash: {objectHash}, Message Id: {messageId} - Message sent successfully.");
                }
            }
            catch (Exception)
            {
                throw;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Object hash: {objectHash}, Message Id: {messageId} - SendMessageAsync Complete");
            }
        }

        /// <summary>
        /// Awaits the connection's response. A null response becomes an exception. A
        /// PENDING_SHUTDOWN response marks this proxy ShutdownPending but is still returned to the
        /// caller.
        /// </summary>
        internal virtual async Task<Message> SendRequestAsync(Message m)
        {
            var messageId = m.Id;

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Message Id: {messageId} - SendRequestAsync Start");
            }

            try
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Message Id: {messageId} - Sending request through the active connection.");
                }

                var response = await this.Connection.SendRequestAsync(m).ConfigureAwait(false);

                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Message Id: {messageId} - Response received from the remote endpoint.");
                }

                if (response != null)
                {
                    var responseMessageId = response.Id;
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"Message Id: {messageId} - Received response from the active connection. Response Message Id: {responseMessageId}");
                    }
                    if (response.MessageType == "PENDING_SHUTDOWN")
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug($"Message Id: {messageId} - The remote endpoint is shutting down. Updating this proxy's status to ShutdownPending.");
                        }
                        ProxyStatus |= ConnectionStatus.ShutdownPending;
                    }
                }
                else
                {
                    throw new Exception($"Message Id: {messageId} - A null response was received. This is an invalid result.");
                }
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Message Id: {messageId} - SendRequestAsync Complete");
                }
                return response;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Closes and disposes the connection at most once per proxy, provided no shutdown was
        /// already signalled.
        /// </summary>
        internal async Task CloseAsync()
        {
            lock(_sync)
            {
                if(_closeCounter > 0)
                {
                    return;
                }

                ++_closeCounter;
            }

            try
            {
                // If a PENDING_SHUTDOWN message was seen earlier, this check fails, so the
                // connection is neither closed nor disposed here and the status stays
                // ShutdownPending.
                if(!ProxyStatus.HasFlag(ConnectionStatus.ShutdownPending) && !ProxyStatus.HasFlag(ConnectionStatus.Shutdown))
                {
                    // Setting ShutdownPending before awaiting the close means a Disconnected event
                    // raised by this close is not passed on to listeners.
                    ProxyStatus |= ConnectionStatus.ShutdownPending;
                    await _connection.CloseAsync().ConfigureAwait(false);
                    _connection.Dispose();
                    ProxyStatus = ConnectionStatus.Shutdown;
                }
            }
            catch(Exception ex)
            {
                // Errors from closing or disposing are only logged at debug level and swallowed.
                // The status then stays ShutdownPending, so a later call skips the work.
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Connection reported error on shutdown.", ex);
                }
            }
            finally
            {
                lock(_sync)
                {
                    // Releasing the counter in finally lets a later call pass the guard even after
                    // a failure, though the status check then stops it.
                    --_closeCounter;
                }
            }
        }

        #region Receive Messages
        public event MessageReceivedEventHandler MessageReceived;

        /// <summary>
        /// Handles the connection's MessageReceived event, attaches this proxy to the message, and
        /// re-raises the same args from this proxy.
        /// </summary>
        protected void OnMessageReceived(object sender, MessageEventArgs args)
        {
            Message m = null;
            var objectHash = GetHashCode();

            if ((args != null) && (args.Message != null))
            {
                m = args.Message;
                // Lets handlers further up tell which proxy the message came through.
                m.Proxy = this;
            }
            else
            {
                throw new ArgumentException("Args contains no message. Contents must not be null in MessageEventArgs.");
            }

            var messageId = args.Message.Id;

            if (m.MessageType == "PENDING_SHUTDOWN")
            {
                // Marks an incoming shutdown notice so that a later disconnect or CloseAsync
                // treats the remote side as already shutting down.
                ProxyStatus |= ConnectionStatus.ShutdownPending;
            }

            // With no subscriber the message is dropped without any log entry.
            if (MessageReceived != null)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Object hash: {objectHash} - Bubbling message up the stack. Message Id: {messageId}");
                }

                this.MessageReceived(this, args);
            }
        }
        #endregion

        #region Handle Disconnections
        internal event ConnectionEventEventHandler Disconnected;

        private void OnConnectionDisconnected(object sender, ConnectionEventEventArgs args)
        {
            this.NotifyDisconnectListeners(args);
        }
        #endregion

        /// <summary>
        /// Forwards a disconnect to listeners only when it was not expected; after ShutdownPending
        /// or Shutdown it is ignored.
        /// </summary>
        private void NotifyDisconnectListeners(ConnectionEventEventArgs args)
        {
            if ((!this.ProxyStatus.HasFlag(ConnectionStatus.Shutdown)) && 
                (!this.ProxyStatus.HasFlag(ConnectionStatus.ShutdownPending)))
            {
                if (Disconnected != null)
                {
                    Disconnected(this, args);
                }
            }
        }

    }
}
