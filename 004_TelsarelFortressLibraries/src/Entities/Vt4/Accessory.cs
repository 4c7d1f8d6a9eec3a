/*
 * WCF data contract for one accessory of a merchant, identified by merchant id plus accessory
 * number, with a numeric type, description, printer type, settings text and who last changed it
 * and when; every property is a DataMember, so each crosses the service boundary.
 */
using System;
using System.Runtime.Serialization;

namespace Telsarel.Fortress.Libraries.Entities.Vt4
{
    [DataContract]
    public class Accessory
    {
        [DataMember]
        public int       MerchantId { get; set; }

        [DataMember]
        public int       AccessoryNumber { get; set; }

        [DataMember]
        public int       AccessoryType { get; set; }

        [DataMember]
        public string    Description { get; set; }

        [DataMember]
        public string    PrinterType { get; set; } // PM65H

        [DataMember]
        public string    Settings { get; set; } // ON,OFF,BREAK

        [DataMember]
        public DateTime  LastUpdateDateTime { get; set; }

        [DataMember]
        public int       LastUpdateUserId { get; set; }
    }
}
