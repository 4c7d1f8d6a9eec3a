/*
 * Two event-argument wrappers, one carrying a Message and one a Packet; each takes its payload in
 * the constructor and lets handlers replace it afterwards.
 */
using Telsarel.Communication.Messaging;

namespace Telsarel.Communication.Events
{
	public class MessageEventArgs : System.EventArgs
	{
		public MessageEventArgs(Message m)
		{
			this.message = m;
		}

		private Message message;

		public Message Message
		{
			get { return (message); }
			set { message = value; }
		}
	}
	public class PacketEventArgs : System.EventArgs
	{
		public PacketEventArgs(Packet p)
		{
			this.packet = p;
		}

		private Packet packet;

		public Packet Packet
		{
			get { return (packet); }
			set { packet = value; }
		}
	}
}
