/*
 * Permission bits that combine with bitwise OR, each a separate power of two; for example View |
 * Edit is 3, and None is no bits.
 */
using System;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Enumerations
{
    [Flags]
    [DataContract]
    public enum Permission
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        View = 1,
        [EnumMember]
        Edit = 2,
        [EnumMember]
        Grant = 4,
        [EnumMember]
        Enabled = 8,
        [EnumMember]
        Delete = 16
    }
}
