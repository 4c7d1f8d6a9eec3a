/*
 * Extends the shared sale row with a nested list of that sale's item lines.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class TransactionsBySaleDateTime : TransactionsBySaleDateTimeBase
    {

        [DataMember]
        public List<TransactionsItemModel> TransactionItems { get; set; }
    }
}
