using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Enumerations
{
    /// <summary>
    /// Utilized as the Security.Application.ApplicationGroupId
    ///
    /// IMPORTANT: This "enum" and Security.ApplicationGroups MUST remain in sync.
    ///  The id of each should map 1:1 between both the enum and the table.
    ///  This convention allows for us to cast the enum to its corresponding db record id and
    ///  represents a weaker coupling between these values alleviating the need to query a table.
    /// </summary>
    [DataContract]
    public enum ApplicationGroups
    {
        /// <summary>
        /// The explicit Value makes the wire name the numeric id, so renaming a member leaves
        /// serialized data readable.
        /// </summary>
        [EnumMember(Value = "1")]
        Fortress = 1,

        [EnumMember(Value = "2")]
        VT4 = 2,

        [EnumMember(Value = "3")]
        welbetor = 3,

        [EnumMember(Value = "4")]
        SSO = 4
    };
}
