using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Telsarel.Libraries.Logging;

namespace Telsarel.Libraries.Encryption
{
    /// <summary>
    /// Static helpers that turn text into UTF-8 bytes, sign or verify them with RSA, and carry
    /// signatures as Base64 strings. Signer and verifier must use the same hash algorithm and the
    /// same exact text, or verification fails.
    /// </summary>
    public class Signing
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private const int RSA_AES_PROVIDER = 24;

        /// <summary>
        /// Verifies that a signature has been signed with one of a collection of public keys
        /// </summary>
        /// <param name="signedString">The string to comapre the signature to</param>
        /// <param name="signature">The signature that was signed</param>
        /// <param name="hashAlg">A hashing algorithm that has been used to create the data hash</param>
        /// <param name="publicKeys">The public keys to be compared against</param>
        /// <returns>true if signature is verified by any of a collection of keys, false if it isn't</returns>
        public static bool VerifySignature(string signedString, string signature, HashAlgorithm hashAlg, List<RSACryptoServiceProvider> publicKeys)
        {
            Logger.Info("Begin");

            try
            {
                Logger.Info("Attempting to verify public key signature.");

                // The hash algorithm is checked before the loop, so a null one throws even when
                // the key list is empty. A null key list is not checked here and fails when the
                // loop starts.
                if (hashAlg == null)
                    throw new ArgumentNullException("hashAlg", "A hash algorithm must be provided.");

                // Keys are tried in list order and the first key that verifies ends the search. An
                // empty list, or a list holding only nulls, returns false.
                foreach (var key in publicKeys)
                {
                    if (key == null)
                    {
                        Logger.Info("A null public key was found. Going to next list element.");
                        continue;
                    }

                    // A signature that is not valid Base64 throws from the single-key overload, so
                    // the remaining keys are not tried.
                    if (VerifySignature(signedString, signature, hashAlg, key))
                        return true;
                }

                return false;
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Wrapper method to verify the signature on a specified string
        /// </summary>
        /// <param name="signedString">The string to comapre the signature to</param>
        /// <param name="signature">The signature that was signed</param>
        /// <param name="hashAlg">A hashing algorithm that has been used to create the data hash</param>
        /// <param name="publicKey">The public key to be compared against</param>
        /// <returns>a boolean indicating if the signature key was successfully verified</returns>
        public static bool VerifySignature(string signedString, string signature, HashAlgorithm hashAlg, RSACryptoServiceProvider publicKey)
        {
            //Convert parameters into byte arrays to use in function call
            var data = Encoding.UTF8.GetBytes(signedString);
            // A signature that is not valid Base64 throws a FormatException here instead of
            // returning false.
            var signatureArray = Convert.FromBase64String(signature);

            return publicKey.VerifyData(data, hashAlg, signatureArray);
        }

        /// <summary>
        /// Sign a string using rsa and a thumbprint of a public key
        /// </summary>
        /// <param name="stringToSign">the string to sign</param>
        /// <param name="thumbprint">the thumbprint of the certificate to locate</param>
        /// <param name="hashAlg">A hashing algorithm that will be used to create the data hash</param>
        /// <returns>The string of the signed value</returns>
        public static string SignString(string stringToSign, string thumbprint, HashAlgorithm hashAlg)
        {
            Logger.Info("Begin");
            try
            {
                // The certificate is looked up by thumbprint and the second argument is true. A
                // null result means no usable key was found, and this method throws rather than
                // returning an empty signature.
                var rsaCsp = RSA.LoadCertificateByThumbprint(thumbprint, true);
                if (rsaCsp == null)
                    throw new Exception("No valid cert was found");

                return SignString(stringToSign, rsaCsp, hashAlg);
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Sign a string using an RSACryptoServiceProvider
        /// </summary>
        /// <param name="stringToSign">the string to sign</param>
        /// <param name="rsaCsp">An RSACryptoServiceProvider with a private key to sign the data</param>
        /// <param name="hashAlg">A hashing algorithm that will be used to create the data hash</param>
        /// <returns>The string of the signed value</returns>
        public static string SignString(string stringToSign, RSACryptoServiceProvider rsaCsp, HashAlgorithm hashAlg)
        {
            Logger.Info("Begin");
            try
            {
                var originalDataBytes = Encoding.UTF8.GetBytes(stringToSign);
                // The whole UTF-8 byte array is signed with the given hash. The provider must hold
                // a private key, since a public-only key cannot sign.
                var signedBytes = rsaCsp.SignData(originalDataBytes, 0, originalDataBytes.Length, hashAlg);
                // Base64 keeps the signature printable, and the verify methods expect it in this
                // same form.
                return Convert.ToBase64String(signedBytes);
            }
            finally
            {
                Logger.Info("End");
            }
        }

    }
}
