/*
 * Tests the REST client base class against a loopback HTTP server that records each request. All
 * calls leave as GET or POST, and the intended verb travels in the X-HTTP-Method-Override header.
 * A token other than Guid.Empty goes into the Authorization header. An envelope name selects the
 * JSON property holding the result.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Telsarel.Libraries.Rest;
using Telsarel.Libraries.Utilities;
using Xunit;

namespace Telsarel.Tests.Libraries
{
    public class RestApiTests
    {
        public class Order { public int Id { get; set; } public string Name { get; set; } }

        [Fact]
        public void Get_sends_token_and_override_header_and_unwraps_the_envelope()
        {
            using (var server = new LoopbackHttpServer(r => (200, "{\"order\":{\"Id\":7,\"Name\":\"x\"}}")))
            {
                var token = Guid.NewGuid();
                // The name "order" tells the client to read the object from inside the wrapping
                // property rather than from the top level.
                var order = new Shift4RestApiBase().Get<Order>(server.Url + "orders/7", token, "order", new List<Tuple<string, string>> { Tuple.Create("X-Trace", "t1") });

                Assert.Equal(7, order.Id);
                var request = server.Requests[0];
                Assert.Equal("GET", request.Method);
                Assert.Equal("/orders/7", request.Path);
                Assert.Equal("GET", request.Headers["X-HTTP-Method-Override"]);
                Assert.Equal($"Token token=\"{token}\"", request.Headers["Authorization"]);
                Assert.Equal("t1", request.Headers["X-Trace"]);
            }
        }

        [Theory]
        [InlineData("POST", null)]
        [InlineData("PUT", "PUT")]
        [InlineData("PATCH", "PATCH")]
        public void Post_Put_Patch_go_out_as_POST_with_the_verb_in_the_override_header(string verb, string overrideHeader)
        {
            using (var server = new LoopbackHttpServer(r => (200, "{\"Id\":3,\"Name\":\"saved\"}")))
            {
                var api = new Shift4RestApiBase { UseCamelCasePropertyNamesInBody = true };
                var source = new Order { Id = 3, Name = "n" };
                var result = verb == "POST" ? api.Post<Order>(server.Url, Guid.Empty, source, null)
                    : verb == "PUT" ? api.Put<Order>(server.Url, Guid.Empty, source, null)
                    : api.Patch<Order>(server.Url, Guid.Empty, source, null);

                Assert.Equal("saved", result.Name);
                var request = server.Requests[0];
                Assert.Equal("POST", request.Method);
                // POST sends no override header while PUT and PATCH send their verb.
                // UseCamelCasePropertyNamesInBody makes the body use camel-cased names.
                Assert.Equal(overrideHeader, request.Headers["X-HTTP-Method-Override"]);
                // Guid.Empty as the token means no Authorization header is sent at all.
                Assert.Null(request.Headers["Authorization"]);
                Assert.Equal("{\"id\":3,\"name\":\"n\"}", request.Body);
            }
        }

        [Fact]
        public void Delete_posts_no_body_and_empty_replies_give_default()
        {
            using (var server = new LoopbackHttpServer(r => (200, "")))
            {
                var api = new Shift4RestApiBase();
                api.Delete(server.Url + "orders/1", Guid.NewGuid());
                // An empty reply yields the default (null), even when an envelope name is given.
                Assert.Null(api.Post<Order>(server.Url, Guid.Empty, new Order(), "order"));

                Assert.Equal("DELETE", server.Requests[0].Headers["X-HTTP-Method-Override"]);
                Assert.Equal("", server.Requests[0].Body);
            }
        }

        [Fact]
        public void Http_errors_and_bad_headers_surface_as_exceptions_callers_can_read()
        {
            using (var server = new LoopbackHttpServer(r => (404, "{}")))
            {
                var api = new Shift4RestApiBase();
                var notFound = Assert.Throws<Exception>(() => api.Get<Order>(server.Url, Guid.Empty, null));
                // Error statuses surface as a plain Exception that HasHttpStatusCode can inspect,
                // for GET and PUT alike.
                Assert.True(notFound.HasHttpStatusCode(HttpStatusCode.NotFound));
                Assert.True(Assert.Throws<Exception>(() => api.Put<Order>(server.Url, Guid.Empty, new Order(), null)).HasHttpStatusCode(HttpStatusCode.NotFound));

                var badHeader = Assert.Throws<Exception>(() => api.Get<Order>(server.Url, Guid.Empty, null, new List<Tuple<string, string>> { Tuple.Create("", "v") }));
                // An empty header name fails inside the client and comes out wrapped, with the
                // ArgumentException kept as the inner exception.
                Assert.IsType<ArgumentException>(badHeader.InnerException);
            }
        }

        [Fact]
        public void GetQueryString_joins_parameters()
        {
            // The string starts with a question mark, and every pair, including the last, is
            // followed by an ampersand.
            Assert.Equal("?a=1&b=2&", new Shift4RestApiBase().GetQueryString(new Dictionary<string, string> { { "a", "1" }, { "b", "2" } }));
        }
    }
}
