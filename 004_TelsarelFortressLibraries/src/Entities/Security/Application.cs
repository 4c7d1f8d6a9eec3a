/*
 * Application within an application group, with a Name, a separate PlainTextName and a
 * description. IsActive is nullable, so null means the flag was not set rather than false.
 */
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    [DataContract]
    public class Application
    {
        #region Properties

        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public int ApplicationGroupId { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string PlainTextName { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public bool? IsActive { get; set; }
        #endregion
    }
}
