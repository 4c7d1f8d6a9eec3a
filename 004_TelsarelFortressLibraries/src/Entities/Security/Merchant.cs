using Telsarel.Fortress.Libraries.Entities.Security.Enumerations;
using Telsarel.Libraries.Caching;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Models a merchant account.
	/// </summary>
	[DataContract]
	public class Merchant : BusinessEntity
	{
		#region Members

		/// <summary>
		/// The first address line for a given Merchant.
		/// </summary>
		[DataMember]
		public string Address1 { get; set; }
		/// <summary>
		/// The second address line for a given Merchant.
		/// </summary>
		[DataMember]
		public string Address2 { get; set; }
		/// <summary>
		/// The city for a given Merchant.
		/// </summary>
		[DataMember]
		public string City { get; set; }
		/// <summary>
		/// The state abbreviation for a given Merchant.
		/// </summary>
		[DataMember]
		public string State { get; set; }
		/// <summary>
		/// The postal code for a given Merchant.
		/// </summary>
		[DataMember]
		public string Zip { get; set; }
		/// <summary>
		/// The natlang country for a given Merchant.
		/// </summary>
		[DataMember]
		public string Country { get; set; }
		/// <summary>
		/// The telephone number for a given Merchant.
		/// </summary>
		[DataMember]
		public string Telephone { get; set; }
		/// <summary>
		/// The type id related to 00108 Database Configuration.
		/// </summary>
		[DataMember]
		public int MerchantTypeId { get; set; }
		/// <summary>
		/// The locale (language & country) the merchant should see the system as.
		/// </summary>
		[DataMember]
		public string Locale { get; set; }
		/// <summary>
		/// The abbreviation related to 00103 Database Configuration.
		/// </summary>
		[DataMember]
		public string CurrencyAbbreviation { get; set; }
		/// <summary>
		/// The symbol related to 00103 Database Configuration.
		/// </summary>
		[DataMember]
		public string CurrencySymbol { get; set; }
		/// <summary>
		/// Uniquely identifies a DBA in the VT4_MERCHHIERARCHY table.
		/// </summary>
		[DataMember]
		public int Vt4DbDatabaseId { get; set; }
		/// <summary>
		/// The Doing Busness As name of the merchant.
		/// </summary>
		[DataMember]
		public string DBAName { get; set; }
		/// <summary>
		/// The three-letter currency code to use with the merchant.
		/// </summary>
		[DataMember]
		public string CurrencyCode { get; set; }
		/// <summary>
		/// Merchant timezone number provided by the merhantInformation service.
		/// </summary>
		[DataMember]
		public string TimezoneOffset { get; set; }

		#endregion Members
	}
}
