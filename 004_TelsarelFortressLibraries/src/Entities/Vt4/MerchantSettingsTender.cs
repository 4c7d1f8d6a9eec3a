using System.Collections.Generic;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	using System.Runtime.Serialization;
	using Telsarel.Fortress.Libraries.Entities.Security;

	/// <summary>
	/// This class represents the tender portion of the merchant settings
	/// </summary>
	[DataContract]
    public class MerchantSettingsTender
    {
        /// <summary>
        /// A tender type is usable only when its entry here has Enabled set; an empty list leaves
        /// no tender enabled.
        /// </summary>
        [DataMember]
        public List<MerchantTenderType> Types { get; set; }

        [DataMember]
        public bool TenderConfigured { get; set; }
    }
}
