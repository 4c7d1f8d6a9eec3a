/*
 * Holds a tender type's id, its description and whether it is enabled by default, along with a
 * static range check on ids.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class TenderType
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public bool DefaultEnabled { get; set; }

        /// <summary>
        /// Ids are valid only from 1 to 7 inclusive, so 0 and 8 return false and 1 and 7 return
        /// true.
        /// </summary>
        public static bool IsValidTenderType(int tenderTypeId)
        {
            return tenderTypeId >= 1 && tenderTypeId <= 7;
        }
    }
}
