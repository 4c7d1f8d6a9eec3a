/*
 * Forwards log4net events at WARN, ERROR and FATAL level into the shared Telemetry.EventMessages
 * queue as EventMessage items, and drops events at every other level. Nothing is queued until
 * Telemetry.Started is true and the queue exists, so events logged before telemetry starts are
 * lost rather than buffered. Before each enqueue, a note is written through Telemetry.SafeLogInfo.
 */
using log4net.Appender;
using log4net.Core;
using Telsarel.Communication.Telemetry.Messages;
using System;
using System.Runtime.Remoting.Messaging;

namespace Telsarel.Communication.Telemetry
{
    class TelemetryAppender : AppenderSkeleton
    {
        protected override void Append(LoggingEvent loggingEvent)
        {
            // Do not log when inside the call context.
            if (CallContext.LogicalGetData("TELEMETRY_CALL_CONTEXT") != null)
            {
                // Any non-null value stored under this logical call-context key drops the event
                // before the level is examined.
                return;
            }

            if (Telemetry.Started && Telemetry.EventMessages != null)
            {
                try
                {
                    // Levels are matched by name, not by severity, so an event whose level name
                    // differs from these three, such as INFO or DEBUG, falls through all branches
                    // and is not queued.
                    if (loggingEvent.Level.Name == Level.Warn.Name)
                    {
                        // The note is written before Enqueue, so it appears in the log even when
                        // the enqueue itself throws.
                        Telemetry.SafeLogInfo(string.Format("Attempting to write WARN event to telemetry. Message: {0}", loggingEvent.RenderedMessage), null);
                        Telemetry.EventMessages.Enqueue(
                            new EventMessage()
                            {
                                Type = EventType.LogWarn,
                                Message = loggingEvent.RenderedMessage
                            });
                    }
                    else if (loggingEvent.Level.Name == Level.Error.Name)
                    {
                        Telemetry.SafeLogInfo(string.Format("Attempting to write ERROR event to telemetry. Message: {0}", loggingEvent.RenderedMessage), null);
                        Telemetry.EventMessages.Enqueue(
                            new EventMessage()
                            {
                                Type = EventType.LogError,
                                Message = loggingEvent.RenderedMessage
                            });
                    }
                    else if (loggingEvent.Level.Name == Level.Fatal.Name)
                    {
                        Telemetry.SafeLogInfo(string.Format("Attempting to write FATAL event to telemetry. Message: {0}", loggingEvent.RenderedMessage), null);
                        Telemetry.EventMessages.Enqueue(
                            new EventMessage()
                            {
                                Type = EventType.LogFatal,
                                Message = loggingEvent.RenderedMessage
                            });
                    }
                }
                catch (Exception ex)
                {
                    // The exception is reported and not rethrown, so a failing enqueue does not
                    // reach the code that logged the event.
                    Telemetry.SafeLogInfo("Unable to write to telemetry.", ex);
                }
            }
        }
    }
}
