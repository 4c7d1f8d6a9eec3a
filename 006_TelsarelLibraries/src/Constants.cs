/*
 * Shared constants for sizes, time units, SQL Server date bounds, default ports and URL encoding
 * of spaces; all are const, so callers compile the values in.
 */
namespace Telsarel.Libraries
{
    public static class Constants
    {
        /// <summary>
        /// Equals 1024 * 1024. These are int, so 2048 * BYTES_PER_MEGABYTE exceeds int.MaxValue and
        /// needs long arithmetic.
        /// </summary>
        public const int BYTES_PER_MEGABYTE = 1048576;
        public const int BYTES_PER_KILOBYTE = 1024;

        public const int KILOBYTES_PER_MEGABYTE = 1024;
        public const int MEGABYTES_PER_GIGABYTE = 1024;
        public const int GIGABYTES_PER_TERABYTE = 1024;

        public const int MILLISECONDS_PER_SECOND = 1000;
        /// <summary>
        /// A million, so one millisecond is 1000 microseconds.
        /// </summary>
        public const int MICROSECONDS_PER_SECOND = 1000000;

        /// <summary>
        /// Source, http://stackoverflow.com/questions/1376053/what-is-the-sql-server-range-of-valid-dates
        /// </summary>
        public const string SQL_SERVER_MIN_DATE_AS_STRING = "1/1/1753";
        /// <summary>
        /// Source, http://stackoverflow.com/questions/1376053/what-is-the-sql-server-range-of-valid-dates
        /// </summary>
        public const string SQL_SERVER_MAX_DATE_AS_STRING = "12/31/9999";

        public const int DEFAULT_HTTP_PORT_NUMBER = 80;
        public const int DEFAULT_HTTPS_PORT_NUMBER = 443;

        /// <summary>
        /// '+' also stands for a space in form-encoded query strings, while '%20' is the
        /// percent-encoded form.
        /// </summary>
        public const string URLENCODED_SPACE = "%20";
        public const string URLENCODED_IMPROPERSPACE = "+";
        
        /// <summary>
        /// Represents the number of bytes-per-character for strings; i.e. 1 char = 2 bytes.
        /// </summary>
        public const int NumberOfBytesPerStringCharacter = 2;
    }
}
