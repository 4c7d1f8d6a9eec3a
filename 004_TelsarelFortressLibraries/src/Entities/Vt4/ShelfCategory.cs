/*
 * Describes a merchant's shelf category, identified by merchant and category number. It holds the
 * category's member items and the last-update audit fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class ShelfCategory
    {
        #region Properties

        [DataMember]
        public int MerchantId { get; set; }

        [DataMember]
        public int ShelfCategoryNumber { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The list has no initializer, so an unassigned category has null here rather than an
        /// empty list.
        /// </summary>
        [DataMember]
        public List<ShelfCategoryItem> ShelfCategoryItems { get; set; }

        [DataMember]
        public DateTime LastUpdateDateTime { get; set; }

        [DataMember]
        public int LastUpdateUserId { get; set; }

        [DataMember]
        public bool UseDefaultImage { get; set; }
        #endregion
    }
}
