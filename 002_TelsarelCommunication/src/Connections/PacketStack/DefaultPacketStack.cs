using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Telsarel.Communication.Connections.PacketStack.Processors;
using Telsarel.Communication.Events;
using Telsarel.Communication.Hosting;
using Telsarel.Communication.Messaging;
using Telsarel.Communication.Messaging.Serializers;
using Telsarel.Libraries.Logging;

namespace Telsarel.Communication.Connections.PacketStack
{
    /// <summary>
    /// The packet stack over a connection's streams. Each message travels as one packet; each packet
    /// is framed on the wire as a 4 byte length followed by the packet as serialized text. Every
    /// received packet is acknowledged with an empty packet whose RespondingTo is its Id, and a send
    /// completes when that ack arrives. Outgoing messages pass the message processors
    /// (ServerErrorProcessor) and then, as a packet, the packet processors (EncryptionLayer) down to
    /// the wire; incoming ones pass them the other way. A message whose RespondingTo names a pending
    /// request completes that request after MessageReceived has been raised for it, and passes the
    /// message processors on the request's side.
    /// </summary>
    public class DefaultPacketStack : IPacketStack
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const int FRAME_LENGTH_SIZE = 4;
        private const string IS_REQUEST_HEADER = "IS_REQUEST";

        private readonly int PACKET_ACK_TIMEOUT = Settings.PacketAckTimeout;
        private readonly int REQUEST_TIMEOUT = Settings.RequestTimeout;
        private readonly int MAX_FRAME_SIZE = Settings.MaxTotalBufferPool;

        private readonly DefaultSerializer _serializer = new DefaultSerializer();

        // Both lists run from the bottom of the stack (next to the wire) to the top.
        private readonly List<PacketProcessor> _packetProcessors = new List<PacketProcessor>();
        private readonly List<MessageProcessor> _messageProcessors = new List<MessageProcessor>();

        private readonly ConcurrentDictionary<Guid, TaskCompletionSource<bool>> _pendingAcks = new ConcurrentDictionary<Guid, TaskCompletionSource<bool>>();
        private readonly ConcurrentDictionary<Guid, TaskCompletionSource<Message>> _pendingRequests = new ConcurrentDictionary<Guid, TaskCompletionSource<Message>>();

        private readonly object _writeSync = new object();
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        private Thread _readThread;
        private bool _shuttingDown;
        private int _disconnected;
        private bool _disposed;

        public DefaultPacketStack(PacketStackSettings packetStackSettings)
        {
            StackSettings = packetStackSettings ?? throw new ArgumentNullException(nameof(packetStackSettings));

            // Packets the encryption layer sends itself (the key exchange) go straight to the wire.
            _packetProcessors.Add(new EncryptionLayer(packetStackSettings, p => SendPacketAsync(p, 0)));
            _messageProcessors.Add(new ServerErrorProcessor(packetStackSettings));
        }

        public Stream InputStream { get; private set; }
        public Stream OutputStream { get; private set; }
        public PacketStackSettings StackSettings { get; private set; }

        public event MessageReceivedEventHandler MessageReceived;
        public event PacketReceivedEventHandler PacketReceived;
        public event ConnectionEventEventHandler Disconnected;

        public void SetIOStream(Stream inStream, Stream outStream)
        {
            InputStream = new BufferedStream(inStream, Settings.ReadBufferSize);
            OutputStream = outStream;
            if (outStream.CanTimeout)
            {
                outStream.WriteTimeout = Settings.NetworkSendTimeout;
            }
        }

        /// <summary>
        /// Starts reading, then starts the processors from the bottom up. A requestor's encryption
        /// layer does its first key exchange here, so Start returns once messages can be sent; it
        /// throws when a processor faulted while starting.
        /// </summary>
        public void Start()
        {
            if (InputStream == null || OutputStream == null)
            {
                throw new InvalidOperationException("SetIOStream must be called before the packet stack is started.");
            }

            _readThread = new Thread(ReadLoop) { IsBackground = true, Name = $"DefaultPacketStack.ReadLoop.{GetHashCode()}" };
            _readThread.Start();

            foreach (var processor in _packetProcessors)
            {
                processor.Start();
                if (processor.IsFaulted)
                {
                    throw new InvalidOperationException($"The packet stack failed to start: {processor.FaultReason}");
                }
            }
            foreach (var processor in _messageProcessors)
            {
                processor.Start();
            }
        }

