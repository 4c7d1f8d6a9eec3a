using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Telsarel.Communication.Endpoints;
using Telsarel.Communication.Exceptions;
using Telsarel.Communication.Messaging.Serializers;

namespace Telsarel.Communication.Messaging
{
    /// <summary>
    /// Routed message: Id names it, RespondingTo links a response to its request, and headers are
    /// plain strings or "tag=value" pairs.
    /// </summary>
    [DataContract]
    public class Message
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public Guid RespondingTo { get; set; }

        [DataMember]
        public bool IsFault { get; set; }

        [DataMember]
        public string[] MessageHeaders { get; set; }

        [DataMember]
        public string MessageType { get; set; }

        [DataMember]
        public string Content { get; set; }

		[DataMember]
		protected object _headerLock = new object();

        internal EndpointProxy Proxy { get; set; }

		public const string TAG_VALUE_SEPARATOR = "=";

		/// <summary>
		/// Id is always empty when a constructor runs, so every new Message gets a fresh Guid;
		/// Clone then overwrites it with the source Id.
		/// </summary>
		public Message()
		{
			if (Id == Guid.Empty)
			{
				Id = Guid.NewGuid();
			}
		}

        /// <summary>
        /// Constructs a response message to this message. Responses must be sent back through the proxy
		/// that received this message (this is a restriction in the message routing, this architectural
		/// decision may be changed in the future) NOT through the server that receieved the proxy.
        /// </summary>
        /// <param name="desiredResponse">This message describes the message that you wish to respond with</param>
        /// <returns>A new message that sets the ID of the response to this message so that the responder
        /// may get a callback if they use WaitForMessageAsyncTargeted.</returns>
        public Message CreateResponse(Message desiredResponse)
        {
			// Only messages that carry a header starting with "IS_REQUEST" can be answered;
			// anything else throws.
			if (HasHeader("IS_REQUEST") == false)
			{
				throw new InvalidOperationException("You are attempting to respond to a message that is not a request. A response can only be sent to a request. The headers of this message contain no information to indicate that it was a request.");
			}

			var responseToSend = desiredResponse.Clone(); // This is necessary because of a funny problem where this messages message headers get applied to the response as soon as the response is constructed, thus having the HasHeader() omfe operator routing to the FindRespondingMessageCallbackMapping() always thinking that this message is a response even when it is actually being sent back to the source as a request (Before the callback runs AddHeader("IS_RESPONSE") we may already have tried sending the message back and having it still in this state)
            responseToSend.RespondingTo = Id;

			if (responseToSend.HasHeader("IS_RESPONSE") == false)
			{
				responseToSend.AddHeader("IS_RESPONSE");
			}

			return responseToSend;
        }

        public Message CreateResponse()
        {
			if (HasHeader("IS_REQUEST") == false)
			{
				throw new InvalidOperationException("You are attempting to respond to a message that is not a request. A response can only be sent to a request. The headers of this message contain no information to indicate that it was a request.");
			}

			var responseToSend = new Message
			{
				MessageType = MessageType,
				RespondingTo = Id
			};

			responseToSend.AddHeader("IS_RESPONSE");

            return responseToSend;
        }

        /// <summary>
        /// Copies the header array so later header edits on either object stay separate. Proxy and
        /// the lock object are not copied; the clone gets its own lock.
        /// </summary>
        public Message Clone()
        {
            var clone = new Message();
            clone.Content = Content;
            clone.Id = Id;
            if (MessageHeaders != null)
            {
                clone.MessageHeaders = new string[MessageHeaders.Length];
                MessageHeaders.CopyTo(clone.MessageHeaders, 0);
            }
            clone.MessageType = MessageType;
            clone.RespondingTo = RespondingTo;
            return clone;
        }

