/*
 * Two string constants, both holding the same value, name configuration types.
 */
namespace Telsarel.Communication.Telemetry
{
    public class ConfigType
    {
        public const string ctDotNetCoreGlobals = "Item";
        public const string ctDotNet = "Item";
    }
}
