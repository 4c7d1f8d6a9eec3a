/*
 * Carries a service operation's response status and HTTP headers across the message boundary. The
 * service side fills Status and Headers and calls ToMessageHeaders to flatten them into tagged
 * strings. The receiving side rebuilds the object with the list constructor and calls
 * SetWebOperationContextStatus to apply them to the current web response. When no status was set,
 * a fault message picks the HTTP status through its ServiceFault type.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel.Web;
using Telsarel.Communication.Messaging.Serializers;

namespace Telsarel.Communication.Hosting.OperationContext
{
    /// <summary>
    /// The response half of the operation context: the status and HTTP headers a service operation
    /// sets. They travel back as "HTTP_RESPONSE:" message headers, and the REST proxy puts them on
    /// the outgoing web response.
    /// </summary>
    [Serializable]
    public class OperationResponse
    {
        private const string STATUS_TAG = HostingHeaders.HTTP_RESPONSE_HEADER_PREFIX + HostingHeaders.HTTP_RESPONSE_HEADER_STATUS_KEY;
        private const string HEADERS_TAG = HostingHeaders.HTTP_RESPONSE_HEADER_PREFIX + HostingHeaders.HTTP_RESPONSE_HEADER_HEADERS_KEY;

        public ResponseStatus? Status { get; set; }

        public Dictionary<string, string> Headers { get; private set; }

        public OperationResponse()
        {
            Headers = new Dictionary<string, string>();
        }

        /// <summary>
        /// Reads back what ToMessageHeaders wrote into a response message's headers.
        /// </summary>
        public OperationResponse(List<string> messageHeaders) : this()
        {
            // A null list reads as empty and null entries are skipped, so the result then has no
            // status and no headers.
            foreach (var header in messageHeaders ?? new List<string>())
            {
                if (header == null)
                {
                    continue;
                }

                // The status tag only counts when the separator directly follows it. A value that
                // Enum.TryParse rejects leaves Status unset, and a later valid status header
                // replaces an earlier one.
                if (header.StartsWith(STATUS_TAG + Communication.Messaging.Message.TAG_VALUE_SEPARATOR))
                {
                    ResponseStatus status;
                    if (Enum.TryParse(Communication.Messaging.Message.ExtractFromHeaderValueString(STATUS_TAG, header), out status))
                    {
                        Status = status;
                    }
                }
                else if (header.StartsWith(HEADERS_TAG))
                {
                    // The header name is the text up to the first separator and the value is what
                    // follows it, so a value may itself contain the separator. An entry with no
                    // separator, or with an empty name (separator at index 0), is dropped, and a
                    // repeated name keeps its last value.
                    var nameAndValue = header.Substring(HEADERS_TAG.Length);
                    var separator = nameAndValue.IndexOf(Communication.Messaging.Message.TAG_VALUE_SEPARATOR, StringComparison.Ordinal);
                    if (separator > 0)
                    {
                        Headers[nameAndValue.Substring(0, separator)] = nameAndValue.Substring(separator + 1);
                    }
                }
            }
        }

        public IEnumerable<string> ToMessageHeaders()
        {
            var messageHeaders = new List<string>();
            if (Status.HasValue)
            {
                // The status is written by its enum name, which is what the list constructor
                // parses back.
                messageHeaders.Add(STATUS_TAG + Communication.Messaging.Message.TAG_VALUE_SEPARATOR + Status.Value);
            }

            foreach (var header in Headers)
            {
                messageHeaders.Add(HEADERS_TAG + header.Key + Communication.Messaging.Message.TAG_VALUE_SEPARATOR + header.Value);
            }

            return messageHeaders;
        }

        /// <summary>
        /// Without a set status, a fault response sets the HTTP status of its ServiceFault type.
        /// Outside a web context nothing is done.
        /// </summary>
        public void SetWebOperationContextStatus(Communication.Messaging.Message response)
        {
            if (WebOperationContext.Current == null)
            {
                return;
            }

            var outgoingResponse = WebOperationContext.Current.OutgoingResponse;
            if (Status.HasValue)
            {
                // The ResponseStatus name is parsed as an HttpStatusCode name, so each status set
                // here needs a same-named HttpStatusCode member or Enum.Parse throws.
                outgoingResponse.StatusCode = (HttpStatusCode)Enum.Parse(typeof(HttpStatusCode), Status.Value.ToString());
            }
            else if (response != null && response.IsFault)
            {
                // A fault with no content maps through FaultType.Unknown to 500 Internal Server
                // Error.
                var fault = response.Content == null ? null : new DefaultSerializer().Deserialize<ServiceFault>(response.Content);
                outgoingResponse.StatusCode = ToHttpStatusCode(fault?.Type ?? FaultType.Unknown);
            }

            // Headers are copied whether or not a status was set, overwriting any header of the
            // same name already on the web response.
            foreach (var header in Headers)
            {
                outgoingResponse.Headers[header.Key] = header.Value;
            }
        }

        private static HttpStatusCode ToHttpStatusCode(FaultType faultType)
        {
            switch (faultType)
            {
                case FaultType.Argument:
                    return HttpStatusCode.BadRequest;
                case FaultType.Authentication:
                    return HttpStatusCode.Unauthorized;
                case FaultType.Access:
                    return HttpStatusCode.Forbidden;
                case FaultType.NotFound:
                    return HttpStatusCode.NotFound;
                case FaultType.Conflict:
                    return HttpStatusCode.Conflict;
                case FaultType.UnprocessableEntity:
                    // 422 is cast from its number; every fault type not listed, Unknown included,
                    // falls to 500 below.
                    return (HttpStatusCode)422;
                default:
                    return HttpStatusCode.InternalServerError;
            }
        }
    }
}
