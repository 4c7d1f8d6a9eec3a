/*
 * Represents one communication circuit, identified by its opening message, that holds a
 * thread-safe queue of incoming messages and sends outgoing ones through a proxy the circuit
 * manager finds by IP address. Callers add and take queued messages and send through the circuit
 * while it is open. Disposal, whether called directly or run by the finalizer, detaches the
 * circuit from its manager and marks it closed. After that, every queue and send method throws
 * ObjectDisposedException.
 */
using System;
using System.Collections.Concurrent;
using Telsarel.Communication.Messaging;
using Telsarel.Libraries.Logging;

namespace Telsarel.Communication.Circuits
{
    public class Circuit : IDisposable
    {
        #region Logger

        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Members
        private ConcurrentQueue<Message> _messageQueue;
        private readonly Message _openingMessage;
        private readonly string _ipAddress;
        private bool _closed;

        #endregion

        #region Properties
        /// <summary>
        /// The identity is the opening message's Id, and Close uses that same id to detach from the
        /// manager.
        /// </summary>
        public Guid CircuitId => _openingMessage.Id;

        public string IpAddress => _ipAddress;

        public string Port => _port;

        #endregion

        public bool Closed => _closed;

        private readonly string _port;
        private readonly object _closing = new object();
        private readonly ICircuitManager _circuitManager;

        public Circuit(ICircuitManager circuitManager, Message openingMessage, string ipAddress, string port)
        {
            _circuitManager = circuitManager;
            _openingMessage = openingMessage;
            _ipAddress = ipAddress;
            _port = port;
            _messageQueue = new ConcurrentQueue<Message>();
        }

        ~Circuit()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The lock keeps concurrent disposals apart, so only one of them sees the circuit
            // still open and calls DetachCircuit.
            lock (_closing)
            {
                if (disposing)
                {
                    GC.SuppressFinalize(this);
                }

                if (!_closed)
                {
                    try
                    {
                        Close();

                        // This is reached only when Close did not throw. If detaching fails,
                        // Close's finally still marks the circuit closed, so no later Dispose
                        // retries it.
                        _messageQueue = null;
                    }
                    catch (Exception e)
                    {
                        Logger.Info("There was a problem closing during the dispose.", e);
                    }
                }
            }
        }

        private void Close()
        {
            try
            {
                _circuitManager.DetachCircuit(_openingMessage.Id, this);
            }
            finally
            {
                // Setting this in finally means the circuit refuses further use even when
                // detaching from the manager throws.
                _closed = true;
            }
        }

        /// <exception cref="ObjectDisposedException"></exception>
        public void AddMessageToQueue(Message m)
        {
            if (!_closed)
            {
                _messageQueue.Enqueue(m);
            }
            else
            {
                throw new ObjectDisposedException("Circuit");
            }
        }

        /// <exception cref="ObjectDisposedException"></exception>
        public Message GetNextMessage()
        {
            if (!_closed)
            {
                // When the queue is empty, message stays null, so callers get null back instead of
                // an exception.
                _messageQueue.TryDequeue(out var message);

                return message;
            }

            throw new ObjectDisposedException("Circuit");
        }

        /// <exception cref="ObjectDisposedException"></exception>
        public bool HasMessages()
        {
            if (!_closed)
            {
                return !_messageQueue.IsEmpty;
            }

            throw new ObjectDisposedException("Circuit");
        }

        public bool TrySendMessage(Message m)
        {
            if (!_closed)
            {
                // The proxy is looked up again on every send, by IP address only; the port plays
                // no part.
                var proxy = _circuitManager.GetProxyByAddress(_ipAddress);

                if (proxy == null)
                {
                    Logger.Warn($"Caller attempted to send over circuit, but no proxy could be found for the destination address. Destination Address: {_ipAddress}");

                    return false;
                }

                if (proxy.CanSend)
                {
                    try
                    {
                        // This blocks until the asynchronous send completes. Any failure,
                        // including the AggregateException that Wait throws, is turned into a
                        // false result.
                        proxy.SendMessageAsync(m).Wait();

                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }

                // When the proxy cannot send, the message is simply not sent and nothing is queued
                // for later.
                return false;
            }

            throw new ObjectDisposedException("Circuit");
        }
    }
}
