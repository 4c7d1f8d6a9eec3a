/*
 * Fills a sale-with-referral reply from the parsed UTG XML response object, copying each element
 * into the matching inherited property. Most values go through the Parse extension. Numeric values
 * are converted with int.Parse or Decimal.Parse behind a null check. Customer and merchant receipt
 * text are joined into one string, and the voice referral fields are read last.
 */
using System;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class SaleWithReferralReply : SaleReply
    {
        /// <summary>
        /// Assigns the properties one after another with no error handling. If int.Parse or
        /// Decimal.Parse throws on text that is not a number, the properties before that point are
        /// already set and the ones after it keep their earlier values.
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
            // A missing element (null) gives 0. Any other text must be a whole number, so an empty
            // string makes int.Parse throw.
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

            // Decimal amounts follow the same null-to-0 rule. Decimal.Parse reads the text using
            // the current culture's number format.
            Balance = xml.balance != null ? Decimal.Parse(xml.balance) : 0;
            BalanceReturnIndicator = xml.balancereturnindicator.Parse();
            CardEntryMode = xml.cardentrymode.Parse();
            CardLevelResults = xml.cardlevelresults.Parse();
            CardType = xml.cardtype.Parse();
            PreauthorizedAmount = xml.preauthorizedamount != null ? Decimal.Parse(xml.preauthorizedamount) : 0;
            PreauthorizedTolerance = xml.preauthorizedtolerance != null ? Decimal.Parse(xml.preauthorizedtolerance) : 0;
            PrimaryAmount = xml.primaryamount != null ? Decimal.Parse(xml.primaryamount) : 0;
            // Joins the customer and merchant receipt text with the separator "<<<Break>>>"
            // between them, with a space on each side. The UrlEncode/UrlDecode pair returns that
            // same literal.
            ReceiptText = $"{xml.customerreceipttext.Parse()} {System.Net.WebUtility.UrlDecode(System.Net.WebUtility.UrlEncode("<<<Break>>>"))} {xml.merchantreceipttext.Parse()}";
            ResponseCode = xml.response.Parse();
            RetrievalReference = xml.retrievalreference.Parse();
            SecondaryAmount = xml.secondaryamount != null ? Decimal.Parse(xml.secondaryamount) : 0;
            VerifyId = xml.verifyid.Parse();

            IycAvailableBalance = xml.iycavailablebalance != null ? Decimal.Parse(xml.iycavailablebalance) : 0;
            IycBalance = xml.iycbalance != null ? Decimal.Parse(xml.iycbalance) : 0;
            IycCardFormatted = xml.iyccardformatted.Parse();
            IycExpiration = xml.iycexpiration.Parse();
            IycReasonText = xml.iycreasontext.Parse();

            SignatureBlock = xml.signatureblock.Parse();
            SignatureDeviceType = xml.signaturedevicetype.Parse();

            EmvRequiresSignature = xml.emvrequiresignature.Parse();
            EmvOnlineDecision = xml.emvonlinedecision.Parse();
            EmvOfflineDecision = xml.emvofflinedecision.Parse();

            VoiceMerchantAccount = xml.voicemerchantaccount.Parse();
            // VoiceReferralNumber is filled from the voicephonenumber element, so the property and
            // element names do not match.
            VoiceReferralNumber = xml.voicephonenumber.Parse();
        }
    }
}
