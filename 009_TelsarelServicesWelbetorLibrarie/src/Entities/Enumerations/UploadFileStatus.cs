/*
 * Holds string status values for file uploads as public static fields that are not readonly, so
 * any code can reassign them.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    public class UploadFileStatus
    {
        public static string Unknown = "Unknown";

        public static string Pending = "Pending";

        public static string Started = "Started";

        public static string Done = "Done";

        public static string Removed = "Removed";

        public static string Failed = "Failed";
    }
}
