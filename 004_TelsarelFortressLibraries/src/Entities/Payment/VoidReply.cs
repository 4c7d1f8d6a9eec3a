/*
 * Holds the reply to a void request as a serializable contract, adding card, amount, receipt,
 * signature, Iyc balance and EMV fields to the fields inherited from UtgReply. Parse fills the
 * object from a UtgXmlResponse, assigning every property this class declares along with inherited
 * error, card, AVS, CVV2 and transaction fields. Text fields go through the response's Parse
 * helper, while numeric fields are converted here with a null check that falls back to zero.
 */
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class VoidReply : UtgReply
    {
        [DataMember]
        public string CardEntryMode { get; set; }
        [DataMember]
        public string CardType { get; set; }
        [DataMember]
        public string Clerk { get; set; }
        [DataMember]
        public decimal PrimaryAmount { get; set; }
        /// <summary>
        /// Customer text, a &lt;&lt;&lt;Break&gt;&gt;&gt; marker, then merchant text, joined with
        /// single spaces by Parse.
        /// </summary>
        [DataMember]
        public string ReceiptText { get; set; }
        [DataMember]
        public string ResponseCode { get; set; }
        [DataMember]
        public decimal SecondaryAmount { get; set; }
        [DataMember]
        public string SignatureBlock { get; set; }
        [DataMember]
        public string SignatureDeviceType { get; set; }
        [DataMember]
        public decimal IycAvailableBalance { get; set; }
        [DataMember]
        public decimal IycBalance { get; set; }
        [DataMember]
        public string IycCardFormatted { get; set; }
        [DataMember]
        public string IycExpiration { get; set; }
        [DataMember]
        public string EmvRequiresSignature { get; set; }
        [DataMember]
        public string EmvOnlineDecision { get; set; }
        [DataMember]
        public string EmvOfflineDecision { get; set; }

        /// <summary>
        /// Overwrites the properties from xml in a single pass. A null numeric field becomes 0, but
        /// a non-null one that int.Parse or decimal.Parse cannot read throws FormatException. Any
        /// properties assigned before that point keep their new values, so the object can end up
        /// half filled.
        /// </summary>
        public void Parse(UtgXmlResponse xml)
        {
            this.ErrorIndicator = xml.errorindicator.Parse();
            this.PrimaryErrorCode = xml.primaryerrorcode.Parse();
            this.SecondaryErrorCode = xml.secondaryerrorcode.Parse();
            this.ApiFormat = xml.apiformat.Parse();
            this.ApiOptions = xml.apioptions.Parse();
            this.ApiSignature = xml.apisignature.Parse();
            this.Authorization = xml.authorization.Parse();
            this.AuthSource = xml.authsource.Parse();
            this.AvsResult = xml.avsresult.Parse();
            this.AvsStreetVerified = xml.avsstreetverified.Parse();
            this.AvsZipVerified = xml.avszipverified.Parse();
            this.CardNumber = xml.cardnumber.Parse();
            this.CardPresent = xml.cardpresent.Parse();
            this.Cvv2Code = xml.cvv2code.Parse();
            this.Cvv2Result = xml.cvv2result.Parse();
            this.Cvv2Valid = xml.cvv2valid.Parse();
            this.Date = xml.date.Parse();
            this.ExpirationDate = xml.expirationdate.Parse();
            this.FunctionRequestCode = xml.functionrequestcode.Parse();
            // A missing invoice gives 0. int.Parse accepts an optional sign and surrounding
            // whitespace but no decimals, so a value such as "12.0" throws.
            this.Invoice = (xml.invoice != null) ? int.Parse(xml.invoice) : 0;
            this.LongError = xml.longerror.Parse();
            this.MerchantId = (xml.merchantid != null) ? int.Parse(xml.merchantid) : 0;
            this.ReceiptTextColumns = xml.receipttextcolumns.Parse();
            this.RequestorReference = xml.requestorreference.Parse();
            this.SaleFlag = xml.saleflag.Parse();
            this.ShortError = xml.shorterror.Parse();
            this.Time = xml.time.Parse();
            this.TrackInformation = xml.trackinformation.Parse();
            this.TranId = (xml.tranid != null) ? int.Parse(xml.tranid) : 0;
            this.UniqueId = xml.uniqueid.Parse();
            this.ValidAvs = xml.validavs.Parse();
            this.CardEntryMode = xml.cardentrymode.Parse();
            this.CardType = xml.cardtype.Parse();
            this.Clerk = xml.clerk.Parse();
            // decimal.Parse reads with the current culture. "12.50" gives 12.50 where '.' is the
            // decimal mark, but 1250 where '.' separates thousands.
            this.PrimaryAmount = (xml.primaryamount != null) ? decimal.Parse(xml.primaryamount) : decimal.Zero;
            // UrlEncode followed by UrlDecode gives back the marker unchanged. For example,
            // customer text "A" and merchant text "B" yield "A <<<Break>>> B".
            this.ReceiptText = string.Format("{0} {1} {2}", xml.customerreceipttext.Parse(), System.Net.WebUtility.UrlDecode(System.Net.WebUtility.UrlEncode("<<<Break>>>")), xml.merchantreceipttext.Parse());
            this.ResponseCode = xml.response.Parse();
            this.SecondaryAmount = (xml.secondaryamount != null) ? decimal.Parse(xml.secondaryamount) : decimal.Zero;
            this.SignatureBlock = xml.signatureblock.Parse();
            this.SignatureDeviceType = xml.signaturedevicetype.Parse();
            this.IycAvailableBalance = (xml.iycavailablebalance != null) ? decimal.Parse(xml.iycavailablebalance) : decimal.Zero;
            this.IycBalance = (xml.iycbalance != null) ? decimal.Parse(xml.iycbalance) : decimal.Zero;
            this.IycCardFormatted = xml.iyccardformatted.Parse();
            this.IycExpiration = xml.iycexpiration.Parse();
            this.SignatureBlock = xml.signatureblock.Parse();
            this.SignatureDeviceType = xml.signaturedevicetype.Parse();
            this.EmvRequiresSignature = xml.emvrequiresignature.Parse();
            this.EmvOnlineDecision = xml.emvonlinedecision.Parse();
            this.EmvOfflineDecision = xml.emvofflinedecision.Parse();
        }
    }
}
