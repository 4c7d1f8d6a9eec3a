namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Describes concepts such as `Email`.
	/// </summary>
	[DataContract]
	public class TokenType
	{
		#region Properties

		/// <summary>
		/// Uniquely identifies an token type.
		/// </summary>
		[DataMember]
		public int Id { get; set; }

		/// <summary>
		/// The name of the token type.
		/// </summary>
		[DataMember]
		public string Name { get; set; }

		#endregion Properties
	}
}
