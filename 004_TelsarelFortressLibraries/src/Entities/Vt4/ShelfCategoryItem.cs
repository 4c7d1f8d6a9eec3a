/*
 * Links one item number to a shelf category for a merchant. It also records who last changed the
 * link and when.
 */
using System;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class ShelfCategoryItem
    {
        #region Properties
        [DataMember]
        public int Id { get; set; } //vt_Vt4.ShelfCategoryItem.Id

        [DataMember]
        public int MerchantId { get; set; } //vt_Vt4.ShelfCategoryItem.MerchantId

        [DataMember]
        public int ShelfCategoryNumber { get; set; } //vt_Vt4.ShelfCategoryItem.ShelfCategoryNumber

        /// <summary>
        /// DataMember has no Name here, so the serialized member is called ItemNumber, matching the
        /// property rather than the column noted beside it.
        /// </summary>
        [DataMember]
        public int ItemNumber { get; set; } //vt_Vt4.ShelfCategoryItem.ReferencedItemNumber

        [DataMember]
        public DateTime LastUpdateDateTime { get; set; } //vt_Vt4.ShelfCategoryItem.LastUpdateDateTime

        [DataMember]
        public int LastUpdateUserId { get; set; } //vt_Vt4.ShelfCategoryItem.LastUpdateUserId
        #endregion
    }
}
