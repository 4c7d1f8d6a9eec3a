using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Enumerations
{
    /// <summary>
    /// Defines what kind of User we are dealing with
    /// Must keep this aligned with usertype table; you can not change alread existing enum's value mapping!
    /// </summary>
    [DataContract]
    public enum UserType
    {
        /// <summary>
        /// Wire names are the numeric strings, so renaming a member does not change serialized
        /// data.
        /// </summary>
        [EnumMember(Value = "0")]
        Standard = 0,

        [EnumMember(Value = "1")]
        System = 1,

        [EnumMember(Value = "2")]
        Ephemeral = 2
    }
}
