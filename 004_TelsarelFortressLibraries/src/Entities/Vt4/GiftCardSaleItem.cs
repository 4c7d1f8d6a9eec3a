/*
 * WCF data contract linking a sale item to a gift card: the card number, numeric function and
 * status ids, and an active flag.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class GiftCardSaleItem
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int SaleItemId { get; set; }

        [DataMember]
        public int CardFunctionId { get; set; } //activate, recharge, sell

        [DataMember]
        public int CardStatusId { get; set; } //pending, active

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public string GiftCardNumber { get; set; }

        #region Extra Fields
        /// <summary>
        /// UniqueId sits in the Extra Fields region apart from the other members, but is serialized
        /// like them.
        /// </summary>
        [DataMember]
        public string UniqueId { get; set; }
        #endregion
    }
}
