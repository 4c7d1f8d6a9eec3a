/*
 * Health level as green, yellow or red; Green is the default value 0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Telsarel.Communication.Telemetry.Messages;

namespace Telsarel.Communication.Telemetry.Messages
{
    public enum HealthStatus
    {
        Green,
        Yellow,
        Red
    }
}
