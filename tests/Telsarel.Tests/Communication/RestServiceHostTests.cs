using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using Telsarel.Communication.Hosting.Rest;
using Xunit;

namespace Telsarel.Tests.Communication
{
    [DataContract]
    public class RestItem
    {
        [DataMember]
        public string Name { get; set; }
    }

    [ServiceContract]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class RestItemService
    {
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "items/{id}")]
        public RestItem PutItem(string id, RestItem item)
        {
            return new RestItem { Name = id + ":" + item.Name };
        }
    }

    public class RestServiceHostTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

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

        [Fact]
        public void Host_answers_overridden_put_gzipped_with_cors_headers_and_health()
        {
            var port = FreePort();
            var host = new RestServiceHost<RestItemService>("127.0.0.1", port, internalListeningPort: FreePort().ToString());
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
                    Assert.Equal("http://client.test", response.Headers["Access-Control-Allow-Origin"]);
                    Assert.Equal("{\"restItem\":{\"Name\":\"7:a\"}}", reader.ReadToEnd());
                }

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
    }
}
