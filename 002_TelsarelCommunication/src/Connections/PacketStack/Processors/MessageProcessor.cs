using Telsarel.Communication.Messaging;
using System.Threading.Tasks;

namespace Telsarel.Communication.Connections.PacketStack.Processors
{
    /// <summary>
    /// Base for protocol stack processors that work on whole messages. The constructor stores the
    /// settings in the shared base field.
    /// </summary>
    public abstract class MessageProcessor : Processor<Message>
    {
        /// <summary>
        /// A Task returning delegate used to send messages.
        /// </summary>
        /// <param name="m">The <see cref="Message"/> object to send down to the next item in the protocol stack.</param>
        public delegate Task SendMessageAsync(Message m);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">A <see cref="PacketStackSettings"/> settings object.</param>
        public MessageProcessor(PacketStackSettings settings)
        {
            _packetStackSettings = settings;
        }
    }
}
