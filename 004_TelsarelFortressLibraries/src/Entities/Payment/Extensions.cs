/*
 * Extension helpers shared by the payment calls and replies: ToUtgString builds URL-encoded query
 * parameters, Parse URL-decodes response values, ToLogLine formats optional log lines, and
 * UnEncode and MakeCHDSafe turn track data into hex or masked text.
 */
using System;
using System.Text;
using System.Net;
using System.Text.RegularExpressions;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
	public static class Extensions
	{
		#region Extensions ...

		/// <summary>
		/// Any run of sixteen digits is treated as an account number; MakeCHDSafe masks six
		/// characters starting five positions into each match.
		/// </summary>
		public const string REGEX_16DIGIT_PATTERN = @"\d{16}";
		public const int CHD_MASKING_LENGTH = 5;
		public const char CHD_MASKING_CHARACTER = '*';

		/// <summary>
		/// A null value yields an empty string, so the whole parameter, caption included, is left
		/// out; otherwise the value is URL-encoded, so "A B" with caption "&amp;X=" gives
		/// "&amp;X=A+B".
		/// </summary>
		public static string ToUtgString(this string value, string caption)
		{
			if (value == null) return "";
			return caption + WebUtility.UrlEncode(value);
		}

		public static string ToUtgNonEncodedString(this string value, string caption)
		{
			if (value == null) return "";
			return caption + value;
		}

		public static string ToUtgString(this int value, string caption)
		{
			return caption + value.ToString();
		}

		public static string ToUtgString(this decimal value, string caption)
		{
			return caption + value.ToString();
		}

		public static string ToUtgString(this decimal value, string caption, string format)
		{
			return caption + value.ToString(format);
		}

		public static string Parse(this string value)
		{
			if (value == null) return null;
			return WebUtility.UrlDecode(value);
		}

		/// <summary>
		/// Empty or whitespace strings, null booleans and zero numbers produce no line, so a real
		/// zero amount never shows in the log; each emitted line ends with CRLF.
		/// </summary>
		public static string ToLogLine(this string value, string caption)
		{
			if (string.IsNullOrWhiteSpace(value)) return "";
			return caption + value + "\r\n";
		}

		public static string ToLogLine(this bool? value, string caption)
		{
			if (value == null) return "";
			return caption + value.ToString() + "\r\n";
		}

		public static string ToLogLine(this int value, string caption)
		{
			if (value == 0) return "";
			return caption + value.ToString() + "\r\n";
		}

		public static string ToLogLine(this decimal value, string caption)
		{
			if (value == 0M) return "";
			return caption + value.ToString() + "\r\n";
		}

		public static string ToLogLine(this decimal value, string caption, string format)
		{
			if (value == 0M) return "";
			return caption + value.ToString(format) + "\r\n";
		}

		/// <summary>
		/// Base64-decodes the input and returns the bytes as uppercase hex, two digits per byte;
		/// for example "AQI=" becomes "0102". Input that is not valid Base64 throws
		/// FormatException.
		/// </summary>
		public static string UnEncode(this string trackData)
		{
			var sb = new StringBuilder();
			foreach (byte x in Convert.FromBase64String(trackData))
			{
				// Add each byte in its hex form.
				sb.Append(x.ToString("X2"));
			}
			return sb.ToString();
		}

		public static string MakeCHDSafe(this string trackData)
		{
			// Null or empty input returns String.Empty rather than null.
			if (!String.IsNullOrEmpty(trackData))
			{
				char[] maskedTrackArray = trackData.ToCharArray();
				foreach (Match match in Regex.Matches(trackData, REGEX_16DIGIT_PATTERN))
				{
					// charPos runs from 0 to CHD_MASKING_LENGTH inclusive, so six characters at
					// match offsets 5 to 10 are masked: "4111111111111111" becomes
					// "41111******11111". These offsets stay inside the 16-digit match, and the
					// matches do not overlap, so a 20-digit run is masked once.
					for (int charPos = 0; charPos <= CHD_MASKING_LENGTH; charPos++)
					{
						int adjustedAccountNumbPos = match.Index + CHD_MASKING_LENGTH + charPos;
						maskedTrackArray[adjustedAccountNumbPos] = CHD_MASKING_CHARACTER;
					}
				}

				return new string(maskedTrackArray);
			}
			else
			{
				return String.Empty;
			}
		}

		#endregion
	}
}
