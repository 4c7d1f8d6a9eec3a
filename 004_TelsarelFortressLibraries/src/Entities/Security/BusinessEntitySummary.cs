using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    /// <summary>
    /// Short view of a business entity in the merchant hierarchy.
    /// </summary>
    [DataContract]
    public class BusinessEntitySummary
    {
        #region Properties

        /// <summary>
        /// Mapped outbound under the alias BusinessEntityId.
        /// </summary>
        [DataMember]
        [MappingAlias(Alias = "BusinessEntityId", AllowedDirections = MappingDirection.Out)]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// ParentId of 0 marks an entity with no parent.
        /// </summary>
        [DataMember]
        public int ParentId { get; set; }

        /// <summary>
        /// Is this anything with the parent of 0.
        /// This does mean that you need to ask for the current level of that record to be correct.
        /// </summary>
        [MappingAlias(AllowedDirections = MappingDirection.Out)]
        public bool IsTopLevelRoot
        {
            // Worked out from ParentId and not a DataMember, so it is not serialized and is
            // recomputed on each read.
            get { return (ParentId == 0); }
        }

        [DataMember]
        public bool IsRoot { get; set; }

        [DataMember]
        public int BusinessEntityTypeId { get; set; }
        [DataMember]
        public int BusinessEntitySubTypeId { get; set; }

        #endregion

    }
}
