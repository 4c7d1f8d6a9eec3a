/*
 * Groups one sale's header, its line items and its tenders into a single data contract, so all
 * three serialize and travel together.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class SaleInfo
    {
        #region Properties
        [DataMember]
        public Sale Sale { get; set; }  //vt_Vt4.Sale

        [DataMember]
        public List<SaleItem> SaleItems { get; set; }  //vt_Vt4.SaleItem

        [DataMember]
        public List<Tender> Tenders { get; set; }  //vt_Vt4.Tender
        #endregion
    }
}
