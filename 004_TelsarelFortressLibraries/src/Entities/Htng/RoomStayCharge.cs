/*
 * One charge posted to a RoomStay, linked by RoomStayId, with a timestamp, amount, currency code
 * and description text.
 */
using System;
using System.Runtime.Serialization;
using Telsarel.Libraries.Mapping;
using System.ComponentModel.DataAnnotations;

namespace Telsarel.Fortress.Libraries.Entities.Htng
{
    [DataContract]
    public class RoomStayCharge
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public DateTime Timestamp { get; set; }
        [DataMember]
        public int RoomStayId { get; set; }
        [DataMember]
        public RoomStay RoomStay { get; set; }
        [DataMember]
        public string TicketId { get; set; }
        /// <summary>
        /// A decimal keeps exact cents. The currency comes only from CurrencyCode, a free string
        /// that nothing here checks.
        /// </summary>
        [DataMember]
        public decimal Amount { get; set; }
        [DataMember]
        public string CurrencyCode { get; set; }
        [DataMember]
        public string Description { get; set; }
    }
}
