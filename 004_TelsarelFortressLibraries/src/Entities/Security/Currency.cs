namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Representats local and global currencies
	/// </summary>
	[DataContract]
	public class Currency
	{
		#region Members

		/// <summary>
		/// Uniquely identifies a currency configuration.
		/// </summary>
		[DataMember]
		public int Id { get; set; }
		/// <summary>
		/// The 3-letter currency code that the configuration belongs to.
		/// </summary>
		[DataMember]
		public string CurrencyCode { get; set; }
		/// <summary>
		/// The displable name for the currency type.
		/// </summary>
		/// <remarks>00103 Database Configuration</remarks>
		[DataMember]
		public string Abbreviation { get; set; }
		/// <summary>
		/// The symbol that is being used for the currency type.
		/// </summary>
		/// <remarks>00103 Database Configuration</remarks>
		[DataMember]
		public string Symbol { get; set; }
		/// <summary>
		/// The full name of the currency type.
		/// </summary>
		/// <remarks>00103 Database Configuration</remarks>
		[DataMember]
		public string Name { get; set; }

		#endregion Members
	}
}
