using System;
using System.Runtime.Serialization;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
	/// <summary>
	/// Entity for storing the external integration mappings
	/// </summary>
	[DataContract]
	public class ExternalIntegrationSettings
	{
		/// <summary>
		/// Uniquely identifies a ExternalIntegration.
		/// </summary>
		[DataMember]
		public int Id { get; set; }

		/// <summary>
		/// Uniquely identifies the mapped external integration.
		/// </summary>
		[DataMember]
		public int ExternalIntegrationId { get; set; }

		/// <summary>
		/// Uniquely identifies a bussiness entity with the mapped external integration.
		/// </summary>
		[DataMember]
		public int BusinessEntityId { get; set; }

		/// <summary>
		/// Name of the display integration
		/// </summary>
		[DataMember]
		public string DisplayName { get; set; }

		/// <summary>
		///  Connection Deatils: Uni Merchant Account Number /MID
		///  The merchants terminal id
		///  Customer Account ID 
		///  For MercuryPay integration will be set to the 'Mercury Loyalty Properties' Tender ID configured for this product. 
		///  This is a string because we will have a saved versioning of this product,(by year and version (Revion)) 
		///  In Nexus and with that, some Loyalty Programs will need connection strings, (Everybody's for example)
		/// </summary>
		[DataMember, FieldMask("*")]
		public string ConnectionString { get; set; }

		/// <summary>
		/// Holds tender type id refers to the tender type associated to a linked loyalty program.
		/// Stored here as this is used for portal differntiation
		/// </summary>
		[DataMember]
		public int TenderTypeId { get; set; }

		/// <summary>
		/// This is a plain integer data member; nothing in this class gives the number any meaning.
		/// </summary>
		[DataMember]
		public int Icon { get; set; }

		/// <summary>
		/// Record the last update date time.
		/// </summary>
		[DataMember]
		public DateTime LastUpdateDateTime { get; set; }

		/// <summary>
		/// Which user updated the current external integration settings record.
		/// </summary>
		[DataMember]
		public int LastUpdateUserId { get; set; }

		/// <summary>
		/// Specifies the Display Name for a ExternalIntegration.
		/// Examples Include (Logex, MercuryPay (Loyalty), PayPal)
		/// </summary>
		[DataMember]
		public string ExternalIntegrationName { get; set; }

		/// <summary>
		/// Specifies the MessagingType for a ExternalIntegration.
		/// </summary>
		[DataMember]
		public string MessagingType { get; set; }

		/// <summary>
		/// Specifies the Integration Type Id for a ExternalIntegration.
		/// </summary>
		[DataMember]
		public int IntegrationTypeId { get; set; }

		/// <summary>
		/// Specifies the IntegrationSubType for a ExternalIntegration.
		/// </summary>
		[DataMember]
		public int IntegrationSubType { get; set; }

		/// <summary>
		/// Specifies whether or not the integration should show as enabled in the
		/// portal and in recommendations.
		/// </summary>
		[DataMember]
		public bool IsEnabled { get; set; }

		/// <summary>
		/// Holds the name of this external integration
		/// </summary>
		[DataMember]
		public string TypeName { get; set; }
	}
}
