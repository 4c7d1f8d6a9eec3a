using System;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Entity to describe the integration types.
	/// External integrations are additional services a merchant can use in-hand with our services.
	/// </summary>
	[DataContract]
	public class ExternalIntegration
	{
		/// <summary>
		/// Uniquely identifies a ExternalIntegration.
		/// </summary>
		[DataMember]
		public int Id { get; set; }

		/// <summary>
		/// Specifies the Display Name for a ExternalIntegration.
		/// Examples Include (Logex, MercuryPay (Loyalty), PayPal)
		/// </summary>
		[DataMember]
		public string DisplayName { get; set; }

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
