/*
 * Checks a two-level signing scheme. A master key signs a signer's public key held in a
 * SigningKey, the signer key signs file bytes, and tasks are signed in a chain where each
 * signature takes the previous task's hash. Each part is checked both ways: valid input verifies,
 * while tampered content, a wrong key or a wrong predecessor is refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Entities;
using Xunit;
using WelbetorTask = Telsarel.Services.Welbetor.Libraries.Entities.Task;

namespace Telsarel.Tests.Welbetor
{
    public class SigningTests
    {
        /// <summary>
        /// Serializes only the exponent and modulus with BinaryFormatter and Base64-encodes the
        /// bytes, which gives the PublicKey text that SigningKey verifies here.
        /// </summary>
        internal static string ToBase64PublicKey(RSAParameters parameters)
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, new RSAParameters { Exponent = parameters.Exponent, Modulus = parameters.Modulus });
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        [Fact]
        public void W2_signed_file_and_task_chain_verify_and_tampering_is_refused()
        {
            var master = new RSACryptoServiceProvider(2048);
            var signer = new RSACryptoServiceProvider(2048);
            var key = new SigningKey { Active = true, PublicKey = ToBase64PublicKey(signer.ExportParameters(false)) };
            // The master signs the decoded PublicKey bytes with the shared hash algorithm, so
            // HasValidSignature accepts the master's public key and rejects the signer's.
            key.PublicKeySignature = Convert.ToBase64String(master.SignData(Convert.FromBase64String(key.PublicKey), SigningKey.GetWelbetorHashAlgorithm()));
            Assert.True(key.HasValidSignature(master.ExportParameters(false), SigningKey.GetWelbetorHashAlgorithm()));
            Assert.False(key.HasValidSignature(signer.ExportParameters(false), SigningKey.GetWelbetorHashAlgorithm()));

            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "agent package");
                // SignBytes returns the hash it signed, and it must equal HashFile of the same
                // file.
                var (hash, signature) = FileSigningHelper.SignBytes(File.ReadAllBytes(file), signer.ExportParameters(true));
                Assert.Equal(hash, FileSigningHelper.HashFile(file));
                Assert.True(FileSigningHelper.IsAuthentic(file, hash, signature, new List<SigningKey> { key }));

                // Appending one character changes the file hash, so the stored hash and signature
                // no longer match.
                File.AppendAllText(file, "!");
                Assert.False(FileSigningHelper.IsAuthentic(file, hash, signature, new List<SigningKey> { key }));
            }
            finally
            {
                File.Delete(file);
            }

            var first = new WelbetorTask { BatchId = 1, Instructions = "{\"a\":1}" };
            var second = new WelbetorTask { BatchId = 1, Instructions = "{\"b\":2}" };
            // The first task has no predecessor, so null is passed as the previous hash; the
            // second is chained to first.Hash.
            first.SignTask(null, signer.ExportParameters(true));
            second.SignTask(first.Hash, signer.ExportParameters(true));
            Assert.True(first.IsAuthentic(null, signer.ExportParameters(false)));
            Assert.True(second.IsAuthentic(first.Hash, signer.ExportParameters(false)));
            // Verifying the second task without its predecessor's hash fails, so the link is part
            // of what is signed.
            Assert.False(second.IsAuthentic(null, signer.ExportParameters(false)));

            // Changing the instructions after signing makes verification fail.
            second.Instructions = "{\"b\":3}";
            Assert.False(second.IsAuthentic(first.Hash, signer.ExportParameters(false)));
        }
    }
}
