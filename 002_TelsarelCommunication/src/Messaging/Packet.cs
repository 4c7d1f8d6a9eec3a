using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Telsarel.Communication.Messaging;

namespace Telsarel.Communication.Messaging
{
	/// <summary>
	/// The packet class is the networking-level structure that information is sent in. It is never
	/// exposed outside of the TCP/UDP Connection classes. In this way, if we need to change our
	/// header format, we can do so easily. A user will never deal directly with this class.
	/// </summary>
	[DataContract]
	public sealed class Packet
	{
		/// <summary>
		/// Wire-level unit of transfer. Headers follow the same prefix-matching rules as Message.
		/// </summary>
		private Guid _id;

		/// <summary>
		/// Contains the Id of the packet that was acknowledged by this packet.
		/// </summary>
		[DataMember]
		public Guid Id
		{
			get { return _id; }
			set { _id = value; }
		}

		/// <summary>
		/// Used to establish a request-response message routing system and
		/// needed for efficiently sending data over WCF. Unlike on Messages these
		/// are left publicly accessible because they are necessary for some internal
		/// networking only implementation details and for debugging purposes/power users
		/// that may want to use transaction support.
		/// </summary>
		[DataMember]
		public Guid RespondingTo { get; set; }

		[DataMember]
		public string[] PacketHeaders { get; private set; }

		[DataMember] 
		public byte[] Contents { get; set; }

		[DataMember] 
		private object _headerLock = new object();

		private const string TAG_VALUE_SEPARATOR = "=";

        /// <summary>
        /// Every new packet gets a fresh Guid; clones and deserialized packets overwrite it.
        /// </summary>
        public Packet()
		{
			if (_id == Guid.Empty)
			{
				_id = Guid.NewGuid();
			}
        }
        
		/// <summary>
		/// An ack is a new packet with its own Id whose RespondingTo points at this packet's Id.
		/// </summary>
		public Packet GetAck()
		{
			return new Packet { RespondingTo = Id };
		}

		/// <summary>
		/// UTF-8 is used for both encoding and decoding, so a round trip keeps any string; null
		/// input throws.
		/// </summary>
		public void SetContentsFromString(string value)
		{
			Contents = System.Text.Encoding.UTF8.GetBytes(value);
		}

		public string GetContentsAsString()
		{
			// Missing contents read back as an empty string rather than null.
			if (Contents == null)
			{
				return "";
			}

			return System.Text.Encoding.UTF8.GetString(Contents);
		}

		public void AddKeyValueHeader(string headerTag, string headerValue)
		{
			string newHeaderValue;

			if (headerTag != null && headerValue != null)
			{
				newHeaderValue = headerTag + TAG_VALUE_SEPARATOR + headerValue;
			}
			else
			{
				// edge case to make calling code more transparent
				throw new ArgumentNullException(nameof(headerTag), "Null is an invalid value. headerTag and headerValue cannot be null. Please check both arguments that neither is null.");
			}

			lock (_headerLock)
			{
				if (!HasHeader(headerTag))
				{
					AddHeader(newHeaderValue);
				}
				else
				{
					RemoveHeader(headerTag);
					AddHeader(newHeaderValue);
				}
			}
		}

		/// <summary>
		/// By default the clone shares the Contents array with this packet. With cloneContentsBytes
		/// set to true, null Contents throws.
		/// </summary>
		public Packet Clone(bool cloneContentsBytes = false)
        {
            var clone = new Packet();
            if (cloneContentsBytes)
            {
                clone.Contents = (byte[])Contents.Clone();
            }
            else
            {
                clone.Contents = Contents;
            }
            clone.Id = Id;
            if (PacketHeaders != null)
            {
                clone.PacketHeaders = new string[PacketHeaders.Length];
                PacketHeaders.CopyTo(clone.PacketHeaders, 0);
            }
            clone.RespondingTo = RespondingTo;
            return clone;
        }

		public string GetHeaderValue(string headerTag)
		{
			String header = null;

			lock (_headerLock)
			{
				// PacketHeaders must not be null here, and the first prefix match wins, so tag "K"
				// can return the value of "KEY=..." if that entry comes first.
				header = PacketHeaders.Where(h => h != null && h.StartsWith(headerTag)).FirstOrDefault();
			}

			if (string.IsNullOrWhiteSpace(header))
			{
				// If no header is found, return null
				return null;
			}

			if (headerTag == header)
			{
				return string.Empty;
			}
			else
			{
				try
				{
					// The value is taken after the length of "tag=". Example: tag "ID" with
					// "ID=42" returns "42".
					return header.Substring((headerTag + TAG_VALUE_SEPARATOR).Length);
				}
				catch (ArgumentOutOfRangeException)
				{
					throw new ArgumentException("The header tag you provided did not match a header with a proper tag-value structure. Make sure you build the header with BuildKeyValueHeader.");
				}
			}
		}
   
		public bool HasHeader(string header)
		{
			lock (_headerLock)
			{
				if (PacketHeaders == null || PacketHeaders.Length == 0)
				{
					return false;
				}
				foreach (var messageHeader in PacketHeaders)
				{
					if (messageHeader == null)
					{
						continue;
					}
					if (messageHeader == header)
					{
						return true;
					}

					if (messageHeader.StartsWith(header))
					{
						return true;
					}
				}

				return false;
			}
		}
        public void AddHeader(string header)
		{
			lock (_headerLock)
			{
				if (PacketHeaders == null)
				{
					PacketHeaders = new string[] { };
				}

				if (HasHeader(header) == false)
				{
					var list = PacketHeaders.ToList();
					list.Add(header);
					PacketHeaders = list.ToArray();
				}
			}
        }

        public void RemoveHeader(string header)
		{
			lock (_headerLock)
			{
				if (PacketHeaders == null)
				{
					PacketHeaders = new string[] { };
				}
				var list = PacketHeaders.ToList();
				// Prefix removal: removing "X" also drops "XY=1". A null entry throws.
				list = list.Where(h => !h.StartsWith(header)).ToList();
				PacketHeaders = list.ToArray();
			}
        }
    }
}
