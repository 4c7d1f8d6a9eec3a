/*
 * Names one member tied to a merchant and a merchant campaign, serialized as a data contract.
 */
namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	using System.Runtime.Serialization;

	/// <summary>
	/// This class represents a FTR Member
	/// </summary>
	[DataContract]
	public class Member
	{
		[DataMember]
		public int MerchantId { get; set; }

		[DataMember]
		public string FirstName { get; set; }

		[DataMember]
		public string LastName { get; set; }

		/// <summary>
		/// Unlike the int MerchantId, this Id is a string, so it is carried and compared as text.
		/// </summary>
		[DataMember]
		public string Id { get; set; }

		[DataMember]
		public int MerchantCampaignId { get; set; }
	}
}
