/*
 * Configures WCF's web HTTP behaviour for this host and chooses the request and reply formatters
 * for each operation. The constructor sets fixed defaults: JSON in both directions, bare bodies,
 * no automatic format selection, and the help page controlled by Settings.ExposeMetadata.
 * Operations whose reply type is ByteResponse get a formatter that writes raw bytes. All other
 * requests and replies get a DynamicDispatchFormatter that holds both the base WCF formatter and a
 * Newtonsoft-based one.
 */
using System.Diagnostics;
using System.ServiceModel.Description;
using System.ServiceModel.Web;

namespace Telsarel.Communication.Hosting.Rest
{
    /// <summary>
    /// Each overridden property keeps its own backing field, so values set in the constructor or by
    /// callers are the ones the base behaviour reads through the virtual properties.
    /// </summary>
    internal class WebHttpByteResponseBehavior : WebHttpBehavior
    {

        public WebHttpByteResponseBehavior()
        {
            _automaticFormatSelectionEnabled = false;
            _defaultBodyStyle = WebMessageBodyStyle.Bare;
            _defaultOutgoingRequestFormat = WebMessageFormat.Json;
            _defaultOutgoingResponseFormat = WebMessageFormat.Json;
            
            // FaultExceptionEnabled is never assigned here, so it keeps the bool default of false.
            _helpEnabled = Settings.ExposeMetadata;
        }

        private bool _automaticFormatSelectionEnabled;

        public override bool AutomaticFormatSelectionEnabled
        {
            get { return _automaticFormatSelectionEnabled; }
            set { _automaticFormatSelectionEnabled = value; }
        }

        private WebMessageBodyStyle _defaultBodyStyle;

        public override WebMessageBodyStyle DefaultBodyStyle
        {
            get { return _defaultBodyStyle; }
            set { _defaultBodyStyle = value; }
        }

        private WebMessageFormat _defaultOutgoingRequestFormat;

        public override WebMessageFormat DefaultOutgoingRequestFormat
        {
            get { return _defaultOutgoingRequestFormat; }
            set { _defaultOutgoingRequestFormat = value; }
        }

        private WebMessageFormat _defaultOutgoingResponseFormat;

        public override WebMessageFormat DefaultOutgoingResponseFormat
        {
            get { return _defaultOutgoingResponseFormat; }
            set { _defaultOutgoingResponseFormat = value; }
        }

        private bool _faultExceptionEnabled;

        public override bool FaultExceptionEnabled
        {
            get { return _faultExceptionEnabled; }
            set { _faultExceptionEnabled = value; }
        }

        private bool _helpEnabled;

        public override bool HelpEnabled
        {
            get { return _helpEnabled; }
            set { _helpEnabled = value; }
        }

        /// <summary>
        /// The base formatter is built first and stored as V1, next to a Newtonsoft formatter built
        /// with true as V2. The choice between them is made inside DynamicDispatchFormatter.
        /// </summary>
        protected override System.ServiceModel.Dispatcher.IDispatchMessageFormatter GetRequestDispatchFormatter(
            OperationDescription operationDescription, System.ServiceModel.Description.ServiceEndpoint endpoint)
        {
            TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, 0, "Enter::GetRequestDispatchFormatter");
            try
            {
                var requestFormatter = base.GetRequestDispatchFormatter(operationDescription, endpoint);
                DynamicDispatchFormatter formatter = new DynamicDispatchFormatter(operationDescription, endpoint)
                {
                    V1RequestDispatchMessageFormatter = requestFormatter,
                    V2RequestDispatchMessageFormatter = new NewtonsoftJsonDispatchFormatter(operationDescription, endpoint, true)
                };

                return formatter;
            }
            finally
            {
                TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, 0, "Exiting::GetRequestDispatchFormatter");
            }
        }

        /// <summary>
        /// Binary replies bypass both JSON formatters entirely. Other replies follow the same V1/V2
        /// pairing as requests, with the Newtonsoft formatter built with false instead.
        /// </summary>
        protected override System.ServiceModel.Dispatcher.IDispatchMessageFormatter GetReplyDispatchFormatter(
            OperationDescription operationDescription, System.ServiceModel.Description.ServiceEndpoint endpoint)
        {
            TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, 0, "Enter::GetReplyDispatchFormatter");
            try
            {
                if (IsBinaryReply(operationDescription))
                {
                    return new WebHttpCustomDispatchFormatter(operationDescription);
                }

                var responseFormatter =
                base.GetReplyDispatchFormatter(operationDescription, endpoint);

                DynamicDispatchFormatter formatter = new DynamicDispatchFormatter(operationDescription, endpoint)
                {
                    V1ResponseDispatchMessageFormatter = responseFormatter,
                    V2ResponseDispatchMessageFormatter = new NewtonsoftJsonDispatchFormatter(operationDescription, endpoint, false)
                };

                return formatter;
            }
            finally
            {
                TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, 0, "Exiting::GetReplyDispatchFormatter");
            }
        }

        /// <summary>
        /// Messages[1] is the reply message of a request-reply operation. One-way operations have
        /// fewer than two messages and return false. The type match is exact, so a subclass of
        /// ByteResponse is not treated as binary.
        /// </summary>
        private static bool IsBinaryReply(OperationDescription operationDescription)
        {
            TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, 0, "Enter::IsBinaryReply");

            try
            {
                return operationDescription.Messages.Count > 1
                       && operationDescription.Messages[1].Body.ReturnValue.Type == typeof (ByteResponse);
            }
            finally
            {
                TraceHelpers.BayonetWcfTraceSource.TraceEvent(TraceEventType.Information, 0, "Exiting::IsBinaryReply");
            }
        }
    }
}
