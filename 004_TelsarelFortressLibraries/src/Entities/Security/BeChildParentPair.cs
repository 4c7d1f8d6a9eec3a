/*
 * Data-contract pair of business entity and parent ids, with a root flag; defaults are 0, 0,
 * false.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    [DataContract]
    public struct BeChildParentPair
    {
        [DataMember]
        public int BeId;

        [DataMember]
        public int ParentId;

        [DataMember]
        public bool IsRoot;
    }
}
