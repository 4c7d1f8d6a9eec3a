/*
 * Server record with an Id and a Name that DbDatabase rows reference through DBServerId.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    [DataContract]
    public class DbServer
    {
        #region Properties
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        #endregion
    }
}
