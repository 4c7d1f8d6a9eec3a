using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Telsarel.Communication.Hosting.Rest
{
    /// <summary>
    /// The V2 envelope formatter, one instance per direction (isRequest). A V2 request body is the
    /// bare JSON of the one body parameter (an object of parameter names when there are more); URI
    /// template values fill the other parameters. A V2 reply wraps the result in an object whose
    /// one property is named after the camel-cased return type, or its element type for a
    /// collection: a Task gives {"task":{...}}, a List&lt;string&gt; gives {"string":[...]}.
    /// </summary>
    public class NewtonsoftJsonDispatchFormatter : IDispatchMessageFormatter
    {
        private const string UriTemplateMatchResultsPropertyName = "UriTemplateMatchResults";

        private readonly OperationDescription _operation;
        private readonly ServiceEndpoint _endpoint;
        private readonly bool _isRequest;
        private readonly QueryStringConverter _queryStringConverter = new QueryStringConverter();

        public NewtonsoftJsonDispatchFormatter(OperationDescription operation, ServiceEndpoint endpoint, bool isRequest)
        {
            _operation = operation;
            _endpoint = endpoint;
            _isRequest = isRequest;
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            if (!_isRequest)
            {
                throw new NotSupportedException("This formatter is used for replies only.");
            }

            var parts = _operation.Messages[0].Body.Parts;

            var boundVariables = MatchUriTemplate(message)?.BoundVariables;

            var bodyParts = new List<int>();
            for (int i = 0; i < parts.Count; i++)
            {
                var value = boundVariables?[parts[i].Name];
                if (value != null)
                {
                    parameters[i] = _queryStringConverter.ConvertStringToValue(value, parts[i].Type);
                }
                else
                {
                    bodyParts.Add(i);
                }
            }

            if (bodyParts.Count == 0 || message.IsEmpty)
            {
                return;
            }

            var json = ReadBody(message);
            if (string.IsNullOrWhiteSpace(json))
            {
                return;
            }

            if (bodyParts.Count == 1)
            {
                parameters[bodyParts[0]] = JsonConvert.DeserializeObject(json, parts[bodyParts[0]].Type);
                return;
            }

            var body = JObject.Parse(json);
            foreach (var i in bodyParts)
            {
                parameters[i] = body[parts[i].Name]?.ToObject(parts[i].Type);
            }
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            if (_isRequest)
            {
                throw new NotSupportedException("This formatter is used for requests only.");
            }

            var reply = _operation.Messages.Count > 1 ? _operation.Messages[1] : null;
            if (reply?.Body.ReturnValue == null || reply.Body.ReturnValue.Type == typeof(void))
            {
                return Message.CreateMessage(messageVersion, reply?.Action);
            }

            var envelope = new JObject
            {
                [GetEnvelopeName(reply.Body.ReturnValue.Type)] = result == null ? JValue.CreateNull() : JToken.FromObject(result)
            };

            // The text goes back through the JSON reader, so the web encoder writes it as a JSON body.
            var body = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(envelope.ToString(Newtonsoft.Json.Formatting.None)), XmlDictionaryReaderQuotas.Max);
            var message = Message.CreateMessage(messageVersion, reply.Action, body);
            message.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
            var httpResponse = new HttpResponseMessageProperty();
            httpResponse.Headers[HttpResponseHeader.ContentType] = "application/json; charset=utf-8";
            message.Properties.Add(HttpResponseMessageProperty.Name, httpResponse);
            return message;
        }

        /// <summary>
        /// The web operation selector leaves its match in the message properties; where it does not
        /// (Mono's), the operation's UriTemplate is matched against the request address here.
        /// </summary>
        private UriTemplateMatch MatchUriTemplate(Message message)
        {
            object match;
            if (message.Properties.TryGetValue(UriTemplateMatchResultsPropertyName, out match))
            {
                return match as UriTemplateMatch;
            }

            var template = _operation.Behaviors.Find<WebGetAttribute>()?.UriTemplate ?? _operation.Behaviors.Find<WebInvokeAttribute>()?.UriTemplate;
            var address = message.Headers.To ?? message.Properties.Via;
            if (template == null || address == null || _endpoint == null)
            {
                return null;
            }

            return new UriTemplate(template).Match(_endpoint.Address.Uri, address);
        }

        /// <summary>
        /// The web encoder hands a JSON body over as its XML mapping, which the JSON writer turns
        /// back into text; a body of another content type arrives as Raw bytes.
        /// </summary>
        private static string ReadBody(Message message)
        {
            object format;
            message.Properties.TryGetValue(WebBodyFormatMessageProperty.Name, out format);

            using (var reader = message.GetReaderAtBodyContents())
            {
                if ((format as WebBodyFormatMessageProperty)?.Format == WebContentFormat.Raw)
                {
                    reader.ReadStartElement("Binary");
                    return Encoding.UTF8.GetString(reader.ReadContentAsBase64());
                }

                using (var stream = new MemoryStream())
                {
                    using (var writer = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, false))
                    {
                        writer.WriteNode(reader, true);
                    }
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
        }

        private static string GetEnvelopeName(Type type)
        {
            if (type != typeof(string))
            {
                var enumerable = new[] { type }.Concat(type.GetInterfaces())
                    .FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>));
                if (enumerable != null)
                {
                    type = enumerable.GetGenericArguments()[0];
                }
            }

            var name = type.Name;
            var tick = name.IndexOf('`');
            if (tick >= 0)
            {
                name = name.Substring(0, tick);
            }
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }
    }
}
