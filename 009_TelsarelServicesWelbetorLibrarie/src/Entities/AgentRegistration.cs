namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    using System;
    using System.Runtime.Serialization;
    using Telsarel.Products.Libraries.Contracts;

    /// <summary>
    /// Provides a contract for an agent registration.
    /// </summary>
    [DataContract]
    public class AgentRegistration : IAuditedEntity
    {
        /// <summary>
        /// Gets or sets the auto-incrementing primary key of the agent
        /// registration entity.
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the foreign key of the reserved and assigned machine
        /// for this agent registration.
        /// </summary>
        [DataMember]
        public int MachineId { get; set; }

        /// <summary>
        /// Gets or sets the foreign key of the assigned business entity for
        /// this agent.
        /// </summary>
        [DataMember]
        public int BusinessEntityId { get; set; }

        /// <summary>
        /// Gets or sets the write token of the agent.
        /// </summary>
        [DataMember]
        public string WriteToken { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the agent is
        /// activated.
        /// </summary>
        [DataMember]
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets the UTC DateTime that this record was last updated in
        /// the database.
        /// </summary>
        [DataMember]
        public DateTime LastUpdatedAt { get; set; }

        /// <summary>
        /// Gets or sets the ID of the identity that last updated this record in
        /// the database.
        /// </summary>
        [DataMember]
        public int LastUpdatedBy { get; set; }
    }
}
