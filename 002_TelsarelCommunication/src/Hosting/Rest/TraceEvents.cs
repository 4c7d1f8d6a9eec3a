namespace Telsarel.Communication.Hosting.Rest
{
    /// <summary>
    /// Event ids written to TraceHelpers.BayonetWcfTraceSource.
    /// </summary>
    public enum TraceEvents
    {
        GeneralMessage = 1
    }
}
