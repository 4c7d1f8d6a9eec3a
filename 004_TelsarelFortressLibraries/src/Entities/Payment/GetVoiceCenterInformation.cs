/*
 * Pairs the request and reply for voice center information. GetVoiceCenterInformationCall builds
 * the query string from the UtgCall prefix and suffix around Invoice, TranId and
 * TokenSerialNumber. GetVoiceCenterInformationReply reads the gateway's UtgXmlResponse back into
 * the common reply fields plus a voice merchant account and referral number.
 */
using System.Linq;
using System.Text;
using System.Net;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class GetVoiceCenterInformationCall : UtgCall
    {
		#region Properties ...

		[DataMember]
        public string TokenSerialNumber { get; set; }

        #endregion

		#region Methods ...

		public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(BeginRequest());
            stringBuilder.Append(WebUtility.UrlEncode(Invoice.ToString()).ToUtgString("&Invoice="));
            stringBuilder.Append(TranId.ToString().ToUtgString("&TranId="));
            // A null TokenSerialNumber drops the parameter entirely instead of sending it empty; a
            // non-null value is URL-encoded.
            stringBuilder.Append(TokenSerialNumber.ToUtgString("&TokenSerialNumber="));
            stringBuilder.Append(EndRequest());

            return stringBuilder.ToString();
        }

        #endregion
    }

    /// <summary>
    /// Shares only the UtgReply base with the call type above; nothing links a reply instance to
    /// the call that produced it.
    /// </summary>
    [DataContract]
    public class GetVoiceCenterInformationReply : UtgReply
    {
		#region Properties ...

		[DataMember]
        public string VoiceMerchantAccount { get; set; }

        [DataMember]
        public string VoiceReferralNumber { get; set; }

        #endregion

        #region Methods ...

        /// <summary>
        /// Makes the same common assignments as the other reply types, followed by the two voice
        /// fields. The integer parses for Invoice, MerchantId and TranId give 0 when absent and
        /// throw on non-numeric text, leaving the voice fields unset.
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
			VoiceMerchantAccount = xml.voicemerchantaccount.Parse();
			// VoiceReferralNumber comes from the voicephonenumber element, not one named after the
			// property; both voice values stay URL-decoded text and are null when absent.
			VoiceReferralNumber = xml.voicephonenumber.Parse();
        }

        #endregion
    }
}
