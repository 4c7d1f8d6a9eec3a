namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
	using System.Runtime.Serialization;
	using Telsarel.Fortress.Libraries.Entities.Security;

	/// <summary>
	/// This class represents the theme portion of the merchant settings
	/// </summary>
	[DataContract]
    public class MerchantSettingsTheme
    {
        /// <summary>
        /// Colours are free text, with no format checked here.
        /// </summary>
        [DataMember]
        public string PrimaryColor { get; set; }

        [DataMember]
        public string SecondaryColor { get; set; }

        [DataMember]
        public string AccentColor { get; set; }

        [DataMember]
        public bool ThemeConfigured { get; set; }
    }
}
