/*
 * Fills a signature-capture reply from the parsed UTG XML response. It sets only the common reply
 * properties inherited from UtgReply and adds none of its own. String values go through the Parse
 * extension, and the numeric identifiers are converted with int.Parse.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class SendSignatureCaptureReply : UtgReply
    {
        /// <summary>
        /// Properties are set in order with no error handling, so if one int.Parse throws, the
        /// later properties stay unset.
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
            // Invoice treats both null and empty as 0. MerchantId and TranId check only for null,
            // so an empty string for either of them makes int.Parse throw.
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

        }
    }
}
