using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Telsarel.Communication.Hosting.Rest
{
    /// <summary>
    /// Lets a client send any verb as a POST: the verb in the X-HTTP-Method-Override header replaces
    /// POST before the operation is selected.
    /// </summary>
    public class HttpMethodOverrideBehavior : IEndpointBehavior, IDispatchMessageInspector
    {
        public const string HttpMethodOverrideHeader = "X-HTTP-Method-Override";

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

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            object property;
            if (request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out property))
            {
                var httpRequest = (HttpRequestMessageProperty)property;
                var verb = httpRequest.Headers[HttpMethodOverrideHeader];

                // Only a POST is overridden; a GET that carries the header keeps its verb.
                if (!string.IsNullOrWhiteSpace(verb) && httpRequest.Method == "POST")
                {
                    httpRequest.Method = verb.Trim().ToUpperInvariant();
                }
            }

            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }
    }
}
