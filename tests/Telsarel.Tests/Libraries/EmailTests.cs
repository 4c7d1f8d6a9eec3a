/*
 * Checks SMTP delivery of a templated HTML mail, the handling of empty recipient lists and
 * malformed senders, and template substitution. The delivery test runs a minimal SMTP responder on
 * a loopback port picked by the OS. It starts the responder on a background task before sending,
 * then waits for the transcript that task returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Telsarel.Libraries.Email;
using Xunit;

namespace Telsarel.Tests.Libraries
{
    public class EmailTests
    {
        /// <summary>Test helper: accepts one SMTP session on 127.0.0.1 and returns the commands and message it received.</summary>
        private static Task<string> ReceiveOneMail(TcpListener listener)
        {
            // SendEmail runs synchronously, so the responder must already be running on another
            // thread or the client would wait for a greeting that is never written.
            return Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                    var received = new StringBuilder();
                    writer.WriteLine("220 localhost ready");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        received.AppendLine(line);
                        // Only the first word picks the reply, and any command other than DATA or
                        // QUIT gets 250, so greetings, MAIL FROM and RCPT TO all proceed.
                        var verb = line.Split(' ')[0].ToUpperInvariant();
                        if (verb == "DATA")
                        {
                            writer.WriteLine("354 go ahead");
                            // Message lines up to the lone dot are recorded too, which is how the
                            // Subject header and content type reach the assertions.
                            while ((line = reader.ReadLine()) != null && line != ".") { received.AppendLine(line); }
                            writer.WriteLine("250 queued");
                        }
                        else if (verb == "QUIT") { writer.WriteLine("221 bye"); break; }
                        else { writer.WriteLine("250 OK"); }
                    }
                    return received.ToString();
                }
            });
        }

        [Fact]
        public void SendEmail_delivers_the_templated_html_mail_over_smtp()
        {
            // Port 0 lets the OS choose a free port, and the actual port is read back from
            // LocalEndpoint when sending.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var session = ReceiveOneMail(listener);
                // Both recipients share one comma-separated string, and a separate RCPT TO is
                // expected for each.
                var mail = new EmailMessage { Subject = "Agent installed", Title = "Welcome", Body = "Your agent runs.", Addresses = new[] { "ops@example.test, dev@example.test" } };
                mail.SendEmail("127.0.0.1", null, null, "installer@example.test", smtpEnableSsl: false, smtpPort: ((IPEndPoint)listener.LocalEndpoint).Port);

                Assert.True(session.Wait(TimeSpan.FromSeconds(10)));
                var received = session.Result;
                Assert.Contains("MAIL FROM:<installer@example.test>", received);
                Assert.Contains("RCPT TO:<ops@example.test>", received);
                Assert.Contains("RCPT TO:<dev@example.test>", received);
                Assert.Contains("Subject: Agent installed", received);
                Assert.Contains("text/html", received);
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void SendEmail_without_recipients_sends_nothing_and_bad_senders_throw()
        {
            var mail = new EmailMessage { Addresses = new string[0] };
            // Nothing listens on this free port, so a call that returns without error means no
            // connection was made for the empty list.
            mail.SendEmail("127.0.0.1", null, null, "installer@example.test", smtpEnableSsl: false, smtpPort: LoopbackHttpServer.FreePort());
            Assert.Throws<FormatException>(() => mail.SendEmail("127.0.0.1", null, null, "not an address"));
        }

        [Fact]
        public void Templates_replace_delimited_keys_and_build_the_html_mail()
        {
            var values = new Dictionary<string, dynamic> { { "Name", "Bob" }, { "Count", 3 } };
            // The default delimiters are URL-encoded double square brackets, matched in either hex
            // case, and an unknown key such as Other is left as its bare name.
            Assert.Equal("Hi Bob, 3 new, Other", TemplateManager.ApplyTemplate("Hi %5B%5BName%5D%5D, %5b%5bCount%5d%5d new, %5B%5BOther%5D%5D", values));
            Assert.Equal("Hi Bob", TemplateManager.ApplyTemplate("Hi {{Name}}", values, Tuple.Create("{{", "}}")));

            // The JSON's Subject becomes the page title and the URL-decoded EmailBody fills the
            // body element. Unparsable JSON gives an empty string, and an empty value dictionary
            // throws ArgumentException.
            var html = TemplateManager.ApplyTemplateAndBuildEmail("{\"Subject\":\"Hello %5B%5BName%5D%5D\",\"EmailBody\":\"%3Cp%3E%5B%5BName%5D%5D%20has%20%5B%5BCount%5D%5D%3C%2Fp%3E\"}", values);
            Assert.Equal("<html style=\"margin: 0; padding: 0;\"><head> <title>Hello Bob</title></head><body style=\"margin: 0; padding: 0;\"><p>Bob has 3</p></body></html>", html);
            Assert.Equal("", TemplateManager.ApplyTemplateAndBuildEmail("not json", values));
            Assert.Throws<ArgumentException>(() => TemplateManager.ApplyTemplate("x", new Dictionary<string, dynamic>()));
        }
    }
}
