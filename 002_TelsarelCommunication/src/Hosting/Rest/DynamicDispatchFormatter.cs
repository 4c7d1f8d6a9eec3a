using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Telsarel.Communication.Hosting.Rest
{
    /// <summary>
    /// Holds a V1 (stock WCF) and a V2 (Newtonsoft.Json) formatter and uses the one of the envelope
    /// version the caller asked for, as MessageFormatInspector left it in the request's properties.
    /// Without that property the V1 formatter is used.
    /// </summary>
    public class DynamicDispatchFormatter : IDispatchMessageFormatter
    {
        private readonly OperationDescription _operation;

        public IDispatchMessageFormatter V1RequestDispatchMessageFormatter { get; set; }
        public IDispatchMessageFormatter V2RequestDispatchMessageFormatter { get; set; }
        public IDispatchMessageFormatter V1ResponseDispatchMessageFormatter { get; set; }
        public IDispatchMessageFormatter V2ResponseDispatchMessageFormatter { get; set; }

        public DynamicDispatchFormatter(OperationDescription operation, ServiceEndpoint endpoint)
        {
            _operation = operation;
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            object version;
            message.Properties.TryGetValue(MessageFormatInspector.RequestEnvelopeVersionHeader, out version);
            var useV2 = version is RequestEnvelopeVersion && (RequestEnvelopeVersion)version == RequestEnvelopeVersion.V2;

            TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Verbose, 0, $"{_operation.Name}: request envelope {(useV2 ? "V2" : "V1")}");
            (useV2 ? V2RequestDispatchMessageFormatter : V1RequestDispatchMessageFormatter).DeserializeRequest(message, parameters);
        }

        /// <summary>
        /// The version comes from the properties of the request of the current operation context.
        /// </summary>
        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            object version = null;
            System.ServiceModel.OperationContext.Current?.IncomingMessageProperties.TryGetValue(MessageFormatInspector.ResponseEnvelopeVersionHeader, out version);
            var useV2 = version is ResponseEnvelopeVersion && (ResponseEnvelopeVersion)version == ResponseEnvelopeVersion.V2;

            TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Verbose, 0, $"{_operation.Name}: response envelope {(useV2 ? "V2" : "V1")}");
            return (useV2 ? V2ResponseDispatchMessageFormatter : V1ResponseDispatchMessageFormatter).SerializeReply(messageVersion, parameters, result);
        }
    }
}
