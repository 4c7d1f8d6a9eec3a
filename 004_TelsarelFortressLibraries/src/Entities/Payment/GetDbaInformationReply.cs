/*
 * Represents the reply to a DBA information request: the common UtgReply fields plus the
 * merchant's business name, address, phone, type, currency, revision, card abbreviations and
 * business-day ending time. Parse fills everything from a UtgXmlResponse. Every merchant field is
 * kept as URL-decoded text with no further conversion, so a missing element leaves that property
 * null.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Payment
{
    [DataContract]
    public class GetDbaInformationReply : UtgReply
    {
		#region Properties ...

		/// <summary>
		/// Filled from the dayendingtime element and kept as text, so its time format is whatever
		/// the gateway sends.
		/// </summary>
		[DataMember]
        public string BusinessDayEndingTime { get; set; }

        /// <summary>
        /// Filled from the cardabb element.
        /// </summary>
        [DataMember]
        public string CardAbbreviations { get; set; }

        [DataMember]
        public string Dba { get; set; }

        [DataMember]
        public string DbaAddressLine1 { get; set; }

        [DataMember]
        public string DbaAddressLine2 { get; set; }

        [DataMember]
        public string DbaCity { get; set; }

        [DataMember]
        public string DbaState { get; set; }

        [DataMember]
        public string DbaZipCode { get; set; }

        [DataMember]
        public string DbaPhone { get; set; }

        [DataMember]
        public string MerchantType { get; set; }

        [DataMember]
        public string CurrencyCode { get; set; }

        [DataMember]
        public string Revision { get; set; }

        #endregion

        #region Methods ...

        /// <summary>
        /// Runs the common reply assignments first, in the same order as the other UtgReply
        /// subclasses, then the merchant fields. A failure in one of the integer parses throws
        /// before any merchant field is set.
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
            // Invoice, MerchantId and TranId are the only integer conversions here: the raw
            // element is parsed without decoding, an absent element means 0, and non-numeric text
            // throws FormatException.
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
            // For BusinessDayEndingTime and CardAbbreviations, the element names differ from the
            // property names, so a rename on either side has to be matched here.
            BusinessDayEndingTime = xml.dayendingtime.Parse();
            CardAbbreviations = xml.cardabb.Parse();
            Dba = xml.dba.Parse();
            DbaAddressLine1 = xml.dbaaddressline1.Parse();
            DbaAddressLine2 = xml.dbaaddressline2.Parse();
            DbaCity = xml.dbacity.Parse();
            DbaState = xml.dbastate.Parse();
            DbaZipCode = xml.dbazipcode.Parse();
            DbaPhone = xml.dbaphone.Parse();
            MerchantType = xml.merchanttype.Parse();
            CurrencyCode = xml.currencycode.Parse();
            Revision = xml.revision.Parse();
        }

        #endregion
    }
}
