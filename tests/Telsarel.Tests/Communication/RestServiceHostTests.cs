/*
 * Exercises the REST hosting stack in two ways. An end-to-end test opens a RestServiceHost for
 * RestItemService on loopback and sends real HTTP requests. Unit tests drive single pieces
 * directly: the method-override behaviors that change the verb the operation selector sees, the
 * gzip inspector and encoder, the CORS inspector, and the Newtonsoft JSON reply formatter. The
 * unit tests build WCF messages by hand and attach an HttpRequestMessageProperty, which is where
 * those pieces read the HTTP verb and headers from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text;
using Telsarel.Communication.Hosting.Rest;
using Telsarel.Communication.Hosting.Rest.Cors;
using Telsarel.Communication.Hosting.Rest.GzipCompression;
using Xunit;

namespace Telsarel.Tests.Communication
{
    [DataContract]
    public class RestItem
    {
        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>
    /// One instance serves every call. Operations are bound by URI template and HTTP verb, so a PUT
    /// to items/7 reaches PutItem with id 7.
    /// </summary>
    [ServiceContract]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class RestItemService
    {
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "items/{id}")]
        public RestItem PutItem(string id, RestItem item)
        {
            // The reply joins the path id and the body's name, so a body named a sent to items/7
            // returns 7:a, showing both parts were bound.
            return new RestItem { Name = id + ":" + item.Name };
        }

        [OperationContract]
        [WebGet(UriTemplate = "names")]
        public List<string> GetNames()
        {
            return new List<string> { "a" };
        }
    }

    public class RestServiceHostTests
    {
        /// <summary>
        /// HttpWebRequest throws WebException for error statuses. Returning the attached response
        /// lets a test assert on the status code instead of failing inside the call. Errors with no
        /// response, such as a refused connection, still throw.
        /// </summary>
        private static HttpWebResponse Send(HttpWebRequest request)
        {
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return (HttpWebResponse)ex.Response;
            }
        }

        /// <summary>
        /// Headers come as name and value pairs, so an even count is expected. A pair whose value
        /// is null is skipped, which lets a theory case leave a header out entirely.
        /// </summary>
        private static Message WithHttpRequest(Message message, string method, params string[] headers)
        {
            var request = new HttpRequestMessageProperty { Method = method };
            for (int i = 0; i < headers.Length; i += 2)
            {
                if (headers[i + 1] != null)
                {
                    request.Headers[headers[i]] = headers[i + 1];
                }
            }
            // The property is stored under its well-known name, where WCF components look up an
            // HTTP request's verb and headers.
            message.Properties[HttpRequestMessageProperty.Name] = request;
            return message;
        }

        private static MessageEncoder Encoder()
        {
            // Tests write replies through this gzip-wrapped web encoder, so whether the bytes come
            // out compressed depends on what an inspector set on the message.
            return new GZipMessageEncodingBindingElement(new WebMessageEncodingBindingElement()).CreateMessageEncoderFactory().Encoder;
        }

        private static Message JsonMessage(string json)
        {
            // Reads the UTF-8 JSON as a message with the JSON content type. 1024 is the maximum
            // header size passed to ReadMessage.
            return Encoder().ReadMessage(new MemoryStream(Encoding.UTF8.GetBytes(json)), 1024, "application/json");
        }

        [Fact]
        public void Host_answers_overridden_put_gzipped_with_cors_headers_preflight_and_health()
        {
            SigningCertificate.Install();
            var port = LoopbackHttpServer.FreePort();
            // The public port and the internal listening port each come from a separate FreePort
            // call.
            var host = new RestServiceHost<RestItemService>("127.0.0.1", port, internalListeningPort: LoopbackHttpServer.FreePort().ToString());
            host.Open();
            try
            {
                // A PUT sent as POST, as Shift4RestApiBase sends it, asking for the V2 envelopes.
                var request = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{port}/items/7");
                request.Method = "POST";
                request.ContentType = "application/json";
                request.Headers.Add("X-HTTP-Method-Override", "PUT");
                request.Headers.Add("Origin", "http://client.test");
                request.Headers.Add("Accept-Encoding", "gzip");
                request.Headers.Add("telsarel-rest-request-envelope-version", "1");
                request.Headers.Add("telsarel-rest-response-envelope-version", "1");
                var body = Encoding.UTF8.GetBytes("{\"Name\":\"a\"}");
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }

                using (var response = Send(request))
                using (var reader = new StreamReader(new GZipStream(response.GetResponseStream(), CompressionMode.Decompress)))
                {
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    Assert.Equal("gzip", response.Headers["Content-Encoding"]);
                    // The allowed origin echoes the request's Origin header rather than a
                    // wildcard.
                    Assert.Equal("http://client.test", response.Headers["Access-Control-Allow-Origin"]);
                    Assert.Equal("{\"restItem\":{\"Name\":\"7:a\"}}", reader.ReadToEnd());
                }

                // The pre-flight has no body: running PutItem would fail on the null item.
                var preflight = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{port}/items/7");
                preflight.Method = "OPTIONS";
                preflight.Headers.Add("Origin", "http://client.test");
                // As the override theory below shows, this header sets the verb the operation is
                // chosen by, so the pre-flight is matched against the PUT route of items/7.
                preflight.Headers.Add("Access-Control-Request-Method", "PUT");
                using (var response = Send(preflight))
                {
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    Assert.Equal("http://client.test", response.Headers["Access-Control-Allow-Origin"]);
                }

                // health/status is not an operation of RestItemService, so a 200 here shows the
                // host answers it by itself.
                var health = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{port}/health/status");
                using (var response = Send(health))
                {
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                }
            }
            finally
            {
                host.Close();
            }
        }

        /// <summary>
        /// Records the HTTP verb the message carries at the moment of selection, so a test sees
        /// what the override behaviors changed. The empty operation name it returns is not used by
        /// the test.
        /// </summary>
        private class RecordingSelector : IDispatchOperationSelector
        {
            public string Method;

            public string SelectOperation(ref Message message)
            {
                Method = ((HttpRequestMessageProperty)message.Properties[HttpRequestMessageProperty.Name]).Method;
                return "";
            }
        }

        /// <summary>
        /// Cases: a POST takes the override header's value upper-cased, so put becomes PUT. A GET
        /// ignores the override. An OPTIONS takes Access-Control-Request-Method, here DELETE. An
        /// OPTIONS with an unrelated header keeps its own verb.
        /// </summary>
        [Theory]
        [InlineData("POST", "X-HTTP-Method-Override", "put", "PUT")]
        [InlineData("GET", "X-HTTP-Method-Override", "PUT", "GET")]
        [InlineData("OPTIONS", "Access-Control-Request-Method", "DELETE", "DELETE")]
        [InlineData("OPTIONS", "X-Other", "DELETE", "OPTIONS")]
        public void Overrides_set_the_verb_the_operation_is_selected_by(string method, string header, string value, string expected)
        {
            var dispatcher = new EndpointDispatcher(new EndpointAddress("http://127.0.0.1/"), "C", "urn:c");
            var selector = new RecordingSelector();
            dispatcher.DispatchRuntime.OperationSelector = selector;
            // The behaviors are applied after the recording selector is installed, and the
            // selector is read back from the runtime afterwards. The call therefore goes through
            // whatever the behaviors placed in front of the recorder.
            new HttpMethodOverrideBehavior().ApplyDispatchBehavior(null, dispatcher);
            new CorsMethodOverrideBehavior().ApplyDispatchBehavior(null, dispatcher);

            // Origin is sent in every case, so the OPTIONS cases look like browser CORS requests.
            var message = WithHttpRequest(Message.CreateMessage(MessageVersion.None, null), method, "Origin", "http://client.test", header, value);
            dispatcher.DispatchRuntime.OperationSelector.SelectOperation(ref message);

            Assert.Equal(expected, selector.Method);
        }

        /// <summary>
        /// With gzip, deflate the reply must come out gzip-compressed. With no Accept-Encoding it
        /// must come out as plain JSON.
        /// </summary>
        [Theory]
        [InlineData("gzip, deflate", true)]
        [InlineData(null, false)]
        public void Replies_are_gzipped_when_the_caller_accepts_gzip(string acceptEncoding, bool gzipped)
        {
            var inspector = new GZipMessageInspector();
            var request = WithHttpRequest(Message.CreateMessage(MessageVersion.None, null), "GET", "Accept-Encoding", acceptEncoding);
            // The returned object is the correlation state handed to BeforeSendReply. It is how
            // the inspector carries what it learned from the request over to the reply.
            var state = inspector.AfterReceiveRequest(ref request, null, null);
            var reply = JsonMessage("{\"Name\":\"a\"}");
            inspector.BeforeSendReply(ref reply, state);

            var stream = new MemoryStream();
            Encoder().WriteMessage(reply, stream);

            var written = new MemoryStream(stream.ToArray());
            // The bytes are read through GZipStream only in the compressed case, so a wrong choice
            // either way fails to produce the original JSON.
            var text = new StreamReader(gzipped ? (Stream)new GZipStream(written, CompressionMode.Decompress) : written).ReadToEnd();
            Assert.Equal("{\"Name\":\"a\"}", text);
        }

        /// <summary>
        /// When the request has an Origin and requested headers, both are echoed back. When it has
        /// neither, the origin is * and the allowed headers fall back to AllowedHeaders.
        /// AllowedMethods is expected in both cases.
        /// </summary>
        [Theory]
        [InlineData("http://client.test", "X-Custom", "http://client.test", "X-Custom")]
        [InlineData(null, null, "*", CorsMessageInspector.AllowedHeaders)]
        public void Cors_inspector_allows_the_callers_origin_and_headers(string origin, string requestedHeaders, string allowedOrigin, string allowedHeaders)
        {
            var inspector = new CorsMessageInspector();
            var request = WithHttpRequest(Message.CreateMessage(MessageVersion.None, null), "GET", "Origin", origin, "Access-Control-Request-Headers", requestedHeaders);
            var state = inspector.AfterReceiveRequest(ref request, null, null);
            var reply = Message.CreateMessage(MessageVersion.None, null);
            inspector.BeforeSendReply(ref reply, state);

            // The cast expects the inspector to have put an HttpResponseMessageProperty on the
            // reply, and the CORS headers are read from it.
            var headers = ((HttpResponseMessageProperty)reply.Properties[HttpResponseMessageProperty.Name]).Headers;
            Assert.Equal(allowedOrigin, headers["Access-Control-Allow-Origin"]);
            Assert.Equal(allowedHeaders, headers["Access-Control-Allow-Headers"]);
            Assert.Equal(CorsMessageInspector.AllowedMethods, headers["Access-Control-Allow-Methods"]);
        }

        [Fact]
        public void V2_reply_wraps_the_result_in_the_camel_cased_element_type_name()
        {
            var contract = ContractDescription.GetContract(typeof(RestItemService));
            var formatter = new NewtonsoftJsonDispatchFormatter(contract.Operations.Find("GetNames"), null, false);

            // The List<string> result is wrapped under the camel-cased element type name string,
            // not the list type, so the expected output is {"string":["a"]}.
            var reply = formatter.SerializeReply(MessageVersion.None, new object[0], new List<string> { "a" });
            var stream = new MemoryStream();
            Encoder().WriteMessage(reply, stream);

            Assert.Equal("{\"string\":[\"a\"]}", Encoding.UTF8.GetString(stream.ToArray()));
        }
    }
}
