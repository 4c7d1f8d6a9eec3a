/*
 * Extension methods that hide values for logging. A GUID keeps only its first and last four hex
 * digits, while strings, StringBuilders and char arrays become a fixed 16 asterisks.
 */
using System;
using System.Text;
using System.Reflection;

namespace Telsarel.Libraries.Logging
{
    public static class MaskingExtensions
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static Guid Mask(this Guid g)
        {
            try
            {
                // Covert the guid to a byte array
                byte[] temp = g.ToByteArray();

                // Example: 12345678-9abc-def0-1234-56789abcdef0 becomes
                // 12340000-0000-0000-0000-00000000def0. ToByteArray reverses the first four bytes,
                // so bytes 2 and 3 hold the leading hex digits.
                temp[0] = 0x00;
                temp[1] = 0x00;
                for (int i = 4; i < 14; i++) { temp[i] = 0x00; }

                return new Guid(temp);
            }
            catch (Exception ex)
            {
                Logger.Info("Error masking GUID.", ex);
                return Guid.Empty;
            }
        }

        public static string MaskGuid(this string s)
        {
            // Blank or unparsable strings yield the empty-GUID string rather than an error.
            if(String.IsNullOrWhiteSpace(s))
            {
                return Guid.Empty.ToString();
            }

            try
            {
                return Guid.Parse(s).Mask().ToString();
            }
            catch (Exception ex)
            {
                Logger.Info("Error masking GUID string.", ex);
                return Guid.Empty.ToString();
            }
        }

        public static string Mask(this string s)
        {
            return "****************";
        }

        public static string Mask(this StringBuilder sb)
        {
            return "****************";
        }

        public static string Mask(this char[] s)
        {
            return "****************";
        }
    }
}
