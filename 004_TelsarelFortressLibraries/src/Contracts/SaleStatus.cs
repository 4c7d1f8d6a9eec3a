/*
 * Sale states for data contracts, numbered from 1, so a default zero value matches no named
 * member.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Contracts
{
    [DataContract]
    public enum SaleStatus
    {
        [EnumMember]
        Pending = 1,
        [EnumMember]
        Complete = 2,
        [EnumMember]
        Cancelled = 3,
        [EnumMember]
        CompletedOffline = 4
    }
}
