/*
 * Base telemetry record holding the version, server and service names that subtypes inherit.
 */
namespace Telsarel.Communication.Telemetry.Messages
{
    public class TelemetryMessage
    {
        public string BayonetVersion { get; set; }
        public string ServerName { get; set; }
        public string ServiceName { get; set; }
    }
}
