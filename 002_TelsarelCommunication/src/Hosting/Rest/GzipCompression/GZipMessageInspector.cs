/*
 * The endpoint behavior registers its own instance as a dispatch message inspector. For each
 * request it checks Accept-Encoding and returns the answer as the correlation state. WCF hands
 * that state back to BeforeSendReply for the matching reply. Only a true answer sets
 * Content-Encoding on the response.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Telsarel.Communication.Hosting.Rest.GzipCompression
{
    /// <summary>
    /// Marks the reply with Content-Encoding: gzip when the request's Accept-Encoding allows gzip.
    /// GZipMessageEncoder compresses the replies that carry that header.
    /// </summary>
    public class GZipMessageInspector : IEndpointBehavior, IDispatchMessageInspector
    {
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
        /// Returns true as the correlation state when the caller accepts gzip.
        /// </summary>
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            object property;
            // Without an HTTP request property the answer is false, so the reply is not marked.
            if (request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out property))
            {
                var acceptEncoding = ((HttpRequestMessageProperty)property).Headers["Accept-Encoding"];
                // This is a case-insensitive substring test, so "GZip, deflate" and "x-gzip" both
                // count. Weights are not parsed, so "gzip;q=0" also yields true.
                return acceptEncoding != null && acceptEncoding.ToLowerInvariant().Contains("gzip");
            }

            return false;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            // The state arrives boxed, so its type is checked before unboxing. A null reply or any
            // value other than true leaves the reply unchanged.
            if (reply == null || !(correlationState is bool) || !(bool)correlationState)
            {
                return;
            }

            object property;
            // An existing response property is reused so that its status and other headers
            // survive.
            if (!reply.Properties.TryGetValue(HttpResponseMessageProperty.Name, out property))
            {
                property = new HttpResponseMessageProperty();
                reply.Properties.Add(HttpResponseMessageProperty.Name, property);
            }

            ((HttpResponseMessageProperty)property).Headers["Content-Encoding"] = "gzip";
        }
    }
}
