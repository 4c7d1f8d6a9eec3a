/*
 * Holds the result of a sale request and fills itself from a deserialized UtgXmlResponse. Parse
 * copies each XML element into the matching property. Text elements go through the Parse helper on
 * the element. Numeric elements are converted with int.Parse or decimal.Parse, and a missing
 * element becomes 0. Properties inherited from UtgReply, such as the error indicators and card
 * data, are filled in the same pass.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
	/// <summary>
	/// Only [DataMember] properties are part of the data contract; every property declared here
	/// carries the attribute.
	/// </summary>
	[DataContract()]
	public class SaleReply : UtgReply
	{
		[DataMember]
		public Decimal Balance { get; set; }

		[DataMember]
		public String BalanceReturnIndicator { get; set; }

		[DataMember]
		public String CardEntryMode { get; set; }

		[DataMember]
		public String CardLevelResults { get; set; }

		[DataMember]
		public String CardType { get; set; }

		[DataMember]
		public Decimal PreauthorizedAmount { get; set; }

		[DataMember]
		public Decimal PreauthorizedTolerance { get; set; }

		[DataMember]
		public Decimal PrimaryAmount { get; set; }

		[DataMember]
		public String ReceiptText { get; set; }

		[DataMember]
		public String ResponseCode { get; set; }

		[DataMember]
		public String RetrievalReference { get; set; }

		[DataMember]
		public Decimal SecondaryAmount { get; set; }

		[DataMember]
		public String VerifyId { get; set; }

		[DataMember]
		public Decimal IycAvailableBalance { get; set; }

		[DataMember]
		public Decimal IycBalance { get; set; }

		[DataMember]
		public String IycCardFormatted { get; set; }

		[DataMember]
		public String IycExpiration { get; set; }

		[DataMember]
		public String IycReasonText { get; set; }

		[DataMember]
		public String SignatureBlock { get; set; }

		[DataMember]
		public String SignatureDeviceType { get; set; }

		[DataMember]
		public String EmvRequiresSignature { get; set; }

		[DataMember]
		public String EmvOnlineDecision { get; set; }

		[DataMember]
		public String EmvOfflineDecision { get; set; }

		[DataMember]
		public String VoiceMerchantAccount { get; set; }

		[DataMember]
		public String VoiceReferralNumber { get; set; }

        /// <summary>
        /// Overwrites every listed property from xml, so one call replaces any earlier values. The
        /// xml argument must not be null. Numeric elements that are present but empty or
        /// non-numeric make int.Parse or decimal.Parse throw, leaving the object partly filled.
        /// decimal.Parse uses the current culture, so a value such as "1.50" depends on the
        /// thread's decimal separator.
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
            // A missing invoice element gives 0 rather than an exception. MerchantId and TranId
            // follow the same rule with int.Parse.
            this.Invoice = xml.invoice != null ? int.Parse(xml.invoice) : 0;
            this.LongError = xml.longerror.Parse();
            this.MerchantId = xml.merchantid != null ? int.Parse(xml.merchantid) : 0;
            this.ReceiptTextColumns = xml.receipttextcolumns.Parse();
            this.RequestorReference = xml.requestorreference.Parse();
            this.SaleFlag = xml.saleflag.Parse();
            this.ShortError = xml.shorterror.Parse();
            this.Time = xml.time.Parse();
            this.TrackInformation = xml.trackinformation.Parse();
            this.TranId = xml.tranid != null ? int.Parse(xml.tranid) : 0;
            this.UniqueId = xml.uniqueid.Parse();
            this.ValidAvs = xml.validavs.Parse();
            // The same null check applies to each decimal element. An absent balance yields
            // decimal.Zero, so 0 here can mean either "not returned" or "zero balance".
            this.Balance = xml.balance != null ? decimal.Parse(xml.balance) : decimal.Zero;
            this.BalanceReturnIndicator = xml.balancereturnindicator.Parse();
            this.CardEntryMode = xml.cardentrymode.Parse();
            this.CardLevelResults = xml.cardlevelresults.Parse();
            this.CardType = xml.cardtype.Parse();
            this.PreauthorizedAmount = xml.preauthorizedamount != null ? decimal.Parse(xml.preauthorizedamount) : decimal.Zero;
            this.PreauthorizedTolerance = xml.preauthorizedtolerance != null ? decimal.Parse(xml.preauthorizedtolerance) : decimal.Zero;
            this.PrimaryAmount = xml.primaryamount != null ? decimal.Parse(xml.primaryamount) : decimal.Zero;
            // UrlEncode followed by UrlDecode returns "<<<Break>>>" unchanged, so the result is
            // the customer text, " <<<Break>>> ", then the merchant text. For example, "CUST" and
            // "MERCH" give "CUST <<<Break>>> MERCH". The marker is present even when both parts
            // are empty.
            this.ReceiptText = xml.customerreceipttext.Parse() + " " + WebUtility.UrlDecode(WebUtility.UrlEncode("<<<Break>>>")) + " " + xml.merchantreceipttext.Parse();
            this.ResponseCode = xml.response.Parse();
            this.RetrievalReference = xml.retrievalreference.Parse();
            this.SecondaryAmount = xml.secondaryamount != null ? decimal.Parse(xml.secondaryamount) : decimal.Zero;
            this.VerifyId = xml.verifyid.Parse();
            this.IycAvailableBalance = xml.iycavailablebalance != null ? decimal.Parse(xml.iycavailablebalance) : decimal.Zero;
            this.IycBalance = xml.iycbalance != null ? decimal.Parse(xml.iycbalance) : decimal.Zero;
            this.IycCardFormatted = xml.iyccardformatted.Parse();
            this.IycExpiration = xml.iycexpiration.Parse();
            this.IycReasonText = xml.iycreasontext.Parse();
            this.SignatureBlock = xml.signatureblock.Parse();
            this.SignatureDeviceType = xml.signaturedevicetype.Parse();
            this.EmvRequiresSignature = xml.emvrequiresignature.Parse();
            this.EmvOnlineDecision = xml.emvonlinedecision.Parse();
            this.EmvOfflineDecision = xml.emvofflinedecision.Parse();
            this.VoiceMerchantAccount = xml.voicemerchantaccount.Parse();
            // VoiceReferralNumber is filled from the voicephonenumber element.
            this.VoiceReferralNumber = xml.voicephonenumber.Parse();
        }
	}
}
