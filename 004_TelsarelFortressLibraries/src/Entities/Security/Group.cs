using System;
using System.Collections.Generic;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Entity that models a group of users.
	/// </summary>
	[DataContract]
	public class Group
	{
		// *Don't change this via codegen

		#region Members

		/// <summary>
		/// Uniquely identifies a group.
		/// </summary>
		[DataMember]
		public int Id { get; set; }
		/// <summary>
		/// Uniquely identifies the business entity that the group belongs to.
		/// </summary>
		[DataMember]
		public int BusinessEntityId { get; set; }
		/// <summary>
		/// The name of the group.
		/// </summary>
		[DataMember]
		public string Name { get; set; }
		/// <summary>
		/// A PropertyBag for storing multiple properties as name value pairs on the Group entity
		/// </summary>
		[DataMember]
		public List<KeyValuePair<string, string>> PropertyBag { get; set; }
		/// <summary>
		/// A flag indicating whether or not the group is active.
		/// </summary>
		[DataMember]
		public bool? IsActive { get; set; }
		/// <summary>
		/// When was the current group record last updated.
		/// </summary>
		[DataMember]
		public DateTime LastUpdateDateTime { get; set; }
		/// <summary>
		/// Which user updated the current group record.
		/// </summary>
		[DataMember]
		public int LastUpdateUserId { get; set; }

		#endregion Members
	}
}
