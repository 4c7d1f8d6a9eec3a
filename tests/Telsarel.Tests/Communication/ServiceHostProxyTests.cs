using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Telsarel.Communication.Endpoints;
using Telsarel.Communication.Hosting;
using Telsarel.Communication.Hosting.OperationContext;
using Telsarel.Communication.Hosting.Security;
using Xunit;

namespace Telsarel.Tests.Communication
{
    public interface IGreeter
    {
        string Greet(string name);
    }

    public class Greeter : IGreeter
    {
        public static readonly Guid KnownToken = new Guid("6d1c35e2-52c4-4a8e-9d0b-0f6a1b2c3d4e");

        [Authentication(nameof(IsCallerKnown))]
        public string Greet(string name)
        {
            return "Hello " + name;
        }

        public bool IsCallerKnown()
        {
            return BayonetOperationContext.Current.Request.GetAuthenticationToken() == KnownToken;
        }
    }

    public class ServiceHostProxyTests
    {
        [Fact]
        public async Task Proxy_calls_hosted_service_and_host_checks_authentication()
        {
            SigningCertificate.Install();
            var port = SigningCertificate.FreePort();
            var requestor = new RequestorEndpoint("127.0.0.1", port, new List<string> { "GREETER_CLIENT" }, "greeter client");
            var connected = new ManualResetEventSlim();
            requestor.ProxyConnected += (s, a) => connected.Set();
            requestor.Listen();
            var host = new ServiceHost<Greeter>(typeof(IGreeter), new List<Uri> { new Uri("tcp://127.0.0.1:" + port) }, null, "greeter", "1.0.0");
            try
            {
                host.Open();
                Assert.True(connected.Wait(30000), "the service host never connected");
                var greeter = new ServiceProxyFactory(requestor).CreateProxy<IGreeter>();

                BayonetOperationContext.SetRequestAuthenticationToken(Greeter.KnownToken);
                Assert.Equal("Hello Ann", greeter.Greet("Ann"));

                BayonetOperationContext.SetRequestAuthenticationToken(Guid.NewGuid());
                var refused = Assert.Throws<FaultException<ServiceFault>>(() => greeter.Greet("Bob"));
                Assert.Equal(FaultType.Authentication, refused.Detail.Type);
            }
            finally
            {
                host.Close();
                await Task.WhenAny(requestor.ShutdownAsync(), Task.Delay(10000));
            }
        }
    }
}
