/*
 * Named group of applications that other records reference by ApplicationGroupId. IsActive is a
 * nullable bool, so an unset flag differs from false.
 */
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    [DataContract]
    public class ApplicationGroup
    {
        #region Properties

        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public bool? IsActive { get; set; }
        #endregion
    }
}
