using System;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// A special purpose mapping object used to model the serialized yaml files
	/// that are used to map object types to roles.
	/// </summary>
	[DataContract]
	public class ObjectRoleMapping
	{
		/// <summary>
		/// A serial id for the mapping.
		/// </summary>
		[DataMember]
		public int Id { get; set; }

		/// <summary>
		/// An id describing an entity category, such as API endpoints.
		/// </summary>
		[DataMember]
		public int ObjectTypeId { get; set; }

		/// <summary>
		/// An id identifying a discrete entity within the object type, such as
		/// a particular business entity within the business entity hierarchy.
		/// </summary>
		[DataMember]
		public int ObjectId { get; set; }
		
		/// <summary>
		/// An Id identifying a particular role that is mapped to the object.
		/// </summary>
		[DataMember]
		public int RoleId { get; set; }
		
		/// <summary>
		/// A BusinessEntityId that is used to designate what context a user can
		/// assume a role responsibility in.
		/// </summary>
		[DataMember]
		public int BusinessEntityId { get; set; }

		/// <summary>
		/// When was the current record last updated.
		/// </summary>
		[DataMember]
		public DateTime LastUpdateDateTime { get; set; }

		/// <summary>
		/// Which user updated the current record.
		/// </summary>
		[DataMember]
		public int LastUpdateUserId { get; set; }

		/// <summary>
		/// The GUID of the ObjectRoleMapping
		/// </summary>
		[DataMember]
		public Guid GUID { get; set; }
	}
}
