namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Entity that models the member count for each of the three points on a group
	/// </summary>
	[DataContract]
	public class GroupMetadata
	{
		/// <summary>
		/// These string keys are kept separate from the count properties, and USERS_KEY,
		/// BUSINESS_ENTITIES_KEY and ROLES_KEY are meant to line up with UserCount,
		/// BusinessEntityCount and RoleCount. The business entity key reads "Organizations", so any
		/// code that matches on it must use that exact text.
		/// </summary>
		public const string USERS_KEY = "Users";
		public const string BUSINESS_ENTITIES_KEY = "Organizations";
		public const string ROLES_KEY = "Roles";

		#region Members

		/// <summary>
		/// This is that group id we're calculating metadata for.
		/// </summary>
		[DataMember]
		public int GroupId { get; set; }
		/// <summary>
		/// The number of users in the group.
		/// </summary>
		[DataMember]
		public int UserCount { get; set; }
		/// <summary>
		/// The number of business entities in the group.
		/// </summary>
		[DataMember]
		public int BusinessEntityCount { get; set; }
		/// <summary>
		/// The number of roles in the group.
		/// </summary>
		[DataMember]
		public int RoleCount { get; set; }

		#endregion Members
	}
}
