/*
 * Holds one flattened row of a tender report. It carries the merchant and clerk ids with their
 * names, the tender type and status, the amount, and the card, check, campaign and email details
 * for that payment.
 */
using System;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class TenderReport
    {
        #region Properties

        [DataMember]
        public int MerchantId { get; set; }

        [DataMember]
        public string Merchant { get; set; }

        [DataMember]
        public int SaleNumber { get; set; }

        [DataMember]
        public int ClerkId { get; set; }

        [DataMember]
        public string Clerk { get; set; }

        [DataMember]
        public string TransactionType { get; set; }

        [DataMember]
        public string TenderType { get; set; }

        /// <summary>
        /// TenderTypeId keeps the numeric id beside its text TenderType, so rows can be matched
        /// against TenderType.IsValidTenderType or Tender.IsCustomTender.
        /// </summary>
        [DataMember]
        public int TenderTypeId { get; set; }

        /// <summary>
        /// DateTimeOffset keeps the offset alongside the time, as SaleReport does.
        /// </summary>
        [DataMember]
        public DateTimeOffset SaleDateTime { get; set; }

        [DataMember]
        public decimal Amount { get; set; }

        [DataMember]
        public int InvoiceNumber { get; set; }

        [DataMember]
        public string CardType { get; set; }

        [DataMember]
        public string Last4 { get; set; }

        [DataMember]
        public string AuthorizationCode { get; set; }

        [DataMember]
        public string UniqueId { get; set; }

        [DataMember]
        public string CheckNumber { get; set; }

        [DataMember]
        public string CampaignId { get; set; }

        [DataMember]
        public string CampaignFirstName { get; set; }

        [DataMember]
        public string CampaignLastName { get; set; }

        /// <summary>
        /// Status is text here, while Tender stores TransactionStatusId as a number.
        /// </summary>
        [DataMember]
        public string Status { get; set; }

        [DataMember]
        public string EmailAddress { get; set; }

        #endregion

    }
}
