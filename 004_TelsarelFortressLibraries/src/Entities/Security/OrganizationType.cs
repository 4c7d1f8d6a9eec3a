namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Describes concepts such as manager, employee, etc.
	/// </summary>
	[DataContract]
	public class OrganizationType
	{
		#region Members

		/// <summary>
		/// Uniquely identifies an organization type.
		/// </summary>
		[DataMember]
		public int Id { get; set; }
		/// <summary>
		/// The description of the organization type.
		/// </summary>
		[DataMember]
		public string Description { get; set; }

		#endregion Members
	}
}
