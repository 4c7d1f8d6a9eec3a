/*
 * Database entry belonging to a DbServer through DBServerId, with its Name, ConnectionString and
 * KeyPage. All of these are data members and serialize with the object.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    [DataContract]
    public class DbDatabase
    {
        #region Properties
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public int DBServerId { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string ConnectionString { get; set; }
        [DataMember]
        public string KeyPage { get; set; }
        #endregion
    }
}
