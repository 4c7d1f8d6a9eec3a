using System;
using System.Collections.Generic;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using Telsarel.Libraries.Validation;
	using System.Runtime.Serialization;

	/// <summary>
	/// A group/role pair with all its business entity ids collapsed into one list. The ids are
	/// documented as ascending, so code that builds this should sort them before returning it.
	/// </summary>
	[DataContract]
	public class GroupRoleBusinessEntityFlattened
	{
		/// <summary>
		/// Uniquely identifies a group.
		/// </summary>
		[DataMember]
		public int GroupId { get; set; }

		/// <summary>
		/// Uniquely identifies a role.
		/// </summary>
		[DataMember]
		public int RoleId { get; set; }

		/// <summary>
		/// <para>This is a list business entity ids that have been mapped for a particular group.</para>
		/// <para>Sorted in ascending order.</para>
		/// </summary>
		[DataMember]
		public List<int> BusinessEntityIds { get; set; }

		/// <summary>
		/// This is when the last update occured.
		/// </summary>
		[DataMember]
		public DateTime LastUpdatedAt { get; set; }
	}
}
