/*
 * Carries a sale's subtotal, tax and tip together with its refundable items (Id, Quantity) and
 * tenders (Id, Amount, Tip). SaleDetail exposes it as RefundableInformation.
 */
using System.Collections.Generic;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	using System.Runtime.Serialization;

	/// <summary>
	/// This class represents a Sale.
	/// </summary>
	[DataContract]
    public class RefundableSaleInfo
    {
        [DataMember]
        public decimal SubTotal { get; set; }

        [DataMember]
        public decimal Tax { get; set; }

        [DataMember]
        public decimal Tip { get; set; }

        /// <summary>
        /// Both lists stay null until they are filled, and nothing here checks them against
        /// SubTotal or Tip.
        /// </summary>
        [DataMember]
        public List<RefundableSaleItem> RefundableSaleItems { get; set; }

        [DataMember]
        public List<RefundableTender> RefundableTenders { get; set; }
    }
}
