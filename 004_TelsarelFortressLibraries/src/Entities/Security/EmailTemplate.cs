/*
 * Email template for a business entity and application group, with a Subject, a body and an
 * EmailTemplateType from the email library. Like BusinessEntityTheme, it carries both
 * ProvisionedBusinessEntityId and BusinessEntityId, and it holds no logic.
 */
using System.Runtime.Serialization;
using Telsarel.Libraries.Email;
using Telsarel.Libraries.Mapping;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    [DataContract]
    public class EmailTemplate
    {
        #region Properties

        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public int ProvisionedBusinessEntityId { get; set; }
        [DataMember]
        public int BusinessEntityId { get; set; }
        [DataMember]
        public int ApplicationGroupId { get; set; }
        [DataMember]
        public string Subject { get; set; }
        [DataMember]
        public EmailTemplateType EmailTemplateType { get; set; }
        [DataMember]
        public string EmailBody { get; set; }

        #endregion
    }
}
