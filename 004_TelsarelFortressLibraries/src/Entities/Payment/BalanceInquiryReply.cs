/*
 * Fills a balance-inquiry reply from a deserialized UtgXmlResponse. Most string fields go through
 * a Parse extension, and the integer and decimal fields go through int.Parse and decimal.Parse. A
 * missing numeric element becomes 0, but a present value that does not parse throws and stops the
 * whole fill. The last step turns a reply that reports no error yet carries no available balance
 * into an "INVALID CARD" error. This Parse is not an override: it hides UtgReply.Parse, so it runs
 * only when the object is typed as BalanceInquiryReply.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class BalanceInquiryReply : UtgReply
    {
        [DataMember]
        public string CardType { get; set; }

        [DataMember]
        public decimal IycAvailableBalance { get; set; }

        [DataMember]
        public decimal IycBalance { get; set; }

        [DataMember]
        public string IycCardFormatted { get; set; }

        [DataMember]
        public string IycExpiration { get; set; }

        [DataMember]
        public string ReceiptText { get; set; }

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

            // Only null is guarded. An empty or non-numeric invoice makes int.Parse throw a
            // FormatException. MerchantId and TranId below follow the same rule.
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

            CardType = xml.cardtype.Parse();

            // The null check looks at the raw element, but decimal.Parse reads the result of
            // .Parse(). Because it uses the current culture, a value such as "12.50" is read
            // according to that culture's decimal separator.
            IycAvailableBalance = xml.iycavailablebalance != null ? decimal.Parse(xml.iycavailablebalance.Parse()) : 0;

            IycBalance = xml.iycbalance != null ? decimal.Parse(xml.iycbalance.Parse()) : 0;

            IycCardFormatted = xml.iyccardformatted.Parse();

            IycExpiration = xml.iycexpiration.Parse();

            ReceiptText = xml.receipttext.Parse();

            // This check reads the raw xml.errorindicator rather than the parsed property. When it
            // is "N" and the element is absent, the earlier ErrorIndicator and ShortError values
            // are overwritten. It runs last so these two assignments stand.
            if (xml.iycavailablebalance == null && xml.errorindicator == "N")
            {
                ErrorIndicator = "Y";
                ShortError = "INVALID CARD";
            }
        }
    }
}
