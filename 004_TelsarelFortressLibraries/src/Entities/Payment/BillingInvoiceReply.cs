/*
 * Represents the gateway's reply to a billing invoice request and fills it from a UtgXmlResponse.
 * Parse copies the response elements into the properties inherited from UtgReply and the two
 * declared here. Each string is URL-decoded through the Parse extension, so a missing element
 * leaves that string property null.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class BillingInvoiceReply : UtgReply
    {
        #region Properties ...

        [DataMember]
        public decimal PrimaryAmount { get; set; }

        [DataMember]
        public string ResponseCode { get; set; }

        #endregion

        #region Methods ...

        /// <summary>
        /// Assigns in a fixed order with no try/catch, so if a numeric element fails to parse, the
        /// exception escapes and the properties set before it keep their new values.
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
            // Numeric identifiers are parsed straight from the raw element without URL-decoding;
            // an absent element gives 0, while text that is not an integer throws FormatException.
            Invoice = xml.invoice != null ? int.Parse(xml.invoice) : 0;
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
            ResponseCode = xml.response.Parse();
            // decimal.Parse follows the current culture; for example "12.50" becomes 12.50M under
            // a culture that uses a period, and an absent element becomes 0.00M.
            PrimaryAmount = xml.primaryamount != null ? decimal.Parse(xml.primaryamount) : 0.00M;
        }

        #endregion
    }
}
