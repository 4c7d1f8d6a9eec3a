/*
 * Kinds of telemetry event: log entries at five levels, connection and vitals updates, and two
 * startup settings messages.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Telsarel.Communication.Telemetry.Messages;

namespace Telsarel.Communication.Telemetry.Messages
{
    public enum EventType
    {
        LogFatal,
        LogError,
        LogWarn,
        LogInfo,
        LogDebug,
        UpdateConnections,
        UpdateVitals,
        StartupMessageBayonetRuntimeSettings,
        StartupMessageApplicationSettings
    }
}
