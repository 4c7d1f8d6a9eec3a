using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    /// <summary>
    /// Describes the rule used to manage the expiration of the specific lifespan.
    /// </summary>
    [DataContract]
    public enum LifespanType
    {
        /// <summary>
        /// Not Needed
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Lifespan is valid until a specified DateTime is exceeded
        /// </summary>
        [EnumMember]
        Expiration = 10,

        /// <summary>
        /// Lifespan is valid for a specified duration once activated (prospective window of usage).
        /// </summary>
        [EnumMember]
        Window = 20,

        /// <summary>
        /// Lifespan is valid for a single use. Once used the lifespan is considered Expired.
        /// </summary>
        [EnumMember]
        SingleUse = 30
    }
}
