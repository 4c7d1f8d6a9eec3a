namespace Telsarel.Fortress.Libraries.Entities.Security {
    using System.Runtime.Serialization;

    using Telsarel.Fortress.Libraries.Entities.Security.Enumerations;
    using Telsarel.Libraries.Logging;

    /// <summary>
    /// Represents a data contract for a validation request.
    /// </summary>
    [DataContract]
    public class ValidationRequest {
        /// <summary>
        /// Gets or sets the type of validation.
        /// </summary>
        /// <value>
        /// The type of validation.
        /// </value>
        [DataMember]
        public ValidationType ValidationType { get; set; }

        /// <summary>
        /// Gets or sets the User Id.
        /// </summary>
        /// <value>
        /// The User Id.
        /// </value>
        [DataMember]
        public int UserId { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        [DataMember]
        [FieldMask("*", '*')]
        public char[] Password { get; set; }
    }
}
