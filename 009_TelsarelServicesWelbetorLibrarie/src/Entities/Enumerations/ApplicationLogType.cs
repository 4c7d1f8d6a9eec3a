/*
 * Holds string names for log sources as public static fields that are not readonly.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    public class ApplicationLogType
    {
        public static string Unknown = "Unknown";

        public static string Agent = "Agent";

        public static string UTG = "UTG";
    }
}
