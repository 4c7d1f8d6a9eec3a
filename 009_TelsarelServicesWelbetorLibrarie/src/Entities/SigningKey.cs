using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

using Telsarel.Libraries.Encryption;
using RSA = Telsarel.Libraries.Encryption.RSA;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [DataContract]
    public class SigningKey
    {
        public const string MASTER_KEY_LOOKUP_KEY_VALUE = "master_key";

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string PublicKey { get; set; }

        [DataMember]
        public string LookupKey { get; set; }

        [DataMember]
        public string PublicKeySignature { get; set; }

        [NonSerialized]
        public string PrivateKey;

        [DataMember]
        public bool Active { get; set; }

        /// <summary>
        /// Create the RSAParameters object from the instance's public key.
        /// </summary>
        /// <returns>RSAParameters</returns>
        public RSAParameters ExtractPublicKey()
        {
            return ExtractPublicKey(PublicKey);
        }

        /// <summary>
        /// RSA crypto usually uses the SHA-512 or SHA-256 algorithm.
        /// </summary>
        /// <returns>HashAlgorithm</returns>
        public static HashAlgorithm GetWelbetorHashAlgorithm()
        {
            return new SHA512CryptoServiceProvider();
        }

        /// <summary>
        /// Create the RSAParameters object from the supplied public key string.
        /// </summary>
        /// <param name="publicKeyBase64Encoded">string</param>
        /// <returns>RSAParameters</returns>
        public static RSAParameters ExtractPublicKey(string publicKeyBase64Encoded)
        {
            using (var stream = new MemoryStream(Convert.FromBase64String(publicKeyBase64Encoded)))
            {
                return (RSAParameters)new BinaryFormatter().Deserialize(stream);
            }
        }

        /// <summary>
        /// Extract RSAParameters information from a private key.
        /// </summary>
        /// <param name="keyContainerName">A secret/high-entropy token used to encrypt the RSAParameters object.</param>
        /// <returns>RSAParameters</returns>
        public RSAParameters ExtractPrivateKey(string keyContainerName)
        {
            var privateKeyBytesDecrypted = new byte[] { };

            if (keyContainerName != null)
            {
                var rsa = new RSA();

                var privateKeyBytesEncrypted = Convert.FromBase64String(PrivateKey);

                privateKeyBytesDecrypted = rsa.Decrypt(keyContainerName, privateKeyBytesEncrypted);
            }
            else
            {
                privateKeyBytesDecrypted = Convert.FromBase64String(PrivateKey);
            }

            using (var stream = new MemoryStream(privateKeyBytesDecrypted))
            {
                ExportablePrivateParameters exportablePrivateParameters =
                    (ExportablePrivateParameters)new BinaryFormatter().Deserialize(stream);

                return exportablePrivateParameters.ToRSAParameters();
            }

        }

        /// <summary>
        /// Serializes and encrypts an RSAParameters object so that it can be transmitted as a string.
        /// </summary>
        /// <param name="keyContainerName">A secret/high-entropy token used to encrypt the RSAParameters object.</param>
        /// <param name="rsaParameters">The RSAParameters to be serialized and encrypted.</param>
        public void InjectPrivateKey(string keyContainerName, RSAParameters rsaParameters)
        {
            if (keyContainerName == null)
            {
                throw new ArgumentNullException("keyContainerName",
                                                "A key container name is required for encrypting the RSAParameters.");
            }

            // make the RSAParameters serializable so we can send over network and not expose to plain text (RSAParameters.ToString() does that and is bad)
            ExportablePrivateParameters exportablePrivateParameters = rsaParameters.ToExportablePrivateParameters();

            byte[] serializedRsaParameters = null;
            string base64RsaParameters;

            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, exportablePrivateParameters);
                stream.Close();

                serializedRsaParameters = stream.ToArray();
            }

            // encrypt ExportablePrivateParameters object with the guid so we can send it over network
            var rsa = new RSA();
            byte[] encryptedRsaParameters = rsa.Encrypt(keyContainerName, serializedRsaParameters, 100);

            base64RsaParameters = Convert.ToBase64String(encryptedRsaParameters);

            PrivateKey = base64RsaParameters;
        }

        /// <summary>
        /// Uses the publicKeyForVerification param to verify that the public key contained in this instance
        /// matches the signature contained in this instance.
        /// </summary>
        /// <param name="publicKeyForVerification">The public key used for verification of the signature.</param>
        /// <returns>True if the signature checks out, false if it fails.</returns>
        public bool HasValidSignature(RSAParameters publicKeyForVerification, HashAlgorithm hashAlgorithm)
        {
            var provider = new RSACryptoServiceProvider();
            provider.ImportParameters(publicKeyForVerification);

            byte[] publicKeyBytes = Convert.FromBase64String(PublicKey);
            byte[] publicKeySignatureBytes = Convert.FromBase64String(PublicKeySignature);

            return provider.VerifyData(publicKeyBytes, hashAlgorithm, publicKeySignatureBytes);
        }
    }
}
