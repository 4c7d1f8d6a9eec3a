namespace Telsarel.Fortress.Libraries.Entities.Security {
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents a PMS Type.
    /// </summary>
    [DataContract]
    public class PMS {
        /// <summary>
        /// The Primary Key value.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// The Display Name.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }
    }
}
