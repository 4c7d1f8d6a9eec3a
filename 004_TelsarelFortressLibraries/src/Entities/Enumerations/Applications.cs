using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Enumerations
{
    /// <summary>
    /// Utilized as the Security.Role.ApplicationId
    /// same as ApplicationGroups enumeration, IMPORTANT: to have this
    /// enumeration and security.application table to be in sync.
    /// so that casting both simple values (ApplicationId/CollectionValueId)
    /// would assume the same simple or primay value.
    /// </summary>
    [DataContract]
    public enum Applications
    {
        /// <summary>
        /// Ids here differ from ApplicationGroups (Fortress is 3 here, 1 there), so never cast one
        /// enum to the other.
        /// </summary>
        [EnumMember(Value = "1")]
        VT4Mobile = 1,

        [EnumMember(Value = "2")]
        VT4Web = 2,

        [EnumMember(Value = "3")]
        Fortress = 3,

        [EnumMember(Value = "4")]
        welbetor = 4,
    };
}
