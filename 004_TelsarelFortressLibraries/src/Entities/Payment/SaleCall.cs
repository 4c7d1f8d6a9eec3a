/*
 * Holds the fields of a card sale request and turns them into a single parameter string that
 * starts with "stx=" and joins "Key=value" pairs with "&". Both ToString and ToRequestString open
 * with BeginRequest and close with EndRequest, so the header fields always come first and the
 * trailer last. ToString passes every sale field through the ToUtgString helpers. ToRequestString
 * writes a smaller set with string.Format, skipping several optional fields when they are null or
 * blank. The P2Pe block is written differently when P2PeDeviceType is "02".
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
	/// <summary>
	/// Only members marked [DataMember] take part in data-contract serialization, and every
	/// property declared here is marked. Inherited members such as Invoice, TranId and the
	/// credentials come from UtgCall.
	/// </summary>
	[DataContract()]
	public class SaleCall : UtgCall
	{
		[DataMember]
		public String CardEntryMode { get; set; }

		[DataMember]
		public String CardPresent { get; set; }

		[DataMember]
		public String CardType { get; set; }

		[DataMember]
		public Int32 Clerk { get; set; }

		[DataMember]
		public String CustomerName { get; set; }

		[DataMember]
		public String Cvv2Code { get; set; }

		[DataMember]
		public String Cvv2Indicator { get; set; }

		[DataMember]
		public String DestinationZipCode { get; set; }

		[DataMember]
		public String Notes { get; set; }

		[DataMember]
		public String OverrideBusinessDate { get; set; }

		/// <summary>
		/// Decimal and Int32 properties default to 0 rather than null. ToRequestString therefore
		/// always writes them, for example "&amp;PrimaryAmount=0" for a sale whose amount was never
		/// set.
		/// </summary>
		[DataMember]
		public Decimal PrimaryAmount { get; set; }

		[DataMember]
		public String ProductDescriptor1 { get; set; }

		[DataMember]
		public String ProductDescriptor2 { get; set; }

		[DataMember]
		public String ProductDescriptor3 { get; set; }

		[DataMember]
		public String ProductDescriptor4 { get; set; }

		[DataMember]
		public Decimal SecondaryAmount { get; set; }

		[DataMember]
		public String StreetAddress { get; set; }

		[DataMember]
		public Decimal TaxAmount { get; set; }

		[DataMember]
		public String TaxIndicator { get; set; }

		[DataMember]
		public String TokenSerialNumber { get; set; }

		[DataMember]
		public String ZipCode { get; set; }

		[DataMember]
		public Decimal IycBalance { get; set; }

		[DataMember]
		public String IycCardType { get; set; }

		[DataMember]
		public String IycDiscount { get; set; }

		[DataMember]
		public Int32 SignatureBlockNumber { get; set; }

		[DataMember]
		public String SignatureBlock { get; set; }

		[DataMember]
		public String SignatureDeviceType { get; set; }

		[DataMember]
		public Int32 SignatureTotalBlocks { get; set; }

		[DataMember]
		public String HotelArrivalDate { get; set; }

		[DataMember]
		public String HotelDepartureDate { get; set; }

		[DataMember]
		public String HotelAdditionalCharges { get; set; }

		[DataMember]
		public String HotelPrimaryChargeType { get; set; }

		[DataMember]
		public String HotelSpecialCode { get; set; }

		[DataMember]
		public String AutoRentalAdditionalCharges { get; set; }

		[DataMember]
		public String AutoRentalDriverName { get; set; }

		[DataMember]
		public Decimal AutoRentalLateAdjustment { get; set; }

		[DataMember]
		public String AutoRentalNoShowIndicator { get; set; }

		[DataMember]
		public String AutoRentalRentalAgreement { get; set; }

		[DataMember]
		public String AutoRentalRentalCity { get; set; }

		[DataMember]
		public String AutoRentalRentalDate { get; set; }

		[DataMember]
		public String AutoRentalRentalState { get; set; }

		[DataMember]
		public String AutoRentalRentalTime { get; set; }

		[DataMember]
		public String AutoRentalRentalZipCode { get; set; }

		[DataMember]
		public String AutoRentalReturnCity { get; set; }

		[DataMember]
		public String AutoRentalReturnDate { get; set; }

		[DataMember]
		public String AutoRentalReturnState { get; set; }

		[DataMember]
		public String AutoRentalReturnTime { get; set; }

		[DataMember]
		public String AutoRentalReturnZipCode { get; set; }

		[DataMember]
		public String DebitPinPadBlock { get; set; }

		[DataMember]
		public String DebitPinPadBlockFormat { get; set; }

		[DataMember]
		public String DebitPinPadKey { get; set; }

		[DataMember]
		public String DebitPinPadType { get; set; }

		[DataMember]
		public String IiasType1 { get; set; }

		[DataMember]
		public Decimal IiasAmount1 { get; set; }

		[DataMember]
		public String IiasType2 { get; set; }

		[DataMember]
		public Decimal IiasAmount2 { get; set; }

		[DataMember]
		public String IiasType3 { get; set; }

		[DataMember]
		public Decimal IiasAmount3 { get; set; }

		[DataMember]
		public String IiasType4 { get; set; }

		[DataMember]
		public Decimal IiasAmount4 { get; set; }

		[DataMember]
		public String P2PeDeviceType { get; set; }

		/// <summary>
		/// How this value is emitted depends on P2PeDeviceType. For "02" it goes through UnEncode
		/// before being appended; for any other value it is appended as stored. Both paths use the
		/// non-encoded helper.
		/// </summary>
		[DataMember]
		public String P2PeBlock { get; set; }

		[DataMember]
		public Boolean? IsPartialCredit { get; set; }

		[DataMember]
		public Int32 CreditInvoiceNumber { get; set; }

        /// <summary>
        /// Builds the full request by appending every sale field, in this fixed order, between
        /// BeginRequest and EndRequest. String, Int32 and Decimal values all go through the
        /// ToUtgString overloads with the parameter prefix as argument. Reordering the Append calls
        /// reorders the parameters in the output.
        /// </summary>
        public override String ToString()
        {
            var s = new StringBuilder();
            // BeginRequest supplies "stx=" and the credentials, so every later pair starts with
            // "&".
            s.Append(this.BeginRequest());
            // Invoice is converted to text and URL-encoded here before reaching ToUtgString, the
            // same way BeginRequest handles it.
            s.Append(WebUtility.UrlEncode(this.Invoice.ToString()).ToUtgString(@"&Invoice="));
            s.Append(this.TranId.ToString().ToUtgString(@"&TranId="));
            s.Append(this.CardEntryMode.ToUtgString(@"&CardEntryMode="));
            s.Append(this.CardPresent.ToUtgString(@"&CardPresent="));
            s.Append(this.CardType.ToUtgString(@"&CardType="));
            s.Append(this.Clerk.ToUtgString(@"&Clerk="));
            s.Append(this.CustomerName.ToUtgString(@"&CustomerName="));
            s.Append(this.Cvv2Code.ToUtgString(@"&CVV2Code="));
            s.Append(this.Cvv2Indicator.ToUtgString(@"&CVV2Indicator="));
            s.Append(this.DestinationZipCode.ToUtgString(@"&DestinationZipCode="));
            s.Append(this.Notes.ToUtgString(@"&Notes="));
            s.Append(this.OverrideBusinessDate.ToUtgString(@"&OverrideBusinessDate="));
            s.Append(this.PrimaryAmount.ToUtgString(@"&PrimaryAmount="));
            s.Append(this.ProductDescriptor1.ToUtgString(@"&ProductDescriptor1="));
            s.Append(this.ProductDescriptor2.ToUtgString(@"&ProductDescriptor2="));
            s.Append(this.ProductDescriptor3.ToUtgString(@"&ProductDescriptor3="));
            s.Append(this.ProductDescriptor4.ToUtgString(@"&ProductDescriptor4="));
            s.Append(this.SecondaryAmount.ToUtgString(@"&SecondaryAmount="));
            s.Append(this.StreetAddress.ToUtgString(@"&StreetAddress="));
            s.Append(this.TaxAmount.ToUtgString(@"&TaxAmount="));
            s.Append(this.TaxIndicator.ToUtgString(@"&TaxIndicator="));
            s.Append(this.TokenSerialNumber.ToUtgString(@"&TokenSerialNumber="));
            s.Append(this.ZipCode.ToUtgString(@"&ZipCode="));
            // The IYC balance and the four IIAS amounts get the extra pattern "##########0.00". As
            // a .NET custom numeric format, this gives at least one integer digit and exactly two
            // decimals, so 12.5 would render as "12.50" and 0 as "0.00". The other Decimal fields
            // use the overload without a pattern.
            s.Append(this.IycBalance.ToUtgString(@"&IYCBalance=", @"##########0.00"));
            s.Append(this.IycCardType.ToUtgString(@"&IYCCardType="));
            s.Append(this.IycDiscount.ToUtgString(@"&IYCDiscount="));
            s.Append(this.SignatureBlockNumber.ToUtgString(@"&SignatureBlockNumber="));
            // SignatureBlock goes through ToUtgNonEncodedString instead of ToUtgString, so it does
            // not take the path the ordinary string fields take.
            s.Append(this.SignatureBlock.ToUtgNonEncodedString(@"&SignatureBlock="));
            s.Append(this.SignatureDeviceType.ToUtgString(@"&SignatureDeviceType="));
            s.Append(this.SignatureTotalBlocks.ToUtgString(@"&SignatureTotalBlocks="));
            s.Append(this.HotelArrivalDate.ToUtgString(@"&HotelArrivalDate="));
            s.Append(this.HotelDepartureDate.ToUtgString(@"&HotelDepartureDate="));
            s.Append(this.HotelAdditionalCharges.ToUtgString(@"&HotelAdditionalCharges="));
            s.Append(this.HotelPrimaryChargeType.ToUtgString(@"&HotelPrimaryChargeType="));
            s.Append(this.HotelSpecialCode.ToUtgString(@"&HotelSpecialCode="));
            s.Append(this.AutoRentalAdditionalCharges.ToUtgString(@"&AutoRentalAdditionalCharges="));
            s.Append(this.AutoRentalDriverName.ToUtgString(@"&AutoRentalDriverName="));
            s.Append(this.AutoRentalLateAdjustment.ToUtgString(@"&AutoRentalLateAdjustment="));
            s.Append(this.AutoRentalNoShowIndicator.ToUtgString(@"&AutoRentalNoShowIndicator="));
            s.Append(this.AutoRentalRentalAgreement.ToUtgString(@"&AutoRentalRentalAgreement="));
            s.Append(this.AutoRentalRentalCity.ToUtgString(@"&AutoRentalRentalCity="));
            s.Append(this.AutoRentalRentalDate.ToUtgString(@"&AutoRentalRentalDate="));
            s.Append(this.AutoRentalRentalState.ToUtgString(@"&AutoRentalRentalState="));
            s.Append(this.AutoRentalRentalTime.ToUtgString(@"&AutoRentalRentalTime="));
            s.Append(this.AutoRentalRentalZipCode.ToUtgString(@"&AutoRentalRentalZipCode="));
            s.Append(this.AutoRentalReturnCity.ToUtgString(@"&AutoRentalReturnCity="));
            s.Append(this.AutoRentalReturnDate.ToUtgString(@"&AutoRentalReturnDate="));
            s.Append(this.AutoRentalReturnState.ToUtgString(@"&AutoRentalReturnState="));
            s.Append(this.AutoRentalReturnTime.ToUtgString(@"&AutoRentalReturnTime="));
            s.Append(this.AutoRentalReturnZipCode.ToUtgString(@"&AutoRentalReturnZipCode="));
            s.Append(this.DebitPinPadBlock.ToUtgString(@"&DebitPINPadBlock="));
            s.Append(this.DebitPinPadBlockFormat.ToUtgString(@"&DebitPINPadBlockFormat="));
            s.Append(this.DebitPinPadKey.ToUtgString(@"&DebitPINPadKey="));
            s.Append(this.DebitPinPadType.ToUtgString(@"&DebitPINPadType="));
            s.Append(this.IiasType1.ToUtgString(@"&IIASType1="));
            s.Append(this.IiasAmount1.ToUtgString(@"&IIASAmount1=", @"##########0.00"));
            s.Append(this.IiasType2.ToUtgString(@"&IIASType2="));
            s.Append(this.IiasAmount2.ToUtgString(@"&IIASAmount2=", @"##########0.00"));
            s.Append(this.IiasType3.ToUtgString(@"&IIASType3="));
            s.Append(this.IiasAmount3.ToUtgString(@"&IIASAmount3=", @"##########0.00"));
            s.Append(this.IiasType4.ToUtgString(@"&IIASType4="));
            s.Append(this.IiasAmount4.ToUtgString(@"&IIASAmount4=", @"##########0.00"));
            s.Append(this.P2PeDeviceType.ToUtgString(@"&P2PeDeviceType="));
            // Only the exact string "02" selects the UnEncode path. Null, "2" or any other value
            // falls to the else branch and appends P2PeBlock as stored.
            if (this.P2PeDeviceType != null && this.P2PeDeviceType == "02")
            {
                s.Append(this.P2PeBlock.UnEncode().ToUtgNonEncodedString(@"&P2PeBlock="));
            }
            else
            {
                s.Append(this.P2PeBlock.ToUtgNonEncodedString(@"&P2PeBlock="));
            }
            s.Append(this.TokenSerialNumber.ToUtgString(@"&TokenSerialNumber="));
            s.Append(this.EndRequest());
            return (s.ToString());
        }

		/// <summary>
		/// Builds a shorter request than ToString, using string.Format directly instead of the
		/// ToUtgString helpers. Null strings therefore format as empty values, e.g.
		/// "&amp;CardPresent=". Only Notes and the product descriptors are URL-encoded here. The
		/// header and trailer still come from BeginRequest and EndRequest.
		/// </summary>
		public override String ToRequestString()
		{
			var s = new StringBuilder();
            s.Append(this.BeginRequest());
			// CardEntryMode is left out entirely when null, but an empty string still produces
			// "&CardEntryMode=".
			if (this.CardEntryMode != null)
			{
				s.Append(string.Format(@"&CardEntryMode={0}", this.CardEntryMode));
			}
			// CardPresent, DestinationZipCode and TaxIndicator are written even when null, giving
			// a key with an empty value.
			s.Append(string.Format(@"&CardPresent={0}", this.CardPresent));
			s.Append(string.Format(@"&Clerk={0}", this.Clerk));
			s.Append(string.Format(@"&DestinationZipCode={0}", this.DestinationZipCode));
			// WebUtility.UrlEncode turns spaces into "+" and reserved characters like "&" into
			// percent escapes. This keeps free-text notes from splitting the parameter string.
			s.Append(string.Format(@"&Notes={0}", WebUtility.UrlEncode(this.Notes)));
			// Decimals and ints are formatted with the current culture by string.Format. A decimal
			// keeps its stored scale, so 12.50m prints "12.50" and 12.5m prints "12.5".
			s.Append(string.Format(@"&PrimaryAmount={0}", this.PrimaryAmount));
			s.Append(string.Format(@"&SecondaryAmount={0}", this.SecondaryAmount));
			// A product descriptor is skipped when it is null, empty or only whitespace; otherwise
			// it is URL-encoded. Descriptor 3 can be sent without descriptors 1 and 2.
			if (!string.IsNullOrWhiteSpace(this.ProductDescriptor1))
			{
				s.Append(string.Format(@"&ProductDescriptor1={0}", WebUtility.UrlEncode(this.ProductDescriptor1)));
			}
			if (!string.IsNullOrWhiteSpace(this.ProductDescriptor2))
			{
				s.Append(string.Format(@"&ProductDescriptor2={0}", WebUtility.UrlEncode(this.ProductDescriptor2)));
			}
			if (!string.IsNullOrWhiteSpace(this.ProductDescriptor3))
			{
				s.Append(string.Format(@"&ProductDescriptor3={0}", WebUtility.UrlEncode(this.ProductDescriptor3)));
			}
			if (!string.IsNullOrWhiteSpace(this.ProductDescriptor4))
			{
				s.Append(string.Format(@"&ProductDescriptor4={0}", WebUtility.UrlEncode(this.ProductDescriptor4)));
			}
			s.Append(string.Format(@"&TaxAmount={0}", this.TaxAmount));
			s.Append(string.Format(@"&TaxIndicator={0}", this.TaxIndicator));
            // The P2Pe device type and block are sent only when a device type is set. A null type
            // leaves both parameters out.
            if (this.P2PeDeviceType != null)
            {
                s.Append(string.Format(@"&P2PeDeviceType={0}", this.P2PeDeviceType));
            }

            // With type "02" the block goes through UnEncode first; with any other non-null type
            // it is written unchanged. The else-if repeats the null test so a null type writes no
            // P2PeBlock at all.
            if (this.P2PeDeviceType != null && this.P2PeDeviceType == "02")
            {
                s.Append(string.Format(@"&P2PeBlock={0}", this.P2PeBlock.UnEncode()));
            }
            else if (this.P2PeDeviceType != null)
            {
                s.Append(string.Format(@"&P2PeBlock={0}", this.P2PeBlock));
            }
            s.Append(this.EndRequest());
			return (s.ToString());
		}

        /// <summary>
        /// Writes the header shared by both request builders: stx, then either an access token or
        /// the merchant credentials, then the API, date, card and terminal fields in a fixed order.
        /// Each value goes through the ToUtgString helpers except ApiSignature, which uses the
        /// non-encoded helper.
        /// </summary>
        public override String BeginRequest()
        {
            var s = new StringBuilder();
            s.Append(this.Stx.ToUtgString(@"stx="));
            // A non-blank AccessToken replaces the MerchantId, APISerialNumber and APIPassword
            // triple, so exactly one of the two ways of identifying the caller is written. A token
            // that is only whitespace counts as absent and falls back to the triple.
            if (!string.IsNullOrWhiteSpace(this.AccessToken))
            {
                // The token is URL-encoded before ToUtgString so characters such as "+" or "/" in
                // it survive in the query string.
                s.Append(WebUtility.UrlEncode(this.AccessToken).ToUtgString(@"&AccessToken="));
            }
            else
            {
                s.Append(this.MerchantId.ToUtgString(@"&MerchantId="));
                s.Append(this.ApiSerialNumber.ToUtgString(@"&APISerialNumber="));
                s.Append(this.ApiPassword.ToUtgString(@"&APIPassword="));
            }
            s.Append(this.ApiFormat.ToUtgString(@"&APIFormat="));
            s.Append(this.ApiOptions.ToUtgString(@"&APIOptions="));
            s.Append(this.ApiSignature.ToUtgNonEncodedString(@"&APISignature="));
            s.Append(this.ContentType.ToUtgString(@"&ContentType="));
            s.Append(this.FunctionRequestCode.ToUtgString(@"&FunctionRequestCode="));
            s.Append(this.Date.ToUtgString(@"&Date="));
            s.Append(this.Time.ToUtgString(@"&Time="));
            s.Append(this.CardNumber.ToUtgString(@"&CardNumber="));
            s.Append(this.CustomerReference.ToUtgString(@"&CustomerReference="));
            s.Append(this.ExpirationDate.ToUtgString(@"&ExpirationDate="));
            // Invoice appears here in the header. ToString also appends it again after
            // BeginRequest.
            s.Append(WebUtility.UrlEncode(this.Invoice.ToString()).ToUtgString(@"&Invoice="));
            s.Append(this.ReceiptTextColumns.ToUtgString(@"&ReceiptTextColumns="));
            s.Append(this.RequestorReference.ToUtgString(@"&RequestorReference="));
            s.Append(this.SaleFlag.ToUtgString(@"&SaleFlag="));
            s.Append(this.TerminalId.ToUtgString(@"&TerminalId="));
            s.Append(this.TrackInformation.ToUtgString(@"&TrackInformation="));
            s.Append(this.UniqueId.ToUtgString(@"&UniqueId="));
            s.Append(this.Vendor.ToUtgString(@"&Vendor="));
            return (s.ToString());
        }
	}
}
