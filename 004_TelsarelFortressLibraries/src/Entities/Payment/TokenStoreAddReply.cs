/*
 * Reads the reply to a token-store-add request from the parsed UTG XML response. It fills the
 * common UtgReply properties and then the store-specific StoreCredit, MetaTokenType and MetaToken
 * values. Its Invoice handling accepts an empty element as well as a missing one.
 */
using System.Runtime.Serialization;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class TokenStoreAddReply : UtgReply
    {
        /// <summary>
        /// StoreCredit, MetaTokenType and MetaToken are filled only by Parse, and they are set
        /// last.
        /// </summary>
        [DataMember]
        public string StoreCredit { get; set; }

        [DataMember]
        public string MetaTokenType { get; set; }

        [DataMember]
        [FieldMask("4*4")]
        public string MetaToken { get; set; }

        /// <summary>
        /// Sets properties in order. A non-numeric merchant ID or tran ID makes int.Parse throw
        /// before the store-specific fields are read.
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
            // Null gives 0 through the outer check, and empty text is replaced by "0" before
            // int.Parse, so both missing and blank invoices end up as 0. Text like "12" becomes
            // 12. Non-numeric text still throws.
            Invoice = (xml.invoice != null) ? int.Parse(!string.IsNullOrEmpty(xml.invoice) ? xml.invoice : "0") : 0;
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

            // These three values come from elements that only this reply reads, and each passes
            // through the Parse extension.
            StoreCredit = xml.storecredit.Parse();
            MetaTokenType = xml.metatokentype.Parse();
            MetaToken = xml.metatoken.Parse();
        }
    }
}
