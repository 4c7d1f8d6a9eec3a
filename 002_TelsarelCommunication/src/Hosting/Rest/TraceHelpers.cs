using System.Diagnostics;

namespace Telsarel.Communication.Hosting.Rest
{
    /// <summary>
    /// The trace source of the REST host's WCF extensions; listeners come from the
    /// system.diagnostics section of the config file.
    /// </summary>
    public static class TraceHelpers
    {
        public static readonly TraceSource BayonetWcfTraceSource = new TraceSource("BayonetWcf");
    }
}
