using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Security.Enumerations
{
    /// <summary>
    /// Specifies the version number of the Salt algorithm used to salt & hash a UPC.
    /// </summary>
    [DataContract]
    public enum SaltAlgorithmVersion
    {
        /// <summary>
        /// The original hard coded hash algorithm was SHA-512 (400 iterations, & a 250 character salt)
        /// </summary>
        [EnumMember(Value = "0")]
        Original = 0,

        /// <summary>
        /// Sha-512 (400 iterations, & a 444 character salt) that uses the generated GUID on User Inset
        /// </summary>
        [EnumMember(Value = "1")]
        Sha2WithGuid = 1,
    }
}
