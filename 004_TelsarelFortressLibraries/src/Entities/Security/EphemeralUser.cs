using System;
using System.Collections.Generic;
using Telsarel.Fortress.Libraries.Entities.Enumerations;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using Telsarel.Libraries.Mapping;
	using Products.Libraries.Contracts;
	using System.Runtime.Serialization;

	/// <summary>
	/// Entity for mapping to consumers.
	/// </summary>
	[Serializable()]
	[DataContract]
	public class EphemeralUser : MarshalByRefObject, IAuditedEntity, IBaseUser
	{
		#region DataMemberMembers

		/// <summary>
		/// Uniquely identifies a consumer.
		/// </summary>
		[DataMember]
		public int Id { get; set; }

		/// <summary>
		/// This is the business entity id (merchantId, organizationId, utilityId,
		/// etc...) that the consumer was created under
		/// </summary>
		[DataMember]
		public int BusinessEntityId { get; set; }

		/// <summary>
		/// The user type is always ephemeral.
		/// </summary>
		[DataMember]
		public UserType UserType
		{
			// Always reports Ephemeral, whatever was stored or deserialized, so every ephemeral
			// user carries the same type on the wire.
			get { return UserType.Ephemeral; }
			// The setter is empty so serializers and mappers that need a writable member can still
			// assign this property, but the value they assign is dropped.
			set { }
		}

		/// <summary>
		/// This is the application id (ie, Pro for portal, NFC for phone) that the
		/// user is for.
		/// </summary>
		[DataMember]
		public int ApplicationId { get; set; }

		/// <summary>
		/// A GUID that can be used to authenticate a user.
		/// IE. used to create webservice API users.
		/// </summary>
		[DataMember, FieldMask("4*4")]
		public Guid? AuthenticationCode { get; set; }

		/// <summary>
		/// A flag indicating whether or not this user has been revoked.
		/// </summary>
		[DataMember]
		public bool IsRevoked { get; set; }

		/// <summary>
		/// A flag indicating whether or not this user is allowed to have more than one session at a time
		/// </summary>
		[DataMember]
		public bool AllowDuplicateSessions { get; set; }

		/// <summary>
		/// Two MappingAlias attributes are applied here: one allows bidirectional mapping with
		/// EphemeralUser as the counterpart type, the other sets no directions.
		/// </summary>
		[DataMember, MappingAlias(AllowedDirections = MappingDirection.Bidirectional, CounterpartType = typeof(EphemeralUser))]
		[MappingAlias(AllowedDirections = MappingDirection.None)]
		public Lifespan Lifespan { get; set; }

		/// <summary>
		/// Uniquely identifies the individual that created this user.
		/// </summary>
		[DataMember]
		public int CreatedBy { get; set; }

		/// <summary>
		/// A list of role/business entity mappings to this user.
		/// </summary>
		[DataMember, MappingAlias(Alias = "UserRoleBusinessEntities", AllowedDirections = MappingDirection.ToCounterpart)]
		public List<RoleBusinessEntity> RoleMappings { get; set; }

		/// <summary>
		/// A list of open sessions for this user
		/// </summary>
		[DataMember, MappingAlias(CounterpartType = typeof(EphemeralUser), AllowedDirections = MappingDirection.Bidirectional)]
		[MappingAlias(AllowedDirections = MappingDirection.ToCounterpart)]
		public List<UserSession> UserSessions { get; set; }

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

		#endregion DataMemberMembers
	}
}
