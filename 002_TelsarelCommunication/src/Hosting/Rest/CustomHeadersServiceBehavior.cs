/*
 * Registers one shared instance as a dispatch message inspector on every endpoint of every channel
 * dispatcher when the host applies service behaviors. Requests pass through untouched. On each
 * outgoing reply, every configured header is copied into the reply's HTTP response property, which
 * is created first when absent.
 */
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Telsarel.Communication.Hosting.Rest
{
    /// <summary>
    /// Adds the headers of Settings.RequiredHttpResponseHeaders (security headers such as HSTS or
    /// X-Content-Type-Options) to every reply of every endpoint of the service.
    /// </summary>
    public class CustomHeadersServiceBehavior : IServiceBehavior, IDispatchMessageInspector
    {
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
            {
                foreach (EndpointDispatcher endpointDispatcher in channelDispatcher.Endpoints)
                {
                    // The class has no fields, so using one instance for all endpoints shares
                    // nothing between calls.
                    endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
                }
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // BeforeSendReply ignores its correlation state, so nothing needs to be carried over.
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            // With no reply or no configured headers, the reply is left exactly as it is and no
            // response property gets added.
            if (reply == null || Settings.RequiredHttpResponseHeaders.Count == 0)
            {
                return;
            }

            object property;
            // A response property attached earlier, for example by a formatter, is reused so that
            // its status code and headers are kept.
            if (!reply.Properties.TryGetValue(HttpResponseMessageProperty.Name, out property))
            {
                property = new HttpResponseMessageProperty();
                reply.Properties.Add(HttpResponseMessageProperty.Name, property);
            }

            // Assigning through the indexer overwrites a header of the same name, so configured
            // values win over ones the operation set.
            foreach (var header in Settings.RequiredHttpResponseHeaders)
            {
                ((HttpResponseMessageProperty)property).Headers[header.Key] = header.Value;
            }
        }
    }
}
