/*
 * Data-contract categories of service faults, serialized by member name. They cover access,
 * argument, SQL, timeout, unhandled, unknown, authentication, lookup, unprocessable entity and
 * conflict failures.
 */
using System.Runtime.Serialization;

namespace Telsarel.Communication.Hosting
{
    [DataContract]
    public enum FaultType
    {
        [EnumMember]
        Access,
        [EnumMember]
        Argument,
        [EnumMember]
        Sql,
        [EnumMember]
        Timeout,
        [EnumMember]
        Unhandled,
        [EnumMember]
        Unknown,
        [EnumMember]
        Authentication,
        [EnumMember]
        DotnToken,
        [EnumMember]
        NotFound,
        [EnumMember]
        UnprocessableEntity,
        [EnumMember]
        Conflict
    }
}
