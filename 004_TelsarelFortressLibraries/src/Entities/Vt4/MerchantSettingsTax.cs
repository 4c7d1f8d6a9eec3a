namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	using System.Runtime.Serialization;

	/// <summary>
	/// This class represents the tax portion of the merchant settings
	/// </summary>
	[DataContract]
    public class MerchantSettingsTax
    {
        /// <summary>
        /// Rate as stored; whether it is a fraction or a percent is fixed by its consumers.
        /// </summary>
        [DataMember]
        public decimal TaxRate { get; set; }

        [DataMember]
        public bool TaxConfigured { get; set; }
    }
}
