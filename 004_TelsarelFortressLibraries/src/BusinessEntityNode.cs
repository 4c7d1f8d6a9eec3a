/*
 * Plain data node for one business entity, with its type ids, parent link, flags and last update
 * time.
 */
namespace Telsarel.Fortress.Libraries
{
    public class BusinessEntityNode
    {
        public int    Id { get; set; }
        public string Name { get; set; }
        public int    BusinessEntityTypeId { get; set; }
        public int    MerchantTypeId { get; set; }
        public int    ParentId { get; set; }
        public bool   IsRoot { get; set; }
        /// <summary>
        /// IsTopLevelRoot is computed from ParentId alone, so a ParentId of 0 marks the top level
        /// whatever IsRoot holds, and its setter discards the value.
        /// </summary>
        public bool   IsTopLevelRoot { get { return ParentId == 0; } private set { } }
        public bool   IsActive { get; set; }
        public System.DateTime LastUpdateDateTime { get; set; }
    }
}
