/*
 * Signs and verifies byte arrays and files with SHA-256 and RSA. Signing hashes the bytes,
 * Base64-encodes the hash and signs that Base64 string. Verification recomputes the hash and
 * compares it as a string with the supplied hash; only on a match does it check the signature over
 * that hash with a public key. The list overloads try each SigningKey in turn, and the file
 * overloads read the whole file through HashFile. GetHashAlgorithm is the one place the algorithm
 * is chosen, which keeps signing and verifying consistent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using Telsarel.Libraries.Encryption;
using Telsarel.Libraries.Logging;
using Telsarel.Services.Welbetor.Libraries.Entities;

namespace Telsarel.Services.Welbetor.Libraries
{
    public static class FileSigningHelper
    {
        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
        #region Signing

        /// <summary>
        /// Returns a new instance on each call, because ComputeHash and the signing library each
        /// receive their own. Changing the algorithm here changes both hashes and signatures, so
        /// pairs made earlier stop verifying.
        /// </summary>
        public static HashAlgorithm GetHashAlgorithm()
        {
            return new SHA256CryptoServiceProvider();
        }

        /// <summary>
        /// The signature covers the Base64 hash string, not the raw bytes, and IsAuthentic needs
        /// both returned values. Exceptions from key import or signing propagate, and only End is
        /// logged.
        /// </summary>
        public static (string hash, string signature) SignBytes(byte[] bytesToHash, RSAParameters privateKeyParameters)
        {
            Logger.Info("Begin");

            try
            {
                var hashedData = Convert.ToBase64String(GetHashAlgorithm().ComputeHash(bytesToHash));

                var privateKey = new RSACryptoServiceProvider();
                privateKey.ImportParameters(privateKeyParameters);

                var signature = global::Telsarel.Libraries.Encryption.Signing.SignString(hashedData, privateKey, GetHashAlgorithm());

                return (hashedData, signature);
            }
            finally
            {
                Logger.Info("End");
            }
        }

        #endregion

        #region Verification

        public static bool IsAuthentic(byte[] bytesToHashAndVerify, string hashToVerify, string signatureToVerify, RSAParameters publicKeyParameters)
        {
            Logger.Info("Begin: hashToVerify=" + hashToVerify + ", signatureToVerify=" + signatureToVerify);

            try
            {
                var hashOfBytesToVerify = Convert.ToBase64String(GetHashAlgorithm().ComputeHash(bytesToHashAndVerify));

                // An ordinal comparison of Base64 text. A mismatch returns false before any key is
                // imported, so the signature is checked only for data whose hash matches.
                if (hashToVerify != hashOfBytesToVerify)
                {
                    Logger.Info("The hash we computed does not match the hash we're attempting to verify.");

                    Logger.Info("Our Computed Hash: " + hashOfBytesToVerify);
                    Logger.Info("Hash to Verify: " + hashToVerify);

                    Logger.Info("Authentication failed. Returning false.");

                    return false;
                }

                var rsa = new RSACryptoServiceProvider();
                rsa.ImportParameters(publicKeyParameters);

                // hashToVerify equals the freshly computed hash at this point, so the signature is
                // effectively checked against the actual bytes.
                return global::Telsarel.Libraries.Encryption.Signing.VerifySignature(hashToVerify, signatureToVerify, GetHashAlgorithm(), rsa);
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Returns true at the first key that verifies and false for an empty list. A null list
        /// throws NullReferenceException from the foreach.
        /// </summary>
        public static bool IsAuthentic(byte[] bytesToHashAndVerify, string hashToVerify, string signatureToVerify, List<SigningKey> publicKeyParameters)
        {
            Logger.Info("Begin: hashToVerify=" + hashToVerify + ", signatureToVerify=" + signatureToVerify);

            try
            {
                foreach (var signingKey in publicKeyParameters)
                {
                    // Public key extraction runs for each key in order; an exception here
                    // propagates and stops the search.
                    var rsaParameters = signingKey.ExtractPublicKey();

                    if (IsAuthentic(bytesToHashAndVerify, hashToVerify, signatureToVerify, rsaParameters))
                    {
                        return true;
                    }
                }

                return false;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Performs the same check as the byte overload but loads the whole file into memory, and
        /// logs nothing extra on a hash mismatch. A missing file throws from File.ReadAllBytes.
        /// </summary>
        public static bool IsAuthentic(string filePathOfFileToVerify, string hashToVerify, string signatureToVerify, RSAParameters publicKeyParameters)
        {
            Logger.Info("Begin: filePathOfFileToVerify=" + filePathOfFileToVerify + ", hashToVerify=" + hashToVerify + ", signatureToVerify=" + signatureToVerify);

            try
            {
                var hashOfBytesToVerify = HashFile(filePathOfFileToVerify);

                if (hashToVerify != hashOfBytesToVerify)
                {
                    return false;
                }

                var rsa = new RSACryptoServiceProvider();
                rsa.ImportParameters(publicKeyParameters);

                return global::Telsarel.Libraries.Encryption.Signing.VerifySignature(hashToVerify, signatureToVerify, GetHashAlgorithm(), rsa);
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Each key attempt re-reads and re-hashes the file, so a list of n keys can read it up to
        /// n times.
        /// </summary>
        public static bool IsAuthentic(string filePathOfFileToVerify, string hashToVerify, string signatureToVerify, List<SigningKey> publicKeyParameters)
        {
            Logger.Info("Begin: filePathOfFileToVerify=" + filePathOfFileToVerify + ", hashToVerify=" + hashToVerify + ", signatureToVerify=" + signatureToVerify);

            try
            {
                foreach (var signingKey in publicKeyParameters)
                {
                    var rsaParameters = signingKey.ExtractPublicKey();

                    if (IsAuthentic(filePathOfFileToVerify, hashToVerify, signatureToVerify, rsaParameters))
                    {
                        return true;
                    }
                }

                return false;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        #endregion

        #region Hash

        /// <summary>
        /// A SHA-256 digest is 32 bytes, which Base64-encodes to a 44-character string ending in
        /// one "=".
        /// </summary>
        public static string HashBytes(byte[] bytesToHash)
        {
            Logger.Info("Begin");

            string result = null;

            try
            {
                result = Convert.ToBase64String(GetHashAlgorithm().ComputeHash(bytesToHash));

                return result;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        /// <summary>
        /// Reads the file fully with File.ReadAllBytes; read errors propagate to the caller.
        /// </summary>
        public static string HashFile(string filePath)
        {
            Logger.Info("Begin: filePath=" + filePath);

            string result = null;

            try
            {
                result = HashBytes(File.ReadAllBytes(filePath));

                return result;
            }
            finally
            {
                Logger.Info("End: Result={0}", result);
            }
        }

        #endregion
    }
}
