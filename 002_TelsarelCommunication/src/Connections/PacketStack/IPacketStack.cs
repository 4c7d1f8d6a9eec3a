/*
 * Contract for a disposable stack that reads and writes over a pair of streams set through
 * SetIOStream. It raises events for received messages, received packets and disconnection. It
 * supports request and response sending, one-way sending, Start, and asynchronous shutdown.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Telsarel.Communication.Events;
using Telsarel.Communication.Messaging;

namespace Telsarel.Communication.Connections.PacketStack
{
    public interface IPacketStack : IDisposable
    {
        Stream InputStream { get; }
        Stream OutputStream { get; }
        PacketStackSettings StackSettings { get; }

        void SetIOStream(Stream inStream, Stream outStream);

        event MessageReceivedEventHandler MessageReceived;
        event PacketReceivedEventHandler PacketReceived;
        event ConnectionEventEventHandler Disconnected;

        Task<Message> SendRequestAsync(Message m);
        Task SendMessageAsync(Message m);
        void Start();
        Task ShutdownAsync();
    }
}
