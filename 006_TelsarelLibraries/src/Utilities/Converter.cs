using System;

namespace Telsarel.Libraries.Utilities
{
    // ReSharper disable once InconsistentNaming
    public static class Converter
    {
        /// <summary>
        /// Converting the given string to a byte array.
        /// </summary>
        /// <param name="str">given string</param>
        /// <returns>byte array</returns>
        public static byte[] ToByteArray(this string str)
        {
            // Copies the raw UTF-16 code units, two bytes per char in machine byte order, so "AB"
            // gives 41 00 42 00 on little-endian hardware. No text encoding is applied.
            var bytes = new byte[str.Length * sizeof(char)];
            Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }
        /// <summary>
        /// Converting the given byte array to a string.
        /// </summary>
        /// <param name="bytes">given byte array</param>
        /// <returns>string</returns>
        public static string ToPlainString(this byte[] bytes)
        {
            // Inverse of ToByteArray. The length must be even; an odd length makes the copy count
            // exceed the char buffer, and BlockCopy throws.
            var chars = new char[bytes.Length / sizeof(char)];
            Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }
    }
}
