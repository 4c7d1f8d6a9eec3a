using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Telsarel.Communication.Hosting.Rest
{
    /// <summary>
    /// Lets a client send any verb as a POST: the verb in the X-HTTP-Method-Override header replaces
    /// POST before the endpoint's operation selector (the web one) picks the operation.
    /// </summary>
    public class HttpMethodOverrideBehavior : IEndpointBehavior, IDispatchOperationSelector
    {
        public const string HttpMethodOverrideHeader = "X-HTTP-Method-Override";

        private IDispatchOperationSelector _innerSelector;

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
                var verb = httpRequest.Headers[HttpMethodOverrideHeader];

                // Only a POST is overridden; a GET that carries the header keeps its verb.
                if (!string.IsNullOrWhiteSpace(verb) && httpRequest.Method == "POST")
                {
                    httpRequest.Method = verb.Trim().ToUpperInvariant();
                }
            }

            return _innerSelector.SelectOperation(ref message);
        }
    }
}