        public async Task SendMessageAsync(Message m)
        {
            if (m == null)
            {
                throw new ArgumentNullException(nameof(m));
            }

            Message outgoing = m;
            for (int i = _messageProcessors.Count - 1; i >= 0 && outgoing != null; i--)
            {
                outgoing = _messageProcessors[i].Process(outgoing, Direction.Outgoing);
            }
            if (outgoing == null)
            {
                return;
            }

            var p = new Packet();
            p.SetContentsFromString(_serializer.Serialize(outgoing));
            await SendPacketAsync(p, _packetProcessors.Count).ConfigureAwait(false);
        }

        /// <summary>
        /// Marks the message as a request and completes with the message that responds to it. Throws
        /// TimeoutException when no response comes within the request timeout, and
        /// OperationCanceledException when the stack disconnects or shuts down first.
        /// </summary>
        public async Task<Message> SendRequestAsync(Message m)
        {
            if (m == null)
            {
                throw new ArgumentNullException(nameof(m));
            }

            m.AddHeader(IS_REQUEST_HEADER);
            var response = new TaskCompletionSource<Message>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pendingRequests[m.Id] = response;
            try
            {
                await SendMessageAsync(m).ConfigureAwait(false);
                if (await Task.WhenAny(response.Task, Task.Delay(REQUEST_TIMEOUT, _cancel.Token)).ConfigureAwait(false) != response.Task)
                {
                    _cancel.Token.ThrowIfCancellationRequested();
                    throw new TimeoutException($"Message Id: {m.Id} - No response was received within {REQUEST_TIMEOUT} milliseconds.");
                }
                // The response passes the message processors here, in the caller's execution
                // context, so that what they lift from it (server errors) reaches the caller.
                return ProcessIncoming(await response.Task.ConfigureAwait(false));
            }
            finally
            {
                _pendingRequests.TryRemove(m.Id, out _);
            }
        }

