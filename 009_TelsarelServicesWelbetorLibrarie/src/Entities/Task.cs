/*
 * Task tied to a component and machine, with an optional earliest run time, that is signed as part
 * of a chain. SignTask builds a string from GetJoinedComponents and the previous task's hash and
 * hashes its UTF-8 bytes. It stores the base64 hash in Hash and an RSA signature of that hash in
 * Signature. IsAuthentic rebuilds the same hash and checks the signature with a public key. Both
 * methods rely on BaseTask's GetJoinedComponents and WelbetorTaskHashingAlgorithm, so any change
 * there changes every hash.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

using Telsarel.Libraries.Encryption;
using Telsarel.Libraries.Mapping;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    [DataContract]
    public class Task : BaseTask
    {
        [DataMember]
        public int ComponentId { get; set; }

        [DataMember]
        [MappingAlias(AllowedDirections = MappingDirection.FromPersistenceOrExplicitlyToEntity)]
        public Component Component { get; set; }

        [DataMember]
        public DateTime? RunAfter { get; set; }

        [DataMember]
        public Guid MachinePermanentId { get; set; }

        public void SignTask(string previousTaskHash, RSAParameters privateKeyParameters)
        {
            string handshake = GetJoinedComponents(previousTaskHash);

            var provider = WelbetorTaskHashingAlgorithm();
            var bytes = new UTF8Encoding().GetBytes(handshake);
            string hash = Convert.ToBase64String(provider.ComputeHash(bytes));

            Hash = hash;

            var rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(privateKeyParameters);

            // The signature covers the base64 hash text, not the raw handshake bytes.
            string signature = Signing.SignString(hash, rsa, WelbetorTaskHashingAlgorithm());

            Signature = signature;
        }

        public bool IsAuthentic(string previousTaskHash, RSAParameters publicKeyParameters)
        {
            string handshake = GetJoinedComponents(previousTaskHash);

            var provider = WelbetorTaskHashingAlgorithm();
            var bytes = new UTF8Encoding().GetBytes(handshake);
            string hash = Convert.ToBase64String(provider.ComputeHash(bytes));

            // Returns false before any RSA work when a field or the previous hash differs from
            // what was signed.
            if (Hash != hash)
            {
                return false;
            }

            var rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(publicKeyParameters);

            return Signing.VerifySignature(Hash, Signature, WelbetorTaskHashingAlgorithm(), rsa);
        }
    }
}
