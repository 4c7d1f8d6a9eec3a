/*
 * Holds one extra name and value pair for a tender, linked by TenderId. Both the name and the
 * value are free-form strings.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class TenderMetadata
    {
        #region Properties

        [DataMember]
        public int Id { get; set; } //vt_Vt4.TenderMetadata.Id

        [DataMember]
        public int TenderId { get; set; } //vt_Vt4.TenderMetadata.TenderId

        [DataMember]
        public string ColumnName { get; set; } //vt_Vt4.TenderMetadata.ColumnName

        [DataMember]
        public string ColumnValue { get; set; } //vt_Vt4.TenderMetadata.ColumnValue
        #endregion
    }
}
