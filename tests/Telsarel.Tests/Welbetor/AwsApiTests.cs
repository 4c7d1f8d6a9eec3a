/*
 * Runs the lambda REST API client against an in-process HttpListener that serves exactly two
 * requests: a GET answered with a JSON array and a POST answered with a JSON object. Each request
 * is recorded as its method, raw URL, x-api-key header and body, so the test checks both what the
 * client sends and how it deserializes bare JSON answers.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Telsarel.Services.Welbetor.Libraries.Aws;
using Xunit;

namespace Telsarel.Tests.Welbetor
{
    public class AwsApiTests
    {
        [Fact]
        public void W5_lambda_api_sends_the_api_key_and_reads_bare_answers()
        {
            // FreePort picks an unused port so the listener prefix does not clash with other
            // tests.
            var baseUrl = $"http://127.0.0.1:{LoopbackHttpServer.FreePort()}/";

            var requests = new List<string>();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(baseUrl);
                listener.Start();
                var server = Task.Run(() =>
                {
                    // The loop handles two requests and then ends, matching the Get and Post
                    // below; a missing call would leave the task blocked in GetContext.
                    for (var i = 0; i < 2; i++)
                    {
                        var context = listener.GetContext();
                        string body;
                        using (var reader = new StreamReader(context.Request.InputStream))
                        {
                            body = reader.ReadToEnd();
                        }
                        // requests is written on the server task and read on the test thread, so
                        // writes take the lock.
                        lock (requests)
                        {
                            requests.Add($"{context.Request.HttpMethod} {context.Request.RawUrl} key={context.Request.Headers["x-api-key"]} {body}");
                        }
                        var answer = Encoding.UTF8.GetBytes(context.Request.HttpMethod == "GET" ? "[{\"signature\":\"c2ln\"}]" : "{\"Id\":9}");
                        context.Response.ContentType = "application/json";
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                    }
                });

                var api = new Shift4LambdaRestApiBase();
                // The percent-escaped path must reach the server unchanged, as the RawUrl
                // assertion below checks.
                var signatures = api.Get<List<object>>(baseUrl + "abc%2Bd%3D");
                var created = api.Post<JObject>(baseUrl + "uploads", new { Label = "ticket-1" }, "key-1");
                // Waiting lets the server task finish recording the second request before the list
                // is read.
                server.Wait(5000);

                Assert.Equal("c2ln", (string)((JObject)signatures[0])["signature"]);
                Assert.Equal(9, (int)created["Id"]);
                // A Get with no key records an empty key and an empty body.
                Assert.Equal($"GET /abc%2Bd%3D key= ", requests[0]);
                Assert.Equal("POST /uploads key=key-1 {\"Label\":\"ticket-1\"}", requests[1]);
            }
        }
    }
}
