/*
 * Holds an activity entry with a timestamp and a SHA-1 digest. The digest covers the UTF-8 bytes
 * of a filename followed directly by the record's serialized text. ComputeHash builds the digest,
 * and ComputeAndSetHash stores it on the instance.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text;

namespace Telsarel.Products.Libraries.Entities
{
    public class ActivityRecord
    {
        private static readonly SHA1CryptoServiceProvider HashAlgorithm = new SHA1CryptoServiceProvider();

        public int Id { get; set; }
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// SHA-1 output is always 20 bytes, so this limit fits what ComputeHash produces.
        /// </summary>
        [MaxLength(20)]
        public byte[] Hash { get; set; }

        public static byte[] ComputeHash(string filename, string serializedActivityRecord)
        {
            // Empty strings are rejected the same way as null, both with ArgumentNullException.
            if (string.IsNullOrEmpty(filename)) { throw new ArgumentNullException(nameof(filename)); }
            if (string.IsNullOrEmpty(serializedActivityRecord)) { throw new ArgumentNullException(nameof(serializedActivityRecord)); }

            string data = filename + serializedActivityRecord;
            byte[] bytes = Encoding.UTF8.GetBytes(data);

            return HashAlgorithm.ComputeHash(bytes);
        }

        public void ComputeAndSetHash(string filename, string serializedActivityRecord)
        {
            Hash = ComputeHash(filename, serializedActivityRecord);
        }
    }
}
