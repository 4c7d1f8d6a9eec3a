using Telsarel.Communication.Connections.PacketStack;
using Telsarel.Communication.Connections.PacketStack.Processors;
using Telsarel.Communication.Endpoints;
using Telsarel.Communication.Messaging;
using Telsarel.Communication.Messaging.Serializers;
using Telsarel.Libraries;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.ServerErrors;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Telsarel.Communication.Hosting {
	/// <summary>
	/// Moves server errors across the wire: on the responder side they are written into outgoing
	/// headers, and on the initiator side they are read back into the call context. It does nothing
	/// unless HostingGlobals.HostingInUse is set.
	/// </summary>
	public class ServerErrorProcessor : MessageProcessor, IDisposable {
		private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		private DefaultSerializer _serializer = new DefaultSerializer();

		public ServerErrorProcessor(PacketStackSettings stackSettings) : base(stackSettings) {
		}

		public override Message Process(Message t, Direction direction) {
			// The original message is kept so that any failure while handling errors falls back to
			// passing the message on unchanged.
			Message safeMessage = t;

			if (HostingGlobals.HostingInUse == true) {
				try {
					switch (direction) {
						case Direction.Incoming: {
								if (_packetStackSettings.EndpointType == EndpointType.Initiator) {
									// We plan to "lift" errors from the message and inject them into the call or async context. This is only valid
									// if we're on the receiving end of the communications path (that is, the Initiator). If we lift errors from a message
									// on the responder side we will discard them unnecessarily. They'll be added to the call or async context again when they
									// reach the final consumer, but have the associated hosting information. This also means that errors are only lifted
									// in cases where the communication object references are local.
									t = LiftErrorsAndInjectIntoCallContext(t);
								}

								break;
							}
						case Direction.Outgoing: {
								if (_packetStackSettings.EndpointType == EndpointType.Responder) {
									// If we're injecting the errors into a response message to send back - we only want to send the errors
									// from the responder to the initiator. This should be the only context in which we have access to the hosting
									// errors on the object references (local), as objects on the other side won't have a hosting context.
									t = InjectErrorsIntoMessage(t);
								}

								break;
							}
					}

					return t;
				} catch (Exception ex) {
					Logger.Warn("There was a problem flowing server errors. Will skip processing server errors.", ex);
				}
			}

			return safeMessage;
		}

		/// <summary>
		/// Performs the "inject" portion of this component for outbound messages.
		/// </summary>
		private Message InjectErrorsIntoMessage(Message t) {
			try {
				var errors = CallContextManager.TryGetServerErrors();

				if (errors != null && errors.Length > 0) {
					// The clone gets the headers, so the message passed in is left unmodified.
					var m = t.Clone();

					m.AddHeader("FOUND_SERVER_ERRORS");

					var serializedErrorsString = _serializer.Serialize(errors);

					m.AddKeyValueHeader("SERVER_ERROR_LIST", serializedErrorsString);

					return m;
				}
			} catch (Exception ex) {
				Logger.Info("An error occurred attempting to retrieve errors from the call context and inject " +
							"them into the outbound message.", ex);
			} finally {
				// We'll clear server errors in finally
				// the message will be sent regardless
				// and it would mean these errors will
				// never clear
				CallContextManager.TryClearServerErrors();
			}

			return t;
		}

		/// <summary>
		/// Performs the expensive "lift" portion of this component.
		/// </summary>
		private Message LiftErrorsAndInjectIntoCallContext(Message t) {
			// If this system is configured to alse inject errors into the async context, we should
			// also remove the errors on the telsarel message and add them to the call or async context
			// for the system to use. There won't be a call context if the system is using
			// async context.
			try {
				if (t.HasHeader("FOUND_SERVER_ERRORS")) {
					var serializedErrorsString = t.GetHeaderValue("SERVER_ERROR_LIST");

					// A header with no value or only whitespace is ignored rather than treated as
					// a deserialization failure.
					if (!String.IsNullOrWhiteSpace(serializedErrorsString)) {
						try {
							var deserializedErrors = _serializer.Deserialize<ServerError[]>(serializedErrorsString);

							if (deserializedErrors != null && deserializedErrors.Length > 0) {
								// We're going to lose the ordinal order, BUT we will maintain all of the original servererror contents.
								// It's unclear to me at this time how (or if) the order of the errors is critical. In a service that uses
								// multiple service clients to serve upstream results - the server errors flow out of those service clients
								// and into the calling service context, so they also lose their ordinal order.
								foreach (var e in deserializedErrors) {
									CallContextManager.TrySetServerError(e.ErrorCode, e.Message, e.Details, e.FilePath, e.MemberName, e.LineNumber);
								}
							}
						} catch (Exception ex) {
							// Bad error data is logged and skipped; the message still flows on
							// unchanged.
							Logger.Warn("There was an error deserializing errors found in the message.", ex);
						}
					}
				}
			} catch (Exception ex) {
				Logger.Info("An error occurred attempting to extract errors from the inbound message and inject " +
							"them into the call context.", ex);
			}

			// The message is always returned unchanged; its error headers stay on it.
			return t;
		}

		public override void Start() {
			// Not Applicable
		}

		public override Task ShutdownAsync() {
			// WhenAll with no tasks returns an already completed task.
			return Task.WhenAll();
		}

		void IDisposable.Dispose() {
			// Not Applicable
		}
	}
}
