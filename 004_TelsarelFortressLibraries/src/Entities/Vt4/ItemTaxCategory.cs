using System;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	/// <summary>
	/// This class represents an Item Tax Category
	/// </summary>
	[DataContract]
	public class ItemTaxCategory
	{
		//Table columns
		[DataMember]
		public int MerchantId { get; set; }
		/// <summary>
		/// One item can hold several rows, each pairing it with one TaxCode.
		/// </summary>
		[DataMember]
		public int ItemNumber { get; set; }
		[DataMember]
		public string TaxCode { get; set; }
		[DataMember]
		public DateTime LastUpdateDateTime { get; set; }
		[DataMember]
		public int LastUpdateUserId { get; set; }
	}
}
