using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Telsarel.Communication.Hosting.Rest
{
    /// <summary>
    /// Reads the envelope versions a caller asks for from the request headers and keeps them in the
    /// request's message properties (under the header names), where DynamicDispatchFormatter finds
    /// them. A missing or unknown value means V1. The header value is the enum's number, so "1"
    /// asks for V2.
    /// </summary>
    public class MessageFormatInspector : IEndpointBehavior, IDispatchMessageInspector
    {
        public const string RequestEnvelopeVersionHeader = "telsarel-rest-request-envelope-version";
        public const string ResponseEnvelopeVersionHeader = "telsarel-rest-response-envelope-version";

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
            request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out property);
            var headers = (property as HttpRequestMessageProperty)?.Headers;

            request.Properties[RequestEnvelopeVersionHeader] = ParseVersion(headers?[RequestEnvelopeVersionHeader], RequestEnvelopeVersion.V1);
            request.Properties[ResponseEnvelopeVersionHeader] = ParseVersion(headers?[ResponseEnvelopeVersionHeader], ResponseEnvelopeVersion.V1);
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }

        private static TVersion ParseVersion<TVersion>(string value, TVersion defaultVersion)
        {
            int number;
            if (int.TryParse(value, out number) && Enum.IsDefined(typeof(TVersion), number))
            {
                return (TVersion)Enum.ToObject(typeof(TVersion), number);
            }

            return defaultVersion;
        }
    }
}
