/*
 * WCF data contract for a sellable item of a merchant, identified by merchant id and item number.
 * It holds pricing, tax code, sort order and several behavior flags, plus lists of shelf-category
 * links, modifier sets and modifiers, and a last-update stamp. The Extra Fields region adds gift
 * card, UPC and item code values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class Item
    {
        /// <summary>
        /// A const is compiled into every assembly that reads it, so a change to -1 here only
        /// reaches callers that are rebuilt.
        /// </summary>
        [DataMember]
        public const int GIFT_CARD_CASHOUT_ID = -1;

        #region Properties
        [DataMember]
        public int                          MerchantId { get; set; }

        [DataMember]
        public int                          ItemNumber { get; set; }

        [DataMember]
        public string                       Description { get; set; }

        [DataMember]
        public decimal                      UnitPrice { get; set; }
        
        /// <summary>
        /// CalBasePrice is a separate decimal from UnitPrice; nothing in this class ties the two
        /// together.
        /// </summary>
        [DataMember]
        public decimal                      CalBasePrice { get; set; }

        [DataMember]
        public bool                         IsFreeform { get; set; }

        [DataMember]
        public string                       TaxCode { get; set; }

        [DataMember]
        public int                          SortOrder { get; set; }

        [DataMember]
        public bool                         AllowCredit { get; set; }

        [DataMember]
        public bool                         EnableNotes { get; set; }

        [DataMember]
        public bool                         AllowCustomModifiers { get; set; } //option to override input for modifier

        /// <summary>
        /// These three lists have no initializer, so they stay null until a caller or the
        /// serializer fills them.
        /// </summary>
        [DataMember]
        public List<ShelfCategoryItem>      ShelfCategoryItems { get; set; }

        [DataMember]
        public List<ItemModifierSet>        ItemModifierSets { get; set; }

        [DataMember]
        public List<ItemModifier>           ItemModifiers { get; set; }

        [DataMember]
        public DateTime                     LastUpdateDateTime { get; set; }

        [DataMember]
        public int                          LastUpdateUserId { get; set; }

        [DataMember]
        public bool                         UseDefaultImage { get; set; }
        #endregion

        #region Extra Fields
        //these fields are not in Vt4 tables...
        [DataMember]
        public bool IsGiftCard { get; set; }

        /// <summary>
        /// Upc and ItemCode are plain strings with no format check here.
        /// </summary>
        [DataMember]
        public string Upc { get; set; }

        [DataMember]
        public string ItemCode { get; set; }
        #endregion
    }
}
