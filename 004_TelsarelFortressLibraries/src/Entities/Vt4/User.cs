/*
 * Data contracts for a user manifest and a manageable merchant. The manifest carries identity and
 * contact fields, the pending merchant id and sale number, and a list of merchants. Both merchant
 * shapes hold only an id and a name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    #region UserManifest

    [DataContract]
    public class UserManifest
    {
        [DataMember]
        public int UserId { get; set; }

        [DataMember]
        public int BusinessEntityId { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public int PendingMerchantId { get; set; }

        [DataMember]
        public int PendingSaleNumber { get; set; }

        /// <summary>
        /// No initializer, so the list is null until it is set or deserialized with content. Check
        /// it before iterating.
        /// </summary>
        [DataMember]
        public List<Merchant> Merchants { get; set; }

        /// <summary>
        /// Nested, so code refers to it as UserManifest.Merchant. It is a separate type from
        /// Vt4ManageableMerchant even though both have the same Id and Name.
        /// </summary>
        [DataContract]
        public class Merchant
        {
            [DataMember]
            public int Id { get; set; }

            [DataMember]
            public string Name { get; set; }
        }
    }

    #endregion
    #region Vt4ManageableMerchant

    /// <summary>
    /// Standalone merchant with an Id and Name, not nested in UserManifest.
    /// </summary>
    [DataContract]
    public class Vt4ManageableMerchant
    {

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    #endregion
}
