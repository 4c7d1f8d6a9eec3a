using System;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Entity to make and manager user mappings for groups.
	/// </summary>
	[DataContract]
	public class UserGroup
	{
		#region Members

		/// <summary>
		/// A unique identifier for this mapping.
		/// </summary>
		[DataMember]
		public int Id { get; set; }
		/// <summary>
		/// The id of the user that is in the group.
		/// </summary>
		[DataMember]
		public int UserId { get; set; }
		/// <summary>
		/// The id of the group that the user is/is not in.
		/// </summary>
		[DataMember]
		public int GroupId { get; set; }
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
