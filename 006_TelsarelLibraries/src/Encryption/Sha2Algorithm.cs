/*
 * Adds a salted SHA-512 hash. Salt and text are each encoded as UTF-8, the salt bytes go before
 * the text bytes, and the 64-byte digest is returned as an 88-character Base64 string.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Telsarel.Libraries.Encryption
{
	public class Sha2Algorithm : SHA512Managed
	{
		public string HashWithSalt(char[] _text, char[] _salt)
		{
			var text = Encoding.UTF8.GetBytes(_text);
			var textWithSaltBytes = Encoding.UTF8.GetBytes(_salt).Concat(text).ToArray();
			return Convert.ToBase64String(ComputeHash(textWithSaltBytes));
		}

		public string HashWithSalt(char[] text, string salt)
		{
			return HashWithSalt(text, salt.ToArray());
		}
	}
}
