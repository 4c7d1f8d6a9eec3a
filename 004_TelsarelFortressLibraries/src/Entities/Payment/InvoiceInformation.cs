/*
 * Pairs the invoice information request with its reply. InvoiceInformationCall sends only the
 * Invoice parameter between the UtgCall prefix and suffix. InvoiceInformationReply's Parse reads
 * the invoice details back from a UtgXmlResponse: clerk, card entry mode and type, notes, amounts,
 * receipt text, response code and EMV decisions.
 */
using System.Linq;
using System.Text;
using System.Net;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class InvoiceInformationCall : UtgCall
    {
		#region Methods ...

		/// <summary>
		/// Invoice is the only parameter; its text is URL-encoded here and again inside
		/// ToUtgString.
		/// </summary>
		public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(BeginRequest());
            stringBuilder.Append(WebUtility.UrlEncode(Invoice.ToString()).ToUtgString("&Invoice="));
            stringBuilder.Append(EndRequest());

            return stringBuilder.ToString();
        }

        #endregion
    }

    [DataContract]
    public class InvoiceInformationReply : UtgReply
    {
		#region Properties ...

		[DataMember]
        public string CardEntryMode { get; set; }

        [DataMember]
        public string CardType { get; set; }

        [DataMember]
        public string Clerk { get; set; }

        [DataMember]
        public string Notes { get; set; }

        /// <summary>
        /// Decimal amounts default to 0 when the reply omits them, so a zero amount cannot be told
        /// apart from an absent one.
        /// </summary>
        [DataMember]
        public decimal PreauthorizedAmount { get; set; }

        [DataMember]
        public decimal PreauthorizedTolerance { get; set; }

        [DataMember]
        public decimal PrimaryAmount { get; set; }

        [DataMember]
        public string ReceiptText { get; set; }

        [DataMember]
        public string ResponseCode { get; set; }

        [DataMember]
        public decimal SecondaryAmount { get; set; }

        /// <summary>
        /// The EMV flags are kept as strings rather than booleans, so callers compare their text.
        /// </summary>
        [DataMember]
        public string EmvRequiresSignature { get; set; }

        [DataMember]
        public string EmvOnlineDecision { get; set; }

        [DataMember]
        public string EmvOfflineDecision { get; set; }
		#endregion

		#region Methods ...

		/// <summary>
		/// Runs the common UtgReply assignments, then the invoice fields. All four decimal and
		/// three integer conversions parse raw, undecoded element text and throw FormatException on
		/// non-numeric input, which stops Parse with earlier properties already set.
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
            CardEntryMode = xml.cardentrymode.Parse();
            CardType = xml.cardtype.Parse();
            Clerk = xml.clerk.Parse();
            Notes = xml.notes.Parse();
            // Amounts use decimal.Parse with the current culture; for example "40.00" becomes
            // 40.00M, and an absent element becomes 0.00M.
            PreauthorizedAmount = xml.preauthorizedamount != null ? decimal.Parse(xml.preauthorizedamount) : 0.00M;
            PreauthorizedTolerance = xml.preauthorizedtolerance != null ? decimal.Parse(xml.preauthorizedtolerance) : 0.00M;
            PrimaryAmount = xml.primaryamount != null ? decimal.Parse(xml.primaryamount) : 0.00M;
            ReceiptText = xml.receipttext.Parse();
            // ResponseCode comes from the response element, the same source
            // GiftCardActivateReloadReply stores in Response.
            ResponseCode = xml.response.Parse();
            SecondaryAmount = xml.secondaryamount != null ? decimal.Parse(xml.secondaryamount) : 0.00M;
            // EmvRequiresSignature reads the emvrequiresignature element; the three EMV values
            // stay URL-decoded text and are null when absent.
            EmvRequiresSignature = xml.emvrequiresignature.Parse();
            EmvOnlineDecision = xml.emvonlinedecision.Parse();
            EmvOfflineDecision = xml.emvofflinedecision.Parse();
        }

        #endregion
    }
}
