using System;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	/// <summary>
	/// This class represents a link between a Merchant and a Tender Type
	/// </summary>
	[DataContract]
	public class MerchantTenderType
	{
		//Table columns
		[DataMember]
		public int MerchantId { get; set; }
		/// <summary>
		/// Pairs a merchant with a tender type and switches it on or off.
		/// </summary>
		[DataMember]
		public int TenderTypeId { get; set; }
		[DataMember]
		public bool Enabled { get; set; }
	}
}
