/*
 * Audited record of an agent installation. It holds a unique id and nickname, the installation
 * type, source and location, the auth token, app id and business entity id of an ephemeral user,
 * and the last-update time and user id. All of it is plain settable data with no logic.
 */
using System;

using Telsarel.Products.Libraries.Contracts;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    public class Manifest : IAuditedEntity
    {
        [System.Runtime.Serialization.DataMember]
        public string UniqueId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Nickname { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string AgentInstallationType { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string AgentSource { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string AgentLocation { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string EphemeralUserAuthToken { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string EphemeralUserAppId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int EphemeralUserBeId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime LastUpdatedAt { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int LastUpdatedBy { get; set; }
    }
}
