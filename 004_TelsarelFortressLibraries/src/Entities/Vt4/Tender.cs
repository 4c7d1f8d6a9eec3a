/*
 * Describes one payment applied to a sale, with card, check, campaign and cashout details. It also
 * has static helpers that classify tender type ids. IsCustomTender reads CustomTenderList, and the
 * static field initializer runs before any static member is first used. So the list is ready even
 * though it is declared after the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class Tender
    {
        #region Properties
        [DataMember]
        public int Id { get; set; } //vt_Vt4.Tender.Id

        [DataMember]
        public int MerchantId { get; set; } //vt_Vt4.Tender.MerchantId

        [DataMember]
        public int SaleNumber { get; set; } //vt_Vt4.Tender.SaleNumber

        [DataMember]
        public int TenderTypeId { get; set; } //vt_Vt4.Tender.TenderTypeId

        [DataMember]
        public decimal Amount { get; set; } //vt_Vt4.Tender.Amount

        [DataMember]
        public decimal AmountApplied { get; set; } //vt_Vt4.Tender.AmountApplied

        [DataMember]
        public decimal Tip { get; set; } //vt_Vt4.Tender.Tip

        [DataMember]
        public string Email { get; set; } //vt_Vt4.Tender.Email

        [DataMember]
        public string Note { get; set; } //vt_Vt4.Tender.Note

        [DataMember]
        public string UniqueId { get; set; } //vt_Vt4.Tender.UniqueId

        [DataMember]
        public int TransactionId { get; set; } //vt_Vt4.Tender.TransactionId

        [DataMember]
        public int InvoiceNumber { get; set; } //vt_Vt4.Tender.InvoiceNumber

        [DataMember]
        public string CardType { get; set; } //vt_Vt4.Tender.CardType

        [DataMember]
        public string Last4 { get; set; } //vt_Vt4.Tender.Last4

        [DataMember]
        public string AuthorizationCode { get; set; } //vt_Vt4.Tender.AuthorizationCode

        [DataMember]
        public string ReceiptText { get; set; } //vt_Vt4.Tender.ReceiptText

        [DataMember]
        public int TransactionStatusId { get; set; } //vt_Vt4.Tender.TransactionStatusId

        [DataMember]
        public int OriginalSaleTenderId { get; set; } //vt_Vt4.Tender.OriginalSaleTenderId

        [DataMember]
        public string CheckNumber { get; set; } //vt_Vt4.Tender.CheckNumber

        [DataMember]
        public string CampaignFirstName { get; set; } //vt_Vt4.Tender.CampaignFirstName

        [DataMember]
        public string CampaignLastName { get; set; } //vt_Vt4.Tender.CampaignLastName

        [DataMember]
        public string CampaignId { get; set; } //vt_Vt4.Tender.CampaignId

        [DataMember]
        public bool IsCashout { get; set; } //vt_Vt4.Tender.IsCashout

        /// <summary>
        /// This is the only property without DataMember. DataContractSerializer serializes only
        /// marked members of a DataContract type, so a serialized Tender never carries its metadata
        /// list.
        /// </summary>
        public List<TenderMetadata> TenderMetadata { get; set; }

        /// <summary>
        /// The check is a membership test against CustomTenderList. For example, IsCustomTender(7)
        /// returns true and IsCustomTender(5) returns false.
        /// </summary>
        public static bool IsCustomTender(int tenderTypeId)
        {
            return CustomTenderList.Contains(tenderTypeId);
        }

        /// <summary>
        /// All three ids fall inside the 1 to 7 range accepted by TenderType.IsValidTenderType.
        /// </summary>
        public static readonly List<int> CustomTenderList = new List<int> { 4, 7, 6 };
        #endregion
    }
}
