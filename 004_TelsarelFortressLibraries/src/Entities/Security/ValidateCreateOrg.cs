namespace Telsarel.Fortress.Libraries.Entities.Security
{
    using System.Runtime.Serialization;

    using Telsarel.Fortress.Libraries.Entities.Enumerations;

    /// <summary>
    /// Fortress object representing the validation result for creating an organization.
    /// </summary>
    [DataContract]
    public class ValidateCreateOrg
    {
        /// <summary>
        /// Holds the outcome flags for the pre-checks run before an organization is created.
        /// </summary>
        [DataMember]
        public bool IsValidEmail { get; set; }

        [DataMember]
        public bool IsRootUser { get; set; }

        [DataMember]
        public bool IsValidUsername { get; set; }
    }
}
