using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using TelemetryService = Telsarel.Communication.Telemetry.Telemetry;

namespace Telsarel.Tests.Communication
{
    public class TelemetryTests
    {
        [Fact]
        public void Telemetry_sends_heartbeats_and_logged_warnings_to_the_connected_listener()
        {
            GivePacificTimeZoneItsWindowsId();
            // A program configures log4net at start; unconfigured, log4net drops every event.
            ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Configured = true;
            var port = LoopbackHttpServer.FreePort().ToString();
            var telemetry = TelemetryService.Instance;
            telemetry.Address = "127.0.0.1";
            telemetry.Port = port;
            telemetry.ServiceVersion = "1.0.0";
            telemetry.DataCenter = "DC1";
            telemetry.StationName = "tests";
            telemetry.Key = "1";
            telemetry.HeartbeatSeconds = 1;
            telemetry.Start();

            var watch = Stopwatch.StartNew();
            using (var listener = new TcpClient())
            {
                while (!listener.Connected)
                {
                    try
                    {
                        listener.Connect("127.0.0.1", int.Parse(port));
                    }
                    catch (SocketException) when (watch.ElapsedMilliseconds < 15000)
                    {
                        Thread.Sleep(100);
                    }
                }
                var token = "telemetry-check-" + Guid.NewGuid().ToString("N");
                // Straight to log4net: Telsarel's Logger logs warnings as INFO for a process's first minutes.
                log4net.LogManager.GetLogger(typeof(TelemetryTests)).Warn(token);

                // The telemetry loop runs every 10 seconds: it accepts on one turn and sends on the next.
                var stream = listener.GetStream();
                stream.ReadTimeout = 1000;
                var received = new StringBuilder();
                var bytes = new byte[8192];
                while (!received.ToString().Contains(token) && watch.ElapsedMilliseconds < 60000)
                {
                    try
                    {
                        int n = stream.Read(bytes, 0, bytes.Length);
                        received.Append(Encoding.UTF8.GetString(bytes, 0, n));
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }

                Assert.Contains(token, received.ToString());
                Assert.StartsWith("\u0002TM2", received.ToString());
            }
        }

        /// <summary>
        /// Telemetry keeps its times in "Pacific Standard Time" (DateTimeExtensions.ToPacific), a
        /// Windows time zone id that Mono on Linux does not know. Under Mono the test process gets a
        /// zone directory (TZDIR) holding the system zones plus that id for America/Los_Angeles.
        /// </summary>
        private static void GivePacificTimeZoneItsWindowsId()
        {
            try
            {
                TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time");
                return;
            }
            catch (TimeZoneNotFoundException)
            {
            }
            var zones = Path.Combine(Path.GetTempPath(), "telsarel-tests-zoneinfo");
            Directory.CreateDirectory(zones);
            var link = Process.Start(new ProcessStartInfo("/bin/sh",
                $"-c \"ln -sf /usr/share/zoneinfo/* '{zones}/' && ln -sf /usr/share/zoneinfo/America/Los_Angeles '{zones}/Pacific Standard Time'\"") { UseShellExecute = false });
            link.WaitForExit();
            Environment.SetEnvironmentVariable("TZDIR", zones);
        }
    }
}
