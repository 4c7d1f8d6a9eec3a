using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	/// <summary>
	/// This class represents a Merchant Campaign
	/// </summary>
	[DataContract]
	public class MerchantCampaign
	{
		//Table columns
		[DataMember]
		public int MerchantId { get; set; }
		/// <summary>
		/// RowCount can exceed Members.Count when the member list is returned one page at a time.
		/// </summary>
		[DataMember]
		public int RowCount { get; set; }
		[DataMember]
		public List<Member> Members { get; set; }
	}
}
