/*
 * Serializable pair of an integer Id and a Name, both exposed as data members.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Common
{
    [DataContract]
    public class IdNamePair
    {
        #region Properties
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        #endregion
    }
}
