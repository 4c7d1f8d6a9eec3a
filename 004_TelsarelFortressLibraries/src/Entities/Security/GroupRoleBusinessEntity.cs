using System;
using Telsarel.Fortress.Libraries.Entities.Security.Enumerations;
using Telsarel.Products.Libraries.Contracts;
using Telsarel.Libraries;
using Telsarel.Libraries.Caching;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	// *Don't change this via codegen
	/// <summary>
	/// Entity for the complex hierarchical resource system implemented in the Fortress
	/// application that is ment to ease some of the pain reated to upper level resource
	/// restriction.
	/// </summary>
	[DataContract]
	public class GroupRoleBusinessEntity : IAuditedEntity
	{
		#region Members

		/// <summary>
		/// Uniquely identifies a group membership.
		/// </summary>
		[DataMember]
		public int Id { get; set; }

		#region Foreign Resources

		/// <summary>
		/// Uniquely identifies a group.
		/// </summary>
		[DataMember]
		public int GroupId { get; set; }

		/// <summary>
		/// Uniquely identifies a business entity.
		/// </summary>
		[DataMember]
		public int BusinessEntityId { get; set; }

		/// <summary>
		/// Uniquely identifies a role.
		/// </summary>
		[DataMember]
		public int RoleId { get; set; }

		#endregion Foreign Resources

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
