namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Entity for displaying managable merchant information
	/// </summary>
	[DataContract]
	public class ManageableMerchant
	{
		// *Don't change this via codegen
		#region Members

		/// <summary>
		/// Uniquely identifies a business entity.
		/// </summary>
		[DataMember]
		public int Id { get; set; }
		/// <summary>
		/// The name of the business entity.
		/// </summary>
		[DataMember]
		public string Name { get; set; }

		#endregion Members
	}
}
