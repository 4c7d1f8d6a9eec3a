// DataExportHelper.cs
namespace Telsarel.Services.Welbetor.Libraries
{
    public static class DataExportHelper
    {
        /// <summary>
        /// Always quotes non-empty values, so commas and line breaks are kept within one field; a
        /// value of say "a" becomes "a""b" wrapped in quotes, and null or empty gives an unquoted
        /// empty field.
        /// </summary>
        public static string CsvEncodeField(string data)
        {
            if (data == null || data.Length == 0)
            {
                return string.Empty;
            }

            // Escape any existing quotes inside the string by doubling them.
            string escapedData = data.Replace("\"", "\"\"");

            // Wrap the entire string in quotes.
            return "\"" + escapedData + "\"";
        }
    }
}
