/*
 * Wraps an IdNamePair with a Selected flag so that lists of them can mark which items are chosen.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Common
{
    [DataContract]
    public class IdNamePairSelection
    {
        #region Properties
        [DataMember]
        public IdNamePair Item { get; set; }
        [DataMember]
        public bool Selected { get; set; }
        #endregion
    }
}
