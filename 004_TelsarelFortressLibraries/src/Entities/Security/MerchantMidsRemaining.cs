namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Entity that manages the displaying of the MIDs availble for this Location Manager
	/// </summary>
	[DataContract]
	public class MerchantMidsRemaining
	{
		/// <summary>
		/// This is the amount of merchants allowed.
		/// </summary>
		[DataMember]
		public int MerchantsAllowed { get; set; }

		/// <summary>
		/// This is the amount of merchants remaining given the service count the location has, and the number of merchants they can currently create.
		/// </summary>
		[DataMember]
		public int MerchantsRemaining { get; set; }

		/// <summary>
		/// Number of Merchants currently connected to this location as a location manager.
		/// </summary>
		[DataMember]
		public int MerchantsUsed { get; set; }
	}
}
