/*
 * Telemetry connection state: starting, connected or disconnected; Starting is the default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Telsarel.Communication.Telemetry.Messages;

namespace Telsarel.Communication.Telemetry
{
    public enum TelemetryState
    {
        Starting,
        Connected,
        Disconnected
    }
}
