using System;
using Telsarel.Fortress.Libraries.Entities.Security.Enumerations;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Tracks changes that a user make pertaining to passwords.
	/// </summary>
	[DataContract]
	public class PasswordHistory
	{
		#region DataMemberMembers

		/// <summary>
		/// Uniquely identifies a password history entry.
		/// </summary>
		[DataMember]
		public int Id { get; set; }

		/// <summary>
		/// This is the user id that the change was made for.
		/// </summary>
		[DataMember]
		public int UserId { get; set; }
		/// <summary>
		/// This is the password that the user entered
		/// </summary>
		[DataMember, FieldMask("*")]
		public string Password { get; set; }
		/// <summary>
		/// This is the date and time that the user entered their password
		/// </summary>
		[DataMember]
		public DateTime ChangeDateTime { get; set; }
		/// <summary>
		/// This is the Salt that was stored for the password at the time.
		/// </summary>
		[DataMember]
		public string Salt { get; set; }
		/// <summary>
		/// This is the version of the salt generator that was used when creating the password/salt
		/// </summary>
		[DataMember]
		public SaltAlgorithmVersion SaltAlgorithmVersion { get; set; }

		#endregion DataMemberMembers
	}
}
