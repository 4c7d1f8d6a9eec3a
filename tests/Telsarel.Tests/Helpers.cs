using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Xunit;

// Settings, the log4net repository and the call context are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Telsarel.Tests
{
    internal static class TestSetup
    {
        // Mono loads appSettings lazily and without a lock: load it once before any test starts threads. In a test
        // AppDomain, Mono's System.Web looks up its encoder in web config and so hides appSettings: set the encoder here.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void LoadAppSettings()
        {
            System.Configuration.ConfigurationManager.AppSettings.Get(0);
            System.Web.Util.HttpEncoder.Current = new System.Web.Util.HttpEncoder();
            // Once AngleSharp (HtmlSanitizer) registers the code-page provider, Encoding.GetEncoding(0) calls kernel32,
            // which fails on Mono (log4net's FileAppender asks for it): answer code page 0 first.
            if (Type.GetType("Mono.Runtime") != null) { System.Text.Encoding.RegisterProvider(new AnsiCodePage(System.Text.Encoding.Default)); }
        }

        private sealed class AnsiCodePage : System.Text.EncodingProvider
        {
            private readonly System.Text.Encoding _ansi;
            public AnsiCodePage(System.Text.Encoding ansi) { _ansi = ansi; }
            public override System.Text.Encoding GetEncoding(int codepage) => codepage == 0 ? _ansi : null;
            public override System.Text.Encoding GetEncoding(string name) => null;
        }
    }

    /// <summary>Test helper: an HTTP server on 127.0.0.1 (free port) that records requests and answers with the handler's reply.</summary>
    public sealed class LoopbackHttpServer : IDisposable
    {
        public sealed class Request { public string Method, Path, Body; public NameValueCollection Headers; }

        private readonly HttpListener _listener = new HttpListener();
        public readonly List<Request> Requests = new List<Request>();
        public string Url { get; }

        public LoopbackHttpServer(Func<Request, (int status, string body)> handler)
        {
            Url = $"http://127.0.0.1:{FreePort()}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new System.Threading.Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = _listener.GetContext(); } catch { return; }
                    var req = new Request { Method = ctx.Request.HttpMethod, Path = ctx.Request.Url.AbsolutePath, Headers = ctx.Request.Headers, Body = new StreamReader(ctx.Request.InputStream).ReadToEnd() };
                    lock (Requests) { Requests.Add(req); }
                    var (status, body) = handler(req);
                    var bytes = System.Text.Encoding.UTF8.GetBytes(body ?? "");
                    ctx.Response.StatusCode = status;
                    ctx.Response.KeepAlive = false;
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose() { _listener.Close(); }
    }

    /// <summary>Test helper: a machine-store RSA key container, as the installer creates one, removed on dispose.</summary>
    public sealed class TestKeyContainer : IDisposable
    {
        /// <summary>The fixed key behind the encrypted values in App.config (container "telsarel-test-fixed").</summary>
        public const string FixedKeyXml = "<RSAKeyValue><Modulus>n7rCLzIs4MYUGYU/LNYKlH3jbtfqfHfqXzmDwzhvNhMV7rNw3uVRCjp+iiOePTVugXZmQ5kydeaPPX84El5lUv0ihrbFcn2nx2gyimayhkxaSLRikaqSULKzyECSNxwnRElmKuMr5vmi5aih8YbmAP5SYDg2Y0+69CH1xBabXrs=</Modulus><Exponent>AQAB</Exponent><P>u1up3J65RsHnWafLq7foE+Y5gt3ZcrGzc420Gwv2MRCo4erPdZRVsVPZhlpyXgtQFcDG1zlCR2U+2Mn1c4D5IQ==</P><Q>2j/PqJ1tQmbm4qygTBPUM/LsNvSnJXniFRg5jMX+DrMTPNwvaUceUsV4aAJKK9PoUaDdmRK67BXZvLnAWljQWw==</Q><DP>DhC7l8xyrFUyQRDPwXx098l419I/2NRuXGZu9vjW6qgNhahTGsigBkf9NJDltRm0UW2/f7jUuPdo2G2Q97LfAQ==</DP><DQ>RVxaRqAhhSTm48sw9nymyAu//ocqR8LAkyurvo19/HX0+zaO6sprXKrdZVC0+dDS2H5jbq6BMV6QYGY4N35aWQ==</DQ><InverseQ>t93b5wvsBxdImL1OBfNa6k75HtmIsddoXe86LP4BRNQQfitITzBChrTVW2MFZIPzYCrMALKvk0pjd+NS3j37IA==</InverseQ><D>P6Gq0hpu/mxqfXAzpqzuMhGklPe3Fja/S4giEZdd1nDr/9fEU0ePbT+4QVfHJiMvDqwYOT3CeG2NCravo8GvIyrXBk6Bn5ybKLBtIDqV/kylFUY0NljaTB2Iv1iy3u/lRs2T83kUg3eFgzBleaKDHU3kQSp3Go6OcewVU9NwKwE=</D></RSAKeyValue>";

        public string Name { get; }

        public TestKeyContainer(string name = null, string keyXml = null)
        {
            Name = name ?? "telsarel-test-" + Guid.NewGuid().ToString("N");
            using (var rsa = new RSACryptoServiceProvider(1024, Csp()))
            {
                if (keyXml != null) { rsa.FromXmlString(keyXml); }
                rsa.PersistKeyInCsp = true;
            }
        }

        public static TestKeyContainer Fixed() => new TestKeyContainer("telsarel-test-fixed", FixedKeyXml);

        private CspParameters Csp() => new CspParameters(1, Telsarel.Libraries.Encryption.RSA.DEFAULT_CRYPTO_PROVIDER_NAME, Name) { Flags = CspProviderFlags.UseMachineKeyStore };

        public void Dispose()
        {
            using (var rsa = new RSACryptoServiceProvider(Csp())) { rsa.PersistKeyInCsp = false; rsa.Clear(); }
        }
    }
}
