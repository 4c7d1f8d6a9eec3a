/*
 * Serializable organization record that extends BusinessEntity with its administrator's user id
 * and email, a limit on how many merchants it may have, and an OrganizationType value, all exposed
 * as data members.
 */
namespace Telsarel.Fortress.Libraries.Entities.Security {
    using System.Runtime.Serialization;

    using Telsarel.Fortress.Libraries.Entities.Enumerations;

    /// <summary>
    /// Fortress object representing a Organization.
    /// </summary>
    [DataContract]
    public class Organization : BusinessEntity {
        [DataMember]
        public int AdministratorUserId { get; set; }

        [DataMember]
        public string AdministratorEmail { get; set; }

        [DataMember]
        public int MerchantsAllowed { get; set; }

        [DataMember]
        public OrganizationType OrganizationTypeId { get; set; }
    }
}
