/*
 * Exercises AES with a random salt and keys read from encrypted settings, as well as AES with
 * explicit keys. It also covers block-wise RSA, RSA signatures checked against a list of public
 * keys, and salted SHA-512 hashing. Tests needing stored keys run inside a fixed test key
 * container that is disposed when its using block ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Telsarel.Libraries.Encryption;
using Xunit;
using RSA = Telsarel.Libraries.Encryption.RSA;

namespace Telsarel.Tests.Libraries
{
    public class EncryptionTests
    {
        [Fact]
        public void AES_with_auto_salt_takes_its_key_from_encrypted_settings_and_round_trips()
        {
            using (TestKeyContainer.Fixed())
            {
                var first = AES.EncryptWithAutoSalt("card data", "Test:Container", "Test:AesKey", "Test:AesIv");
                var second = AES.EncryptWithAutoSalt("card data", "Test:Container", "Test:AesKey", "Test:AesIv");
                // The same text encrypts differently each time because of the auto salt.
                // Decrypting the first result with the raw key and an IV derived from that key
                // gives the salt as a 36-character prefix in front of the plaintext.
                Assert.NotEqual(first, second);
                Assert.Equal("card data", AES.DecryptWithAutoSalt(second, "Test:Container", "Test:AesKey", "Test:AesIv"));
                const string key = "AQIDBAUGBwgJCgsMDQ4PEBESExQVFhcYGRobHB0eHyA=";
                Assert.Equal("card data", AES.Decrypt(first, key, AES.AutoGenerateIvFromKey(key)).Substring(36));
            }
        }

        [Fact]
        public void AES_refuses_missing_keys_and_wrong_keys()
        {
            var key = Convert.ToBase64String(new byte[32]);
            var iv = AES.AutoGenerateIvFromKey(key);
            Assert.Null(AES.Encrypt(null, key, iv));
            // A whitespace-only key is refused with ArgumentOutOfRangeException, while null
            // plaintext simply returns null.
            Assert.Throws<ArgumentOutOfRangeException>(() => AES.Encrypt("x", " ", iv));
            var cipher = AES.Encrypt("secret", key, iv);
            var otherKey = Convert.ToBase64String(Enumerable.Repeat((byte)7, 32).ToArray());
            // A different 32-byte key makes decryption throw CryptographicException instead of
            // returning altered text.
            Assert.Throws<CryptographicException>(() => AES.Decrypt(cipher, otherKey, iv));
        }

        [Fact]
        public void RSA_encrypts_in_length_prefixed_blocks_and_decrypts_them()
        {
            using (var key = new RSACryptoServiceProvider(1024))
            {
                var rsa = new RSA();
                var data = Enumerable.Range(0, 250).Select(i => (byte)i).ToArray();
                var cipher = rsa.Encrypt(key, data);
                // With a 1024-bit key, each block is 128 bytes of cipher text behind a 4-byte
                // length prefix. The default block size fits 250 bytes into three blocks. A block
                // size of 50 is accepted and 49 is refused.
                Assert.Equal(3 * (4 + 128), cipher.Length);
                Assert.Equal(data, rsa.Decrypt(key, cipher));
                Assert.Equal("héllo", rsa.DecryptString(key, rsa.EncryptString(key, "héllo", 50)));
                Assert.Throws<ArgumentOutOfRangeException>(() => rsa.Encrypt(key, data, 49));
                Assert.Null(rsa.Encrypt(key, null));
            }
        }

        [Fact]
        public void Signing_verifies_against_any_listed_public_key_and_rejects_changes()
        {
            using (var signer = new RSACryptoServiceProvider(1024))
            using (var other = new RSACryptoServiceProvider(1024))
            using (var publicOnly = new RSACryptoServiceProvider())
            {
                publicOnly.ImportParameters(signer.ExportParameters(false));
                var signature = Signing.SignString("manifest", signer, new SHA256CryptoServiceProvider());
                // The null entry and the non-matching key do not stop the check, which passes once
                // any listed key, here the public-only copy of the signer, verifies the signature.
                var keys = new List<RSACryptoServiceProvider> { null, other, publicOnly };

                Assert.True(Signing.VerifySignature("manifest", signature, new SHA256CryptoServiceProvider(), keys));
                Assert.False(Signing.VerifySignature("manifest!", signature, new SHA256CryptoServiceProvider(), keys));
                Assert.False(Signing.VerifySignature("manifest", signature, new SHA256CryptoServiceProvider(), new List<RSACryptoServiceProvider> { other }));
                Assert.Throws<ArgumentNullException>(() => Signing.VerifySignature("manifest", signature, null, keys));
                // A null hash algorithm throws ArgumentNullException, and a signature that is not
                // base64 throws FormatException.
                Assert.Throws<FormatException>(() => Signing.VerifySignature("manifest", "not base64!", new SHA256CryptoServiceProvider(), publicOnly));
            }
        }

        [Fact]
        public void Sha2_hashes_salt_then_text()
        {
            // The salt is placed before the text, and the result is UTF-8 encoded, hashed with
            // SHA-512 and returned as base64.
            var expected = Convert.ToBase64String(SHA512.Create().ComputeHash(Encoding.UTF8.GetBytes("saltpassword")));
            Assert.Equal(expected, new Sha2Algorithm().HashWithSalt("password".ToCharArray(), "salt"));
        }
    }
}
