using System;
using Telsarel.Fortress.Libraries.Entities.Security.Enumerations;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Encapsulates a user's permissions for a particular business entity.
	/// </summary>
	[DataContract]
	public class EffectivePermission : Permission
	{
		// *Don't change this via codegen

		#region Members

		/// <summary>
		/// This is id of the business entity based on what specific type the individual business entity is.
		/// </summary>
		[DataMember]
		public int BusinessEntityId { get; set; }
		/// <summary>
		/// This is the type of business entity (Merchant, Region, etc...) that the
		/// list of permissions apply to.
		/// </summary>
		[DataMember]
		public string BusinessEntityType { get; set; }
		/// <summary>
		/// This is id for the type of business entity.
		/// </summary>
		[DataMember]
		public int BusinessEntityTypeId { get; set; }
		/// <summary>
		/// Is the mapping still active.
		/// </summary>
		[DataMember]
		public bool? IsActive { get; set; }
		/// <summary>
		/// When was the current permission record last updated.
		/// </summary>
		[DataMember]
		public DateTime LastUpdateDateTime { get; set; }
		/// <summary>
		/// Which user updated the current permission record.
		/// </summary>
		[DataMember]
		public int LastUpdateUserId { get; set; }
		/// <summary>
		/// Which application group this permission apply to.
		/// </summary>
		[DataMember]
		public string ApplicationGroup { get; set; }

		#endregion Members
	}
}
