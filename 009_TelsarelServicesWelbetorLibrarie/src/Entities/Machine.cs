namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Net;
    using System.Runtime.Serialization;
    using Telsarel.Libraries.Mapping;
    using Telsarel.Products.Libraries.Contracts;

    /// <summary>
    /// Represents a client machine that is eligible for installation agents to
    /// be installed to.
    /// </summary>
    [DataContract]
    public class Machine : IAuditedEntity
    {
        /// <summary>
        /// The maximum length of the OperatingSystem property.
        /// </summary>
        public const int OperatingSystemMaxLength = 100;

        /// <summary>
        /// The backing IP address to store the IP address of the machine
        /// represented by this entity.
        /// </summary>
        [MappingAlias(AllowedDirections = MappingDirection.None)]
        private IPAddress _ipAddress;

        /// <summary>
        /// Gets or sets the auto-incrementing primary key of the Machine entity
        /// from the database.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the primary key of the business entity to which this
        /// machine is registered in WELBETOR.
        /// </summary>
        [DataMember]
        public int BusinessEntityId { get; set; }

        /// <summary>
        /// Gets or sets the DNS hostname of the machine as listed in DNS, if
        /// applicable.
        /// </summary>
        [DataMember]
        public string DnsName { get; set; }

        /// <summary>
        /// Gets or sets the human-readable equivalent name of the machine for
        /// <see cref="PermanentId"/>.
        /// </summary>
        [DataMember]
        public string Nickname { get; set; }

        /// <summary>
        /// Gets or sets the permanent ID of the agent.
        /// </summary>
        [DataMember]
        public Guid PermanentId { get; set; }

        /// <summary>
        /// Gets or sets the status of the machine.
        /// This property is deprecated in favor of registration.IsActive
        /// </summary>
        [DataMember]
        [Obsolete]
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the IP address of the client machine as listed in
        /// Welbetor.
        /// </summary>
        [DataMember]
        public string IpAddress
        {
            get
            {
                // Null until a parsable address has been set; callers must handle a null result.
                if (this._ipAddress == null)
                {
                    return null;
                }

                // The value is returned in the form IPAddress produces rather than as it was set,
                // so an IPv6 address may read back in a shorter form than the string given.
                return this._ipAddress.ToString();
            }

            // The setter never throws on bad input, so invalid text from a data contract or a
            // mapper is dropped silently.
            set
            {
                // Null, empty or whitespace input is ignored and the previous address is kept, so
                // this setter can never clear an address once one has been set.
                if (string.IsNullOrWhiteSpace(value))
                {
                    return;
                }

                // An address that fails to parse leaves the backing field null (TryParse sets its
                // out argument to null on failure), so the getter then returns null and the
                // earlier address is lost.
                IPAddress.TryParse(value, out this._ipAddress);
            }
        }

        /// <summary>
        /// Gets or sets the windows server name for the machine, so we can
        /// connect to any components on the machine.
        /// </summary>
        [DataMember]
        public string ServerName { get; set; }

        /// <summary>
        /// Gets or sets the contents of the OperatingSystem.VersionString
        /// property for the machine when the agent reported the machine to Welbetor.
        /// </summary>
        [DataMember]
        [MaxLength(OperatingSystemMaxLength)]
        public string OperatingSystem { get; set; }

        /// <summary>
        /// Gets or sets the UTC date and time that this record was last updated
        /// in the database.
        /// </summary>
        [DataMember]
        public DateTime LastUpdatedAt { get; set; }

        /// <summary>
        /// Gets or sets the ID of the identity that last updated this record in
        /// the database.
        /// </summary>
        [DataMember]
        public int LastUpdatedBy { get; set; }

        /// <summary>
        /// Gets or sets a collection of components registered to this machine.
        /// </summary>
        [DataMember]
        [MappingAlias(AllowedDirections = MappingDirection.FromDb)]
        public List<Component> Components { get; set; }

        /// <summary>
        /// Gets or sets the string representation of the version of the
        /// currently installed agent on the specified machine permanent ID.
        /// </summary>
        [DataMember]
        public string AgentVersion { get; set; }

        /// <summary>
        /// Gets or sets the directory path where the agent has been installed
        /// to on the specified machine permanent ID.
        /// </summary>
        [DataMember]
        public string AgentInstallationDirectory { get; set; }
    }
}
