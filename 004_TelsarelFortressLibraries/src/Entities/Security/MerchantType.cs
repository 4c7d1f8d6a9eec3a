namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Describes a predefined set of merchant concepts such as POS, internet, mobile, etc...
	/// </summary>
	[DataContract]
	public class MerchantType
	{
		#region Members

		/// <summary>
		/// Uniquely identifies a merchant type.
		/// </summary>
		[DataMember]
		public int Id { get; set; }
		/// <summary>
		/// The description of the configuration code that this configuration
		/// belongs to.
		/// </summary>
		/// <remarks>00108 Database Configuration</remarks>
		[DataMember]
		public string Description { get; set; }

		#endregion Members
	}
}
