/*
 * Carries a merchant's branding settings for display, including business name, address, telephone,
 * receipt sender address, three colors and image details. Each value is a plain string with no
 * format check here.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class ThemeSettings
    {
        #region Properties

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Address1 { get; set; }

        [DataMember]
        public string Address2 { get; set; }

        [DataMember]
        public string City { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember]
        public string Zip { get; set; }

        [DataMember]
        public string Telephone { get; set; }

        [DataMember]
        public string ReceiptsFromAddress { get; set; }

        /// <summary>
        /// The color fields are strings, so any format passes through unvalidated.
        /// </summary>
        [DataMember]
        public string PrimaryColor { get; set; }

        [DataMember]
        public string SecondaryColor { get; set; }

        [DataMember]
        public string AccentColor { get; set; }

        [DataMember]
        public string ImageType { get; set; }

        /// <summary>
        /// The lower-case name becomes the serialized member name as it stands, because DataMember
        /// has no Name.
        /// </summary>
        [DataMember]
        public string baseThemeImageURL { get; set; }

        #endregion
    }
}
