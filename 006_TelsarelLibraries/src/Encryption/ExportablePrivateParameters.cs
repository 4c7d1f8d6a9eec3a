using System;
using System.Security.Cryptography;

namespace Telsarel.Libraries.Encryption
{
    /// <summary>
    /// Represents <see cref="RSAParameters" /> but makes the private key component
    /// exportable using a standard XML serializer
    /// </summary>
    [Serializable]
    public struct ExportablePrivateParameters
    {
        /// <summary>
        /// The D.
        /// </summary>
        public byte[] D;

        /// <summary>
        /// The DP.
        /// </summary>
        public byte[] DP;

        /// <summary>
        /// The DQ.
        /// </summary>
        public byte[] DQ;

        /// <summary>
        /// The exponent.
        /// </summary>
        public byte[] Exponent;

        /// <summary>
        /// The inverse q.
        /// </summary>
        public byte[] InverseQ;

        /// <summary>
        /// The modulus.
        /// </summary>
        public byte[] Modulus;

        /// <summary>
        /// The p.
        /// </summary>
        public byte[] P;

        /// <summary>
        /// The q.
        /// </summary>
        public byte[] Q;
    }
}
