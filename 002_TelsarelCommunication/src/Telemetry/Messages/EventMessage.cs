/*
 * Telemetry record for an event: its type, text, detail, a buffer and an exception, added to the
 * shared identity fields.
 */
using System;

namespace Telsarel.Communication.Telemetry.Messages
{
    public class EventMessage : TelemetryMessage
    {
        public EventType Type { get; set; }
        public string Message { get; set; }
        public string Detail { get; set; }
        public TelemetryBuffer Buffer { get; set; }
        public Exception Ex { get; set; }
    }
}
