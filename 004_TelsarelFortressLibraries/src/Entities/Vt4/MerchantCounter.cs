/*
 * Holds a merchant's next sequence values for items, sales, invoice blocks, shelf categories,
 * modifiers, modifier sets and accessories. The class only stores these values; nothing here
 * increments or checks them.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	/// <summary>
	/// This class represents a Merchant Counter
	/// </summary>
	[DataContract]
	public class MerchantCounter
	{
		//Table columns
		[DataMember]
		public int MerchantId { get; set; }
		/// <summary>
		/// Each Next* field is a signed int and reads 0 when it is not set.
		/// </summary>
		[DataMember]
		public int NextItemNumber { get; set; }
		[DataMember]
		public int NextSaleNumber { get; set; }
		[DataMember]
		public int NextInvoiceBlock { get; set; }
		[DataMember]
		public int NextShelfCategory { get; set; }
		[DataMember]
		public int NextModifier { get; set; }
		[DataMember]
		public int NextModifierSet { get; set; }
		[DataMember]
		public int NextAccessory { get; set; }
	}
}
