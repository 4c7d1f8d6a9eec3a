using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Telsarel.Communication.Hosting.Rest.Cors
{
    /// <summary>
    /// A CORS pre-flight request is an OPTIONS with an Access-Control-Request-Method header. Its verb
    /// is replaced by the requested one, so it reaches the operation the real request will call,
    /// where CorsOptionsRequestInvoker answers it without running the operation.
    /// </summary>
    public class CorsMethodOverrideBehavior : IEndpointBehavior, IDispatchOperationSelector
    {
        public const string OriginHeader = "Origin";
        public const string RequestMethodHeader = "Access-Control-Request-Method";
        public const string RequestHeadersHeader = "Access-Control-Request-Headers";

        private IDispatchOperationSelector _innerSelector;

        /// <summary>
        /// True when the request of the current operation context is a CORS pre-flight. The verb may
        /// already be overridden, so only the headers are looked at.
        /// </summary>
        public static bool IsCorsPreflightRequest()
        {
            object property;
            if (System.ServiceModel.OperationContext.Current == null
                || !System.ServiceModel.OperationContext.Current.IncomingMessageProperties.TryGetValue(HttpRequestMessageProperty.Name, out property))
            {
                return false;
            }

            return IsPreflight((HttpRequestMessageProperty)property);
        }

        private static bool IsPreflight(HttpRequestMessageProperty httpRequest)
        {
            return httpRequest.Headers[OriginHeader] != null && !string.IsNullOrWhiteSpace(httpRequest.Headers[RequestMethodHeader]);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            _innerSelector = endpointDispatcher.DispatchRuntime.OperationSelector;
            endpointDispatcher.DispatchRuntime.OperationSelector = this;
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        public string SelectOperation(ref Message message)
        {
            object property;
            if (message.Properties.TryGetValue(HttpRequestMessageProperty.Name, out property))
            {
                var httpRequest = (HttpRequestMessageProperty)property;
                if (httpRequest.Method == "OPTIONS" && IsPreflight(httpRequest))
                {
                    httpRequest.Method = httpRequest.Headers[RequestMethodHeader].Trim().ToUpperInvariant();
                }
            }

            return _innerSelector.SelectOperation(ref message);
        }
    }
}
