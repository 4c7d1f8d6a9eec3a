/*
 * Registered as an endpoint behavior, it adds itself to the dispatch runtime's message inspectors.
 * For each request, AfterReceiveRequest passes the HTTP request property on as correlation state,
 * and BeforeSendReply reads the Origin and Access-Control-Request-Headers from it to write the
 * three CORS headers onto the reply. Its other IEndpointBehavior members do nothing.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Telsarel.Communication.Hosting.Rest.Cors
{
    /// <summary>
    /// Adds the CORS response headers to every reply of the endpoint, pre-flight or not. The caller's
    /// Origin is allowed (any origin when none is sent), and so are the headers it asks for.
    /// </summary>
    public class CorsMessageInspector : IEndpointBehavior, IDispatchMessageInspector
    {
        public const string AllowedMethods = "GET, POST, PUT, PATCH, DELETE, OPTIONS";
        /// <summary>
        /// Sent only when the request names no headers of its own.
        /// </summary>
        public const string AllowedHeaders = "Content-Type, Accept, Authorization, X-HTTP-Method-Override, telsarel-rest-request-envelope-version, telsarel-rest-response-envelope-version";

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        /// <summary>
        /// Returns the request's HttpRequestMessageProperty (or null) as the correlation state.
        /// </summary>
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            object property;
            // Without the HTTP property the correlation state is null, and the reply gets "*" and
            // the default allowed headers.
            request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out property);
            return property;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            // A null reply has nothing to carry headers, so it is left as is.
            if (reply == null)
            {
                return;
            }

            var httpRequest = correlationState as HttpRequestMessageProperty;
            var origin = httpRequest?.Headers[CorsMethodOverrideBehavior.OriginHeader];
            var requestedHeaders = httpRequest?.Headers[CorsMethodOverrideBehavior.RequestHeadersHeader];

            object property;
            // An existing response property is reused so that status and headers the operation
            // already set survive; otherwise a new one is added.
            if (!reply.Properties.TryGetValue(HttpResponseMessageProperty.Name, out property))
            {
                property = new HttpResponseMessageProperty();
                reply.Properties.Add(HttpResponseMessageProperty.Name, property);
            }

            var headers = ((HttpResponseMessageProperty)property).Headers;
            headers["Access-Control-Allow-Origin"] = string.IsNullOrWhiteSpace(origin) ? "*" : origin;
            headers["Access-Control-Allow-Methods"] = AllowedMethods;
            // Requested headers are echoed back verbatim, not matched against AllowedHeaders; for
            // example, a request naming X-Custom is answered with X-Custom.
            headers["Access-Control-Allow-Headers"] = string.IsNullOrWhiteSpace(requestedHeaders) ? AllowedHeaders : requestedHeaders;
        }
    }
}
