/*
 * Status codes for a user, all exposed by data contracts under their member names; Valid is zero,
 * so an unset status reads as Valid rather than an error.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Enumerations
{
    /// <summary>
    /// Status/error codes assigned by the authentication/authorization service
    /// </summary>
    [DataContract]
    public enum UserStatus
    {
        [EnumMember]
        Valid = 0,
        [EnumMember]
        Invalid = 1,
        [EnumMember]
        InitialUse = 2,
        [EnumMember]
        Locked = 3,
        [EnumMember]
        Reset = 4,
        [EnumMember]
        Expired = 5,
        [EnumMember]
        AlreadyActive = 6,
        [EnumMember]
        PasswordExpired = 7
    }
}
