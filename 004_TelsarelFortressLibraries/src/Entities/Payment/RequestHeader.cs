/*
 * Carries an access token, an original access token and a merchant id as a serializable request
 * header; both token properties carry the same FieldMask("4*4", '0') attribute.
 */
using System.Runtime.Serialization;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class RequestHeader
    {
        #region Properties ...

        [DataMember]
        [FieldMask("4*4", '0')]
        public string AccessToken { get; set; }

        [DataMember]
        [FieldMask("4*4", '0')]
        public string OriginalAccessToken { get; set; }

        [DataMember]
        public int MerchantId { get; set; }

        #endregion
    }
}
