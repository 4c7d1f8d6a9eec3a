/*
 * Encrypts and decrypts strings with AES, taking key and IV as Base64 text and producing Base64
 * ciphertext. Encrypt and Decrypt do the raw work. The AutoSalt pair first reads a key-container
 * name from settings, then loads the key and IV from encrypted settings in that container and
 * hands them on. Encryption puts a fresh GUID string in front of the plaintext, and decryption
 * cuts the same number of leading characters off, so both sides depend on AutoSaltLength. Null
 * input yields null, and failures are logged at Info and rethrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Telsarel.Libraries.Arguments;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Settings;

namespace Telsarel.Libraries.Encryption
{
    public static class AES
    {
        /// <summary>
        /// Length of a GUID in Guid.ToString()'s default hyphenated form, which is 36 characters
        /// (32 hex digits plus 4 hyphens). The salt in EncryptWithAutoSalt is made with the same
        /// ToString call, so this is exactly the number of characters DecryptWithAutoSalt strips.
        /// </summary>
        private static readonly int AutoSaltLength = Guid.NewGuid().ToString().Length;
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Salts and encrypts input with a key and IV looked up by setting name. Its output is
        /// meant for DecryptWithAutoSalt, because a plain Decrypt call returns the text with the
        /// 36-character salt still in front.
        /// </summary>
        public static string EncryptWithAutoSalt(string input, string keyContainerNameSettingName, string secretKeySettingName, string ivSettingName)
        {
            Logger.Info( "Begin: Parameters: keyContainerNameSettingName={0}, secretKeySettingName={1}, ivSettingName={2}", keyContainerNameSettingName, secretKeySettingName, ivSettingName );
            try
            {

                ArgumentHelpers.GuardAgainstNullOrWhiteSpace(keyContainerNameSettingName, nameof(keyContainerNameSettingName));
                ArgumentHelpers.GuardAgainstNullOrWhiteSpace(ivSettingName, nameof(ivSettingName));

                // Null input returns null before any setting is read, and the finally block still
                // logs End.
                if (input == null)
                {
                    return null;
                }

                try
                {
                    if (Logger.IsDebugEnabled) { Logger.Debug("Loading settings."); }

                    // Load our settings from the keystore file
                    var containerName = SettingsHelper.GetStringSetting(keyContainerNameSettingName);
                    if (Logger.IsDebugEnabled) { Logger.Debug(string.Format("Found containerName={0}", containerName)); }

                    if (Logger.IsDebugEnabled) { Logger.Debug( string.Format( "Loading encrypted setting with name: {0}.", secretKeySettingName ) ); }
                    // The key and IV are looked up inside the container named by the first
                    // setting. They must be Base64 text, since Encrypt decodes them.
                    var secretKey = SettingsHelper.GetEncryptedStringSetting(containerName, secretKeySettingName);

                    if (Logger.IsDebugEnabled) { Logger.Debug( string.Format( "Loading encrypted setting with name: {0}.", ivSettingName ) ); }
                    var iv = SettingsHelper.GetEncryptedStringSetting(containerName, ivSettingName);

                    // Generate a salt, prepend it to our input
                    var saltedString = Guid.NewGuid().ToString() + input;

                    if (Logger.IsDebugEnabled) { Logger.Debug("Preparing to encrypt the salted text."); }

                    // Example: input "abc" becomes a 39-character string, 36 for the GUID plus 3.
                    // A new GUID on each call changes the first plaintext block, so the same text
                    // encrypted twice with the same key and IV gives different ciphertexts.
                    return AES.Encrypt(saltedString, secretKey, iv);
                }
                catch (Exception ex)
                {
                    Logger.Info("An error occured during encryption.", ex);
                    throw;
                }
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Encrypts input with the decoded key and IV and returns Base64. The text becomes bytes
        /// through the given encoding, or UTF-8 when none is passed, and Decrypt needs the same
        /// encoding to recover it.
        /// </summary>
        public static string Encrypt(string input, string keyBase64Encoded, string ivBase64Encoded, Encoding encoding = null)
        {
            Logger.Info("Begin");

            try
            {
                ArgumentHelpers.GuardAgainstNullOrWhiteSpace(keyBase64Encoded, nameof(keyBase64Encoded));
                ArgumentHelpers.GuardAgainstNullOrWhiteSpace(ivBase64Encoded, nameof(ivBase64Encoded));

                if (input == null)
                {
                    return null;
                }

                if (encoding == null)
                {
                    encoding = Encoding.UTF8;
                }

                try
                {
                    if (Logger.IsDebugEnabled) { Logger.Debug("Extracting bytes from Base64 encoded key."); }
                    // The key must decode to 16, 24 or 32 bytes and the IV to 16 bytes. Other
                    // sizes make CreateEncryptor throw, and text that is not Base64 throws
                    // FormatException here.
                    var key = Convert.FromBase64String(keyBase64Encoded);

                    if (Logger.IsDebugEnabled) { Logger.Debug("Extracting bytes from Base64 encoded iv."); }
                    var iv = Convert.FromBase64String(ivBase64Encoded);

                    if (Logger.IsDebugEnabled) { Logger.Debug("Extracting bytes as " + encoding.GetType().Name + " encoding from input string."); }
                    var sourceTextBytes = encoding.GetBytes(input);

                    // AesCryptoServiceProvider defaults to CBC mode with PKCS7 padding, so the
                    // ciphertext is always a whole number of 16-byte blocks and at least one block
                    // long.
                    using (AesCryptoServiceProvider csp = new AesCryptoServiceProvider())
                    {
                        if (Logger.IsDebugEnabled) { Logger.Debug("Creating encryptor."); }

                        using (var encryptor = csp.CreateEncryptor(key, iv))
                        {
                            using (var msEncrypt = new MemoryStream())
                            {
                                using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                                {

                                    if (Logger.IsDebugEnabled) { Logger.Debug("Encrypting..."); }
                                    csEncrypt.Write(sourceTextBytes, 0, sourceTextBytes.Length);
                                    // FlushFinalBlock writes the last, padded block into the
                                    // memory stream. Reading msEncrypt before this would miss that
                                    // block and give ciphertext that cannot be decrypted.
                                    csEncrypt.FlushFinalBlock();

                                    var cipher = msEncrypt.ToArray();

                                    if (Logger.IsDebugEnabled) { Logger.Debug("Base64 encoding cipher_text bytes."); }
                                    // Example: 5 UTF-8 bytes pad to one 16-byte block, which is 24
                                    // Base64 characters. Exactly 16 bytes gain a full padding
                                    // block, giving 32 bytes and 44 Base64 characters.
                                    return Convert.ToBase64String(cipher);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Info("An error occured during encryption.", ex);
                    throw;
                }
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Reverses EncryptWithAutoSalt. It loads the same three settings in the same way,
        /// decrypts, then drops the salt, so both calls must be given the same setting names.
        /// </summary>
        public static string DecryptWithAutoSalt(string input, string keyContainerNameSettingName, string secretKeySettingName, string ivSettingName)
        {
            Logger.Info(string.Format("Begin, Args: input: {0} keyContainerNameSettingName: {1}, secretKeySettingName: {2}, ivSettingName: {3}", input, keyContainerNameSettingName, secretKeySettingName, ivSettingName));
            try
            {
                ArgumentHelpers.GuardAgainstNullOrWhiteSpace(keyContainerNameSettingName, nameof(keyContainerNameSettingName));
                ArgumentHelpers.GuardAgainstNullOrWhiteSpace(secretKeySettingName, nameof(secretKeySettingName));

                if (input == null)
                {
                    return null;
                }

                try
                {
                    if (Logger.IsDebugEnabled) { Logger.Debug("Loading settings."); }

                    // Load our settings from the keystore file
                    var containerName = SettingsHelper.GetStringSetting(keyContainerNameSettingName);
                    if (Logger.IsDebugEnabled) { Logger.Debug(string.Format("Found containerName={0}", containerName)); }

                    if (Logger.IsDebugEnabled) { Logger.Debug( string.Format( "Loading encrypted setting with name: {0}.", secretKeySettingName ) ); }
                    var secretKey = SettingsHelper.GetEncryptedStringSetting(containerName, secretKeySettingName);

                    if (Logger.IsDebugEnabled) { Logger.Debug( string.Format( "Loading encrypted setting with name: {0}.", ivSettingName ) ); }
                    var iv = SettingsHelper.GetEncryptedStringSetting(containerName, ivSettingName);

                    if (Logger.IsDebugEnabled) { Logger.Debug("Preparing to decrypt the salted text."); }

                    var decryptedSaltedString = AES.Decrypt(input, secretKey, iv);

                    // Only the length is checked, not whether the leading characters form a GUID.
                    // Any decrypted text of 36 or more characters passes and has its first 36
                    // removed.
                    if (decryptedSaltedString.Length < AES.AutoSaltLength)
                    {
                        throw new InvalidOperationException("The input does not seem to have had an auto-salt appended to it. Or the auto-salt format has chagned.");
                    }

                    if (Logger.IsDebugEnabled) { Logger.Debug("Cleaving the salt."); }

                    // Example: a 39-character decrypted string (salt plus "abc") yields "abc". A
                    // salted empty string is exactly 36 characters long and yields an empty
                    // string.
                    return decryptedSaltedString.Substring(AES.AutoSaltLength);
                }
                catch (Exception ex)
                {
                    Logger.Info("An error occured during decryption.", ex);
                    throw;
                }
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Decodes key, IV and ciphertext from Base64 and decrypts them in one call. The plaintext
        /// bytes are read with the given encoding, UTF-8 by default.
        /// </summary>
        public static string Decrypt(string input, string keyBase64Encoded, string ivBase64Encoded, Encoding encoding = null)
        {
            Logger.Info("Begin");

            try
            {
                ArgumentHelpers.GuardAgainstNullOrWhiteSpace(keyBase64Encoded, nameof(keyBase64Encoded));
                ArgumentHelpers.GuardAgainstNullOrWhiteSpace(ivBase64Encoded, nameof(ivBase64Encoded));

                if (input == null)
                {
                    return null;
                }

                if (encoding == null)
                {
                    encoding = Encoding.UTF8;
                }

                try
                {
                    if (Logger.IsDebugEnabled) { Logger.Debug("Extracting bytes from Base64 encoded key."); }
                    var key = Convert.FromBase64String(keyBase64Encoded);

                    if (Logger.IsDebugEnabled) { Logger.Debug("Extracting bytes from Base64 encoded iv."); }
                    var iv = Convert.FromBase64String(ivBase64Encoded);

                    if (Logger.IsDebugEnabled) { Logger.Debug("Extracting bytes from Base64 encoded input string."); }
                    var cipher = Convert.FromBase64String(input);

                    using (AesCryptoServiceProvider csp = new AesCryptoServiceProvider())
                    {
                        if (Logger.IsDebugEnabled) { Logger.Debug("Creating decryptor."); }
                        using (var decryptor = csp.CreateDecryptor(key, iv))
                        {
                            if (Logger.IsDebugEnabled) { Logger.Debug("Decrypting to " + encoding.GetType().Name + " encoding type..."); }
                            // TransformFinalBlock decrypts the whole ciphertext at once and strips
                            // the PKCS7 padding. Ciphertext whose length is not a multiple of 16
                            // throws, and a wrong key usually fails the padding check with a
                            // CryptographicException.
                            var cleartextBytes = decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
                            return encoding.GetString(cleartextBytes);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Info("An error occured during decryption.", ex);
                    throw;
                }
            }
            finally
            {
                Logger.Info("End");
            }
        }

        /// <summary>
        /// Derives a 16-byte IV from a key by encrypting one fixed 16-byte block with that key in
        /// ECB mode and returning the Base64 result, so the same key always gives the same IV. Null
        /// or non-Base64 keys throw straight to the caller.
        /// </summary>
        public static string AutoGenerateIvFromKey(string keyBase64Encoded)
        {
            var keyAsBytes = Convert.FromBase64String(keyBase64Encoded);

            string retVal;
            using (AesManaged algorithm = new AesManaged())
            {
                algorithm.Key = keyAsBytes;
                // In ECB mode the IV property plays no part in the cipher. Here it serves only as
                // the fixed plaintext block written below.
                algorithm.IV = new Byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
                algorithm.Mode = System.Security.Cryptography.CipherMode.ECB;
                algorithm.Padding = PaddingMode.None;

                using (var encrypter = algorithm.CreateEncryptor())
                {
                    using (var stream = new MemoryStream())
                    {
                        using (var encrypt = new CryptoStream(stream, encrypter, CryptoStreamMode.Write))
                        {
                            // Leaving this using block disposes the CryptoStream, which flushes
                            // the single block into stream and closes it. MemoryStream.ToArray
                            // still works after that.
                            encrypt.Write(algorithm.IV, 0, 16);
                        }
                        stream.Close();
                        var buffer = stream.ToArray();

                        var iv = new byte[16];
                        Array.Copy(buffer, iv, 16);

                        retVal = Convert.ToBase64String(iv);
                    }
                }
            }

            return retVal;
        }
    }
}
