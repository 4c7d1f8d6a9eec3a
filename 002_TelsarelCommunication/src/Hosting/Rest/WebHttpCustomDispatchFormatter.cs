/*
 * Reply-only WCF formatter that turns a ByteResponse into a raw-body message and copies its
 * content type onto the HTTP response. DeserializeRequest always throws.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;


namespace Telsarel.Communication.Hosting.Rest
{
    internal class WebHttpCustomDispatchFormatter: System.ServiceModel.Dispatcher.IDispatchMessageFormatter
    {
        private readonly OperationDescription _operation;

        public WebHttpCustomDispatchFormatter(OperationDescription operation)
        {
            _operation = operation;
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            throw new NotSupportedException("This formatter should be used for reply only.");
        }

        /// <summary>
        /// result must be a ByteResponse: null throws NullReferenceException and any other type
        /// throws InvalidCastException. The Raw body-format property makes the web stack send the
        /// bytes as they are. The content type is set only when a web operation context exists.
        /// </summary>
        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            Message message = Message.CreateMessage(messageVersion, _operation.Messages[1].Action, new RawBodyWriter(((ByteResponse)result).Content));
            message.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Raw));
            if (WebOperationContext.Current != null)
            {
                WebOperationContext.Current.OutgoingResponse.ContentType = ((ByteResponse) result).ContentType;
            }
            return message;
        }
    }
}
