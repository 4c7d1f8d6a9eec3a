using log4net.Filter;
using log4net.Core;

namespace Telsarel.Libraries.Logging
{
    /// <summary>
    /// Logging filter for thread names
    /// </summary>
    public class ThreadFilter : FilterSkeleton
    {
        /// <summary>
        /// Gets or sets the thread name
        /// </summary>
        public string ThreadName { get; set; }

        /// <summary>
        /// Determines if a logging event should be written
        /// </summary>
        public override FilterDecision Decide(LoggingEvent loggingEvent)
        {
            // Neutral passes a null event on to the next filter in the chain instead of deciding
            // it here.
            if (loggingEvent == null)
                return FilterDecision.Neutral;

            // This is a substring match, so a ThreadName of "Worker" accepts threads named
            // "Worker-1" and "Worker-2". Any event that does not match is denied, which ends the
            // filter chain for it.
            return loggingEvent.ThreadName.Contains(ThreadName) ? FilterDecision.Accept : FilterDecision.Deny;
        }
    }
}
