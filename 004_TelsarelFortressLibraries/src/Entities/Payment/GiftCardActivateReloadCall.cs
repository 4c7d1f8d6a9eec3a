/*
 * Describes a gift card activate or reload request with two text renderings. ToString builds the
 * full gateway query with URL-encoded parameters and leaves out null strings. ToRequestString
 * writes only the four card fields between the same BeginRequest and EndRequest wrapping.
 */
using System.Linq;
using System.Text;
using System.Net;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class GiftCardActivateReloadCall : UtgCall
    {
        #region Properties ...

        [DataMember]
        public string CardPresent { get; set; }

        [DataMember]
        public string CardType { get; set; }

        [DataMember]
        public decimal IycBalance { get; set; }

        [DataMember]
        public string IycCardType { get; set; }

        [DataMember]
        public string TokenSerialNumber { get; set; }

		/// <summary>
		/// CardFunctionId and GiftCardSaleItemId are serialized with the contract, but neither
		/// rendering method writes them into a request.
		/// </summary>
		[DataMember]
		public int CardFunctionId { get; set; }

		[DataMember]
		public int GiftCardSaleItemId { get; set; }

		#endregion

		#region Methods ...

		public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(BeginRequest());
            stringBuilder.Append(WebUtility.UrlEncode(Invoice.ToString()).ToUtgString("&Invoice="));
            stringBuilder.Append(TranId.ToString().ToUtgString("&TranId="));
            stringBuilder.Append(CardPresent.ToUtgString("&CardPresent="));
            stringBuilder.Append(CardType.ToUtgString("&CardType="));
            // IycBalance is a decimal, so it is always sent, as "0" when unset, using the current
            // culture's number format.
            stringBuilder.Append(IycBalance.ToUtgString("&IYCBalance="));
            stringBuilder.Append(IycCardType.ToUtgString("&IYCCardType="));
            stringBuilder.Append(TerminalId.ToUtgString("&TerminalId="));
            stringBuilder.Append(TokenSerialNumber.ToUtgString("&TokenSerialNumber="));
            stringBuilder.Append(RequestorReference.ToUtgString("&RequestorReference="));
            stringBuilder.Append(Vendor.ToUtgString("&Vendor="));
            stringBuilder.Append(EndRequest());

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Values are inserted unencoded with string.Format, so a null string still emits its name
        /// with an empty value, such as "&amp;CardType=", and IycBalance appears even when 0.
        /// Invoice, TranId and the other ToString parameters are not included.
        /// </summary>
        public override string ToRequestString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(BeginRequest());
            stringBuilder.Append(string.Format("&CardPresent={0}", CardPresent));
            stringBuilder.Append(string.Format("&CardType={0}", CardType));
            stringBuilder.Append(string.Format("&IycBalance={0}", IycBalance));
            stringBuilder.Append(string.Format("&IycCardType={0}", IycCardType));
            stringBuilder.Append(EndRequest());

            return stringBuilder.ToString();
        }

		#endregion
	}
}
