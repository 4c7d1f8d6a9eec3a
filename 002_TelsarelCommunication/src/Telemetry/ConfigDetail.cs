namespace Telsarel.Communication.Telemetry
{
    /// <summary>
    /// Do not modify, this Misc Key/Value pair table
    /// </summary>
    public class ConfigDetail
    {
        /// <summary>
        /// Fixed identifiers in a shared key table; existing numbers must stay stable.
        /// </summary>
        public const int cdDotNetCoreGlobals = 501;
        public const int cdDotNet = 502;
    }
}