        public async Task ShutdownAsync()
        {
            _shuttingDown = true;
            var shutdowns = new List<Task>();
            foreach (var processor in _packetProcessors)
            {
                shutdowns.Add(processor.ShutdownAsync());
            }
            foreach (var processor in _messageProcessors)
            {
                shutdowns.Add(processor.ShutdownAsync());
            }
            try
            {
                await Task.WhenAll(shutdowns).ConfigureAwait(false);
            }
            finally
            {
                CancelPending();
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _shuttingDown = true;
            CancelPending();
            foreach (var processor in _packetProcessors)
            {
                processor.Dispose();
            }
            foreach (var processor in _messageProcessors)
            {
                processor.Dispose();
            }
        }

        /// <summary>
        /// Sends a packet through the packet processors below the given level (0 is the wire) and
        /// waits for its ack. Acks themselves are not acknowledged.
        /// </summary>
        private async Task SendPacketAsync(Packet p, int level)
        {
            for (int i = level - 1; i >= 0 && p != null; i--)
            {
                p = _packetProcessors[i].Process(p, Direction.Outgoing);
                if (_packetProcessors[i].IsFaulted)
                {
                    Disconnect(_packetProcessors[i].FaultReason);
                }
            }
            if (p == null)
            {
                return;
            }

            var ack = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pendingAcks[p.Id] = ack;
            try
            {
                _cancel.Token.ThrowIfCancellationRequested();
                WritePacket(p);
                if (await Task.WhenAny(ack.Task, Task.Delay(PACKET_ACK_TIMEOUT, _cancel.Token)).ConfigureAwait(false) != ack.Task)
                {
                    _cancel.Token.ThrowIfCancellationRequested();
                    throw new TimeoutException($"Packet Id: {p.Id} - The remote endpoint did not acknowledge the packet within {PACKET_ACK_TIMEOUT} milliseconds.");
                }
                await ack.Task.ConfigureAwait(false);
            }
            finally
            {
                _pendingAcks.TryRemove(p.Id, out _);
            }
        }

        private void WritePacket(Packet p)
        {
            byte[] body = Encoding.UTF8.GetBytes(_serializer.Serialize(p));
            byte[] length = BitConverter.GetBytes(body.Length);
            lock (_writeSync)
            {
                OutputStream.Write(length, 0, length.Length);
                OutputStream.Write(body, 0, body.Length);
                OutputStream.Flush();
            }
        }

        /// <summary>
        /// Returns null when the stream ends before a whole frame has been read.
        /// </summary>
        private Packet ReadPacket()
        {
            byte[] length = ReadExactly(FRAME_LENGTH_SIZE);
            if (length == null)
            {
                return null;
            }
            int size = BitConverter.ToInt32(length, 0);
            if (size < 0 || size > MAX_FRAME_SIZE)
            {
                throw new InvalidDataException($"A frame of {size} bytes was received. Frames must be 0 to {MAX_FRAME_SIZE} bytes long.");
            }
            byte[] body = ReadExactly(size);
            if (body == null)
            {
                return null;
            }
            return _serializer.Deserialize<Packet>(Encoding.UTF8.GetString(body));
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = InputStream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }

        private void ReadLoop()
        {
            string reason = "The remote endpoint closed the connection.";
            try
            {
                Packet p;
                while ((p = ReadPacket()) != null)
                {
                    if (p.RespondingTo != Guid.Empty && p.Contents == null)
                    {
                        if (_pendingAcks.TryGetValue(p.RespondingTo, out var ack))
                        {
                            ack.TrySetResult(true);
                        }
                        continue;
                    }

                    WritePacket(p.GetAck());
                    ReceivePacket(p);
                }
            }
            catch (Exception ex)
            {
                reason = "Reading from the connection failed.";
                if (!_shuttingDown)
                {
                    Logger.Info(reason, ex);
                }
            }
            Disconnect(reason);
        }

        /// <summary>
        /// Runs on the read thread, so packets pass the packet processors in the order they came.
        /// Messages are handed on from another thread, so a handler that waits on a send cannot
        /// block the acks it waits for.
        /// </summary>
        private void ReceivePacket(Packet p)
        {
            foreach (var processor in _packetProcessors)
            {
                p = processor.Process(p, Direction.Incoming);
                if (processor.IsFaulted)
                {
                    Disconnect(processor.FaultReason);
                    return;
                }
                if (p == null)
                {
                    return;
                }
            }
            PacketReceived?.Invoke(this, new PacketEventArgs(p));
            if (p.Contents == null || p.Contents.Length == 0)
            {
                return;
            }

            Message m = _serializer.Deserialize<Message>(p.GetContentsAsString());
            Task.Run(() =>
            {
                try
                {
                    TaskCompletionSource<Message> request = null;
                    bool isResponse = m.RespondingTo != Guid.Empty && _pendingRequests.TryRemove(m.RespondingTo, out request);
                    Message received = isResponse ? m : ProcessIncoming(m);
                    if (received != null)
                    {
                        MessageReceived?.Invoke(this, new MessageEventArgs(received));
                    }
                    request?.TrySetResult(m);
                }
                catch (Exception ex)
                {
                    Logger.Warn($"Message Id: {m.Id} - Handling the received message failed.", ex);
                }
            });
        }

        /// <summary>
        /// Passes a received message up the message processors; null when one of them drops it.
        /// </summary>
        private Message ProcessIncoming(Message m)
        {
            foreach (var processor in _messageProcessors)
            {
                if (m == null)
                {
                    break;
                }
                m = processor.Process(m, Direction.Incoming);
            }
            return m;
        }

        /// <summary>
        /// Raises Disconnected once, unless the stack is shutting down, and cancels whatever waits
        /// for an ack or a response.
        /// </summary>
        private void Disconnect(string reason)
        {
            if (Interlocked.Exchange(ref _disconnected, 1) == 1)
            {
                return;
            }
            CancelPending();
            if (!_shuttingDown)
            {
                Logger.Info($"The packet stack is disconnecting. Reason: {reason}");
                Disconnected?.Invoke(this, new ConnectionEventEventArgs());
            }
        }

        private void CancelPending()
        {
            try
            {
                _cancel.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
            foreach (var ack in _pendingAcks.Values)
            {
                ack.TrySetCanceled();
            }
            foreach (var request in _pendingRequests.Values)
            {
                request.TrySetCanceled();
            }
        }
    }
}
