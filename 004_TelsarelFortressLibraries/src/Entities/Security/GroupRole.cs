using System;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Entity to make and manage role mappings for groups.
	/// </summary>
	[DataContract]
	public class GroupRole
	{
		#region Members

		/// <summary>
		/// A unique identifier for this mapping
		/// </summary>
		[DataMember]
		public int Id { get; set; }
		/// <summary>
		/// The id of the group that is mapped.
		/// </summary>
		[DataMember]
		public int GroupId { get; set; }
		/// <summary>
		/// The id of the role that is mapped to the group.
		/// </summary>
		[DataMember]
		public int RoleId { get; set; }
		/// <summary>
		/// This is when the last update occured on a particular record.
		/// </summary>
		[DataMember]
		public DateTime LastUpdatedAt { get; set; }
		/// <summary>
		/// Identifies the last person to update that record.
		/// </summary>
		[DataMember]
		public int LastUpdatedBy { get; set; }

		#endregion Members
	}
}
