/*
 * Tender kinds whose data-contract names are set to their numeric strings, so serialized values
 * read "0" to "7" rather than member names. Renumbering a member changes the data sent. Unknown is
 * zero, the default.
 */
using System.Runtime.Serialization;
namespace Telsarel.Fortress.Libraries.Entities.Vt4.Enumerations
{
    [DataContract]
    public enum TenderType
    {
        [EnumMember(Value = "0")]
        Unknown = 0,

        [EnumMember(Value = "1")]
        Card = 1,

        [EnumMember(Value = "2")]
        Cash = 2,

        [EnumMember(Value = "3")]
        Check = 3,

        [EnumMember(Value = "4")]
        MemberAccount = 4,

        [EnumMember(Value = "5")]
        UtgControlledPinPad = 5,

        [EnumMember(Value = "6")]
        RoomCharge = 6,

        [EnumMember(Value = "7")]
        MemberCharge = 7,
    }
}
