using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Enumerations
{
    /// <summary>
    /// Specifies the authentication token types
    /// Must keep this aligned with tokentype table; you can not change alread existing enum's value mapping!
    /// </summary>
    [DataContract]
    public enum TokenType
    {
        /// <summary>
        /// Unknown has no EnumMember attribute, so a DataContract serializer rejects it on the
        /// wire.
        /// </summary>
        Unknown = 0,

        [EnumMember]
        Access = 1,

        [EnumMember]
        Authorization = 2
    };
}
