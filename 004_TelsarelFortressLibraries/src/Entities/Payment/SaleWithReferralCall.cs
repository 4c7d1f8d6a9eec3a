/*
 * Builds the outgoing request text for a sale that carries an Authorization value, adding that one
 * property to what it inherits from SaleCall. ToString and ToRequestString each wrap key=value
 * pairs between BeginRequest and EndRequest, so the header always comes first and the closing part
 * last. ToString emits the full field set through the ToUtg helpers. ToRequestString builds a
 * shorter string by direct interpolation and skips some fields when they are empty. Both handle
 * the P2PE block the same way: it goes through UnEncode only when the device type is "02".
 */
using System.Runtime.Serialization;
using System.Text;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class SaleWithReferralCall : SaleCall
    {
        /// <summary>
        /// The one property this class adds to SaleCall; both ToString and ToRequestString write it
        /// near the front of the request.
        /// </summary>
        [DataMember]
        public string Authorization { get; set; }

        /// <summary>
        /// Appends each inherited field and Authorization as "&amp;Key=" plus its value through
        /// ToUtgString, giving one ampersand-joined string. Keys keep their own spelling, such as
        /// CVV2Code, IYCBalance and DebitPINPadBlock, and differ in casing from the C# property
        /// names, so renaming a property must not change its key.
        /// </summary>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();

            s.Append(this.BeginRequest());

            // TranId is sent under its own key, as SaleCall does.
            s.Append(TranId.ToString().ToUtgString("&TranId="));

            s.Append(Authorization.ToUtgString("&Authorization="));
            s.Append(CardEntryMode.ToUtgString("&CardEntryMode="));
            s.Append(CardPresent.ToUtgString("&CardPresent="));
            s.Append(CardType.ToUtgString("&CardType="));
            s.Append(Clerk.ToUtgString("&Clerk="));
            s.Append(CustomerName.ToUtgString("&CustomerName="));
            s.Append(Cvv2Code.ToUtgString("&CVV2Code="));
            s.Append(Cvv2Indicator.ToUtgString("&CVV2Indicator="));
            s.Append(DestinationZipCode.ToUtgString("&DestinationZipCode="));
            s.Append(Notes.ToUtgString("&Notes="));
            s.Append(OverrideBusinessDate.ToUtgString("&OverrideBusinessDate="));
            s.Append(PrimaryAmount.ToUtgString("&PrimaryAmount="));
            s.Append(ProductDescriptor1.ToUtgString("&ProductDescriptor1="));
            s.Append(ProductDescriptor2.ToUtgString("&ProductDescriptor2="));
            s.Append(ProductDescriptor3.ToUtgString("&ProductDescriptor3="));
            s.Append(ProductDescriptor4.ToUtgString("&ProductDescriptor4="));
            s.Append(SecondaryAmount.ToUtgString("&SecondaryAmount="));
            s.Append(StreetAddress.ToUtgString("&StreetAddress="));
            s.Append(TaxAmount.ToUtgString("&TaxAmount="));
            s.Append(TaxIndicator.ToUtgString("&TaxIndicator="));
            s.Append(TokenSerialNumber.ToUtgString("&TokenSerialNumber="));
            s.Append(ZipCode.ToUtgString("&ZipCode="));

            // The format string "##########0.00" uses .NET custom numeric notation: at least one
            // integer digit and exactly two decimals, so 5 is written as "5.00" and 0.5 as "0.50".
            s.Append(IycBalance.ToUtgString("&IYCBalance=", "##########0.00"));
            s.Append(IycCardType.ToUtgString("&IYCCardType="));
            s.Append(IycDiscount.ToUtgString("&IYCDiscount="));
            s.Append(SignatureBlockNumber.ToUtgString("&SignatureBlockNumber="));
            // SignatureBlock goes through ToUtgNonEncodedString, while the signature fields around
            // it go through ToUtgString.
            s.Append(SignatureBlock.ToUtgNonEncodedString("&SignatureBlock="));
            s.Append(SignatureDeviceType.ToUtgString("&SignatureDeviceType="));
            s.Append(SignatureTotalBlocks.ToUtgString("&SignatureTotalBlocks="));

            s.Append(HotelArrivalDate.ToUtgString("&HotelArrivalDate="));
            s.Append(HotelDepartureDate.ToUtgString("&HotelDepartureDate="));
            s.Append(HotelAdditionalCharges.ToUtgString("&HotelAdditionalCharges="));
            s.Append(HotelPrimaryChargeType.ToUtgString("&HotelPrimaryChargeType="));
            s.Append(HotelSpecialCode.ToUtgString("&HotelSpecialCode="));

            s.Append(AutoRentalAdditionalCharges.ToUtgString("&AutoRentalAdditionalCharges="));
            s.Append(AutoRentalDriverName.ToUtgString("&AutoRentalDriverName="));
            s.Append(AutoRentalLateAdjustment.ToUtgString("&AutoRentalLateAdjustment="));
            s.Append(AutoRentalNoShowIndicator.ToUtgString("&AutoRentalNoShowIndicator="));
            s.Append(AutoRentalRentalAgreement.ToUtgString("&AutoRentalRentalAgreement="));
            s.Append(AutoRentalRentalCity.ToUtgString("&AutoRentalRentalCity="));
            s.Append(AutoRentalRentalDate.ToUtgString("&AutoRentalRentalDate="));
            s.Append(AutoRentalRentalState.ToUtgString("&AutoRentalRentalState="));
            s.Append(AutoRentalRentalTime.ToUtgString("&AutoRentalRentalTime="));
            s.Append(AutoRentalRentalZipCode.ToUtgString("&AutoRentalRentalZipCode="));
            s.Append(AutoRentalReturnCity.ToUtgString("&AutoRentalReturnCity="));
            s.Append(AutoRentalReturnDate.ToUtgString("&AutoRentalReturnDate="));
            s.Append(AutoRentalReturnState.ToUtgString("&AutoRentalReturnState="));
            s.Append(AutoRentalReturnTime.ToUtgString("&AutoRentalReturnTime="));
            s.Append(AutoRentalReturnZipCode.ToUtgString("&AutoRentalReturnZipCode="));

            s.Append(DebitPinPadBlock.ToUtgString("&DebitPINPadBlock="));
            s.Append(DebitPinPadBlockFormat.ToUtgString("&DebitPINPadBlockFormat="));
            s.Append(DebitPinPadKey.ToUtgString("&DebitPINPadKey="));
            s.Append(DebitPinPadType.ToUtgString("&DebitPINPadType="));

            s.Append(IiasType1.ToUtgString("&IIASType1="));
            // Each IIAS amount uses the same two-decimal format as IycBalance, and each amount
            // follows its matching type key.
            s.Append(IiasAmount1.ToUtgString("&IIASAmount1=", "##########0.00"));
            s.Append(IiasType2.ToUtgString("&IIASType2="));
            s.Append(IiasAmount2.ToUtgString("&IIASAmount2=", "##########0.00"));
            s.Append(IiasType3.ToUtgString("&IIASType3="));
            s.Append(IiasAmount3.ToUtgString("&IIASAmount3=", "##########0.00"));
            s.Append(IiasType4.ToUtgString("&IIASType4="));
            s.Append(IiasAmount4.ToUtgString("&IIASAmount4=", "##########0.00"));

            s.Append(P2PeDeviceType.ToUtgString("&P2PeDeviceType="));

            // A device type of exactly "02" sends the block through UnEncode first. Every other
            // value, including null, sends the block as it is stored.
            if (P2PeDeviceType != null && P2PeDeviceType == "02")
            {
                s.Append(P2PeBlock.UnEncode().ToUtgNonEncodedString("&P2PeBlock="));
            }
            else
            {
                s.Append(P2PeBlock.ToUtgNonEncodedString("&P2PeBlock="));
            }
            s.Append(TokenSerialNumber.ToUtgString("&TokenSerialNumber="));

            s.Append(this.EndRequest());

            return s.ToString();
        }

        /// <summary>
        /// Builds a shorter request by plain string interpolation, with no ToUtg helpers. In C#, a
        /// null value interpolates as empty text, so a field that is always written still appears
        /// as "&amp;Key=" with nothing after it.
        /// </summary>
        public override string ToRequestString()
        {
            StringBuilder s = new StringBuilder();

            s.Append(this.BeginRequest());

            // Authorization is written on every call, even when it is null, in which case the
            // result is "&Authorization=".
            s.Append($"&Authorization={this.Authorization}");

            // CardEntryMode is left out only when it is null. An empty string is still written as
            // "&CardEntryMode=".
            if (CardEntryMode != null)
            {
                s.Append($"&CardEntryMode={this.CardEntryMode}");
            }
            s.Append($"&Clerk={this.Clerk}");
            s.Append($"&DestinationZipCode={this.DestinationZipCode}");

            // Of the fields that are always written, only Notes is URL-encoded. For example, "a
            // b&c" becomes "a+b%26c", so a note that contains '&' cannot split into an extra pair.
            s.Append($"&Notes={System.Net.WebUtility.UrlEncode(this.Notes)}");

            s.Append($"&PrimaryAmount={this.PrimaryAmount}");
            s.Append($"&SecondaryAmount={this.SecondaryAmount}");
            // Each product descriptor is written only when it is not null, empty or whitespace,
            // and it is URL-encoded when written. An unset descriptor therefore adds no key at
            // all.
            if (!string.IsNullOrWhiteSpace(ProductDescriptor1))
            {
                s.Append($"&ProductDescriptor1={System.Net.WebUtility.UrlEncode(this.ProductDescriptor1)}");
            }

            if (!string.IsNullOrWhiteSpace(ProductDescriptor2))
            {
                s.Append($"&ProductDescriptor2={System.Net.WebUtility.UrlEncode(this.ProductDescriptor2)}");
            }

            if (!string.IsNullOrWhiteSpace(ProductDescriptor3))
            {
                s.Append($"&ProductDescriptor3={System.Net.WebUtility.UrlEncode(this.ProductDescriptor3)}");
            }

            if (!string.IsNullOrWhiteSpace(ProductDescriptor4))
            {
                s.Append($"&ProductDescriptor4={System.Net.WebUtility.UrlEncode(this.ProductDescriptor4)}");
            }

            s.Append($"&P2PeDeviceType={this.P2PeDeviceType}");
            
            // Same device-type rule as in ToString: only "02" sends the block through UnEncode.
            if (P2PeDeviceType != null && P2PeDeviceType == "02")
            {
                s.Append($"&P2PeBlock={this.P2PeBlock.UnEncode()}");
            }
            else
            {
                s.Append($"&P2PeBlock={this.P2PeBlock}");
            }

            s.Append($"&TaxAmount={this.TaxAmount}");
            s.Append($"&TaxIndicator={this.TaxIndicator}");
            s.Append(this.EndRequest());

            return s.ToString();
        }
    }
}
