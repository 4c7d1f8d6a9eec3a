/*
 * Serializable refund reason text owned by a business entity; Vt4Settings keeps a list of these in
 * Vt4RefundReasons.
 */
namespace Telsarel.Fortress.Libraries.Entities.Security {
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents a Vt4 Refund Reason
    /// </summary>
    [DataContract]
    public class Vt4RefundReason {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int BusinessEntityId { get; set; }

        [DataMember]
        public string RefundReason { get; set; }
    }
}
