/*
 * A data-contract status record carrying an id and a description; the integer constants are not
 * data members, so they are never serialized.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class TransactionStatus
    {
        /// <summary>
        /// Plain int codes rather than an enum; Unknown is zero.
        /// </summary>
        public const int Abandoned = -1;
        public const int Unknown = 0;
        public const int Approved = 1;
        public const int PartialAuthorization = 2;
        public const int Declined = 3;
        public const int Pending = 4;
        public const int Cancelled = 5;

        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Description { get; set; }
    }
}
