/*
 * Declares an attribute that holds a write-to-log flag and a Format value.
 */
namespace Telsarel.Libraries.Logging
{
    public class LogFormatterAttribute : System.Attribute
    {
        public bool WriteToLog { get; set; }
        public Format Format { get; set; }
    }
}
