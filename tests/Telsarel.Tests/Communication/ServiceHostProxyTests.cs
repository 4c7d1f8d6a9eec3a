/*
 * Runs a real ServiceHost of Greeter behind a requestor endpoint on loopback and calls it through
 * a proxy made for IGreeter. GreeterHostFixture is built once and shared by the tests in
 * ServiceHostProxyTests. Those tests check token authentication, answering a repeated call from
 * the cache, carrying a server error back to the caller, and the health status. Before each call,
 * a test sets the request's authentication token or anonymous flag on the current operation
 * context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Telsarel.Communication.Endpoints;
using Telsarel.Communication.Hosting;
using Telsarel.Communication.Hosting.Monitoring;
using Telsarel.Communication.Hosting.OperationContext;
using Telsarel.Communication.Hosting.Security;
using Telsarel.Libraries;
using Telsarel.Libraries.ServerErrors;
using Xunit;

namespace Telsarel.Tests.Communication
{
    public interface IGreeter
    {
        string Greet(string name);

        void Warn(string text);
    }

    public class Greeter : IGreeter
    {
        /// <summary>
        /// Only a request carrying this token passes IsCallerKnown, the check that Greet's
        /// authentication attribute names.
        /// </summary>
        public static readonly Guid KnownToken = new Guid("6d1c35e2-52c4-4a8e-9d0b-0f6a1b2c3d4e");

        /// <summary>
        /// Counts real executions of Greet and is updated with Interlocked. The cache test compares
        /// its value before and after two calls.
        /// </summary>
        public static int Calls;

        [Authentication(nameof(IsCallerKnown))]
        public string Greet(string name)
        {
            Interlocked.Increment(ref Calls);
            return "Hello " + name;
        }

        [Authentication(allowAnonymous: true)]
        public void Warn(string text)
        {
            // Records a server error with code 7 and the given text. The caller's test then
            // expects to find exactly this error in its own call context.
            CallContextManager.TrySetServerError(new ErrorCode { Component = Components.Welbetor, Code = 7 }, text);
        }

        public bool IsCallerKnown()
        {
            return BayonetOperationContext.Current.Request.GetAuthenticationToken() == KnownToken;
        }
    }

    /// <summary>
    /// A ServiceHost&lt;Greeter&gt; connected to a requestor endpoint on 127.0.0.1, and a proxy to it.
    /// </summary>
    public sealed class GreeterHostFixture : IDisposable
    {
        public readonly RequestorEndpoint Requestor;
        public readonly ServiceHost<Greeter> Host;
        public readonly IGreeter Greeter;

        public GreeterHostFixture()
        {
            SigningCertificate.Install();
            var port = LoopbackHttpServer.FreePort().ToString();
            Requestor = new RequestorEndpoint("127.0.0.1", port, new List<string> { "GREETER_CLIENT" }, "greeter client");
            var connected = new ManualResetEventSlim();
            Requestor.ProxyConnected += (s, a) => connected.Set();
            Requestor.Listen();
            // The host is opened after the requestor listens. The fixture waits for ProxyConnected
            // before creating the proxy, so no test calls a service that has not registered yet.
            Host = new ServiceHost<Greeter>(typeof(IGreeter), new List<Uri> { new Uri("tcp://127.0.0.1:" + port) }, null, "greeter", "1.0.0");
            Host.Open();
            if (!connected.Wait(30000))
            {
                throw new TimeoutException("The service host never connected.");
            }
            Greeter = new ServiceProxyFactory(Requestor).CreateProxy<IGreeter>();
        }

        public void Dispose()
        {
            // The host is closed first, then the requestor is shut down with its wait capped at
            // ten seconds.
            Host.Close();
            Task.WhenAny(Requestor.ShutdownAsync(), Task.Delay(10000)).Wait();
        }
    }

    public class ServiceHostProxyTests : IClassFixture<GreeterHostFixture>
    {
        private readonly GreeterHostFixture _hosted;

        public ServiceHostProxyTests(GreeterHostFixture hosted)
        {
            _hosted = hosted;
        }

        [Fact]
        public void Proxy_calls_hosted_service_and_host_checks_authentication()
        {
            // The known token passes. A fresh random GUID fails IsCallerKnown and comes back as a
            // FaultException carrying an Authentication fault.
            BayonetOperationContext.SetRequestAuthenticationToken(Greeter.KnownToken);
            Assert.Equal("Hello Ann", _hosted.Greeter.Greet("Ann"));

            BayonetOperationContext.SetRequestAuthenticationToken(Guid.NewGuid());
            var refused = Assert.Throws<FaultException<ServiceFault>>(() => _hosted.Greeter.Greet("Bob"));
            Assert.Equal(FaultType.Authentication, refused.Detail.Type);
        }

        [Fact]
        public void Proxy_answers_a_repeated_cacheable_call_from_the_cache()
        {
            // Bayonet:CacheTimeout:IGreeter.Greet is set in App.config.
            BayonetOperationContext.SetRequestAuthenticationToken(Greeter.KnownToken);
            var calls = Greeter.Calls;

            // Cy is used by no other test, so the first call cannot already be cached. The second
            // identical call must not reach Greeter, which makes Calls grow by exactly one.
            Assert.Equal("Hello Cy", _hosted.Greeter.Greet("Cy"));
            Assert.Equal("Hello Cy", _hosted.Greeter.Greet("Cy"));
            Assert.Equal(calls + 1, Greeter.Calls);
        }

        [Fact]
        public void Server_error_set_by_the_service_reaches_the_caller()
        {
            // Warn allows anonymous callers, so the request is marked anonymous instead of being
            // given a token.
            BayonetOperationContext.Current.Request.IsAnonymousRequest = true;
            _hosted.Greeter.Warn("low on paper");

            // Assert.Single requires exactly one server error in the caller's context after the
            // call.
            var error = Assert.Single(CallContextManager.TryGetServerErrors());
            Assert.Equal("low on paper", error.Message);
            Assert.Equal(7, error.ErrorCode.Code);
        }

        [Fact]
        public void Health_status_covers_the_connected_service()
        {
            // The status covers every proxy type of the process; other tests' proxies may be closed by now.
            var status = new HealthStatusService().GetHealthStatus();

            // Only components whose key starts with IGreeterClientProxy are kept and their
            // statuses flattened, so exactly one greeter proxy status must remain.
            var greeterStatus = Assert.Single(status.StatusPerComponent.Where(c => c.Key.StartsWith(nameof(IGreeter) + "ClientProxy")).SelectMany(c => c.Value));
            Assert.True(greeterStatus.IsFunctional);
        }
    }
}
