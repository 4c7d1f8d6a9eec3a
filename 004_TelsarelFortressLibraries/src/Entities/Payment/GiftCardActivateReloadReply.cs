/*
 * Holds the reply to a gift card activate or reload request: the card's entry mode, type, clerk,
 * balances, formatted number, expiration, receipt text and response. Parse fills the common
 * UtgReply fields and then these from a UtgXmlResponse, URL-decoding the text. GiftCardBatchReply
 * groups several of these replies in a list.
 */
using System.Web;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class GiftCardActivateReloadReply : UtgReply
    {
        #region Properties ...

        [DataMember]
        public string CardEntryMode { get; set; }

        [DataMember]
        public string CardType { get; set; }

        [DataMember]
        public string Clerk { get; set; }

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

        [DataMember]
        public string Response { get; set; }

		/// <summary>
		/// GiftCardSaleItemId is not set by Parse, so it stays 0 until the caller assigns it.
		/// </summary>
		[DataMember]
		public int GiftCardSaleItemId { get; set; }

		#endregion

		#region Methods ...

		/// <summary>
		/// The common assignments come first, in the same order as the other reply types. A
		/// FormatException from any numeric conversion stops Parse partway, with earlier properties
		/// already set.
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
            // Unlike the amounts in other replies, both balances are URL-decoded before
            // decimal.Parse under the current culture, so "25.00" becomes 25.00M. An absent
            // element gives 0.00M, and non-numeric text throws FormatException.
            IycAvailableBalance = xml.iycavailablebalance != null ? decimal.Parse(xml.iycavailablebalance.Parse()) : 0.00M;
            IycBalance = xml.iycbalance != null ? decimal.Parse(xml.iycbalance.Parse()) : 0.00M;
            IycCardFormatted = xml.iyccardformatted.Parse();
            IycExpiration = xml.iycexpiration.Parse();
            ReceiptText = xml.receipttext.Parse();
            // Response is read from the response element; other replies store that element in a
            // property named ResponseCode.
            Response = xml.response.Parse();
        }

        #endregion
    }
}