        /// <summary>
        /// Matching is by prefix, so "IS_REQ" also matches "IS_REQUEST", and a tag matches its own
        /// "tag=value" entries.
        /// </summary>
        public bool HasHeader(string header)
        {
			lock (_headerLock)
			{
				if (MessageHeaders == null || MessageHeaders.Length == 0)
				{
					return false;
				}
				foreach (var messageHeader in MessageHeaders)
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
        /// <summary>
        /// Header arrays are replaced, never changed in place, so anyone holding the old array
        /// keeps a stable snapshot. Duplicates and prefix matches are not added again.
        /// </summary>
        public void AddHeader(string header)
        {
			lock (_headerLock)
			{
				if (MessageHeaders == null)
				{
					MessageHeaders = new string[] { };
				}

				if (HasHeader(header) == false)
				{
					var list = MessageHeaders.ToList();
					list.Add(header);
					MessageHeaders = list.ToArray();
				}
			} 
        }

		/// <summary>
		/// Replaces any existing header for the tag. Example: with "A=1" present, adding ("A","2")
		/// leaves "A=2". The lock is re-entrant, so the nested calls do not deadlock.
		/// </summary>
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
					// RemoveHeader also matches by prefix, so removing "A" drops "AB=3" as well.
					RemoveHeader(headerTag);
					AddHeader(newHeaderValue);
				}
			}
		}

		public string GetHeaderValue(string headerTag)
		{
            var header = "";

            lock (_headerLock)
            {
                // Unlike HasHeader, there is no null check on the array here, so headers must
                // already exist before this call.
                header = MessageHeaders.Where(h => h != null && h.StartsWith(headerTag)).FirstOrDefault();
            }

			return ExtractFromHeaderValueString(headerTag, header);
		}

        /// <summary>
        /// Returns null when no header was found and empty for a tag with no value. Example: tag
        /// "K" with "K=v" gives "v".
        /// </summary>
        internal static string ExtractFromHeaderValueString(string headerTag, string headerKeyAndValue)
        {
            if (String.IsNullOrWhiteSpace(headerKeyAndValue))
            {
                // If no header is found, return null
                return null;
            }
            if (headerTag == headerKeyAndValue)
            {
                return String.Empty;
            }
            else
            {
                try
                {
                    // Header "Kx" for tag "K" reaches this line, because the prefix check passes,
                    // and throws because it is shorter than "K=".
                    return headerKeyAndValue.Substring((headerTag + TAG_VALUE_SEPARATOR).Length);
                }
                catch (ArgumentOutOfRangeException)
                {
                    throw new ArgumentException("The header tag you provided did not match a header with a proper tag-value structure. Make sure you build the header with BuildKeyValueHeader.");
                }
            }
        }

        public void RemoveHeader(string header)
        {
			lock (_headerLock)
			{
				if (MessageHeaders == null)
				{
					MessageHeaders = new string[] { };
				}
				var list = MessageHeaders.ToList();
				// A null entry in the array makes StartsWith throw here.
				list = list.Where(h => !h.StartsWith(header)).ToList();
				MessageHeaders = list.ToArray();
			}
        }

        /// <summary>
        /// Each read builds a new instance with a new Id, so callers may change what they get back.
        /// </summary>
        public static Message PendingShutdownMessage
        {
            get
            {
                var msg = new Message();
                msg.MessageType = "PENDING_SHUTDOWN";
                msg.MessageHeaders = new[] { "BAYONET_INTERNAL_MESSAGE" };
                return msg;
            }
        }

        public static Message IsAliveMessage
        {
            get
            {
                var msg = new Message();
                msg.MessageType = "PACKET_STACK_IS_ALIVE";
                msg.MessageHeaders = new[] { "BAYONET_INTERNAL_MESSAGE" };
                return msg;
            }
        }

        /// <summary>
        /// The new() constraint allows Activator.CreateInstance without arguments; the result is
        /// typed as the interface.
        /// </summary>
        public static Serializers.ISerializer GetNewSerializer<TSerializer>() where TSerializer : ISerializer, new()
        {
            return (TSerializer)Activator.CreateInstance(typeof(TSerializer));
        }

        public static DefaultSerializer GetNewSerializer()
        {
            return new DefaultSerializer();
        }
    }
}
