/*
 * Reads a token-exchange reply from the parsed UTG XML response. It fills the common UtgReply
 * properties and then adds the AccessToken that is returned. The numeric fields follow the usual
 * null-to-0 rule.
 */
using System.Runtime.Serialization;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class TokenExchangeReply : UtgReply
    {
        /// <summary>
        /// AccessToken holds the URL-decoded token from the reply, and it carries the same
        /// FieldMask("4*4") attribute as the other token fields.
        /// </summary>
        [DataMember]
        [FieldMask("4*4")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Assignments happen in order. If the invoice, merchant ID or tran ID text is not numeric,
        /// int.Parse throws before AccessToken is reached, and the token is left unset.
        /// </summary>
        public void Parse(UtgXmlResponse xml)
        {
            ErrorIndicator = xml.errorindicator.Parse();
            PrimaryErrorCode = xml.primaryerrorcode.Parse();
            SecondaryErrorCode = xml.secondaryerrorcode.Parse();
            ApiFormat = xml.apiformat.Parse();
            ApiOptions = xml.apioptions.Parse();
            ApiSignature = xml.apisignature.Parse();
            Authorization = xml.authorization.Parse();
            AuthSource = xml.authsource.Parse();
            AvsResult = xml.avsresult.Parse();
            AvsStreetVerified = xml.avsstreetverified.Parse();
            AvsZipVerified = xml.avszipverified.Parse();
            CardNumber = xml.cardnumber.Parse();
            CardPresent = xml.cardpresent.Parse();
            Cvv2Code = xml.cvv2code.Parse();
            Cvv2Result = xml.cvv2result.Parse();
            Cvv2Valid = xml.cvv2valid.Parse();
            Date = xml.date.Parse();
            ExpirationDate = xml.expirationdate.Parse();
            FunctionRequestCode = xml.functionrequestcode.Parse();
            Invoice = !string.IsNullOrEmpty(xml.invoice) ? int.Parse(xml.invoice) : 0;
            LongError = xml.longerror.Parse();
            MerchantId = xml.merchantid != null ? int.Parse(xml.merchantid) : 0;
            ReceiptTextColumns = xml.receipttextcolumns.Parse();
            RequestorReference = xml.requestorreference.Parse();
            SaleFlag = xml.saleflag.Parse();
            ShortError = xml.shorterror.Parse();
            Time = xml.time.Parse();
            TrackInformation = xml.trackinformation.Parse();
            TranId = xml.tranid != null ? int.Parse(xml.tranid) : 0;
            UniqueId = xml.uniqueid.Parse();
            ValidAvs = xml.validavs.Parse();

            // The token is URL-decoded before Parse, which reverses the UrlEncode that
            // TokenExchangeCall applies to tokens it sends. For example, "a%2Bb" becomes "a+b".
            AccessToken = System.Net.WebUtility.UrlDecode(xml.accesstoken).Parse();
        }
    }
}
