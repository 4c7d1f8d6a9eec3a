/*
 * Data contract for a block of invoice numbers, given by its starting and last number.
 */
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class InvoiceBlock
    {
        [DataMember]
        public int StartingNumber { get; set; }

        [DataMember]
        public int LastNumber { get; set; }
    }
}
