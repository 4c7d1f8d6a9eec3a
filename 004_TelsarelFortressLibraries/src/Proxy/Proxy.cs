/*
 * Carries a proxied call: the request names the business entity, a type, a target action URL and
 * an XML payload, and the response returns XML. The Range and Required attributes take effect only
 * where DataAnnotations validation is run on the object.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Xml.Linq;
using System.Xml;
using System.Xml.Schema;
using Telsarel.Communication.Hosting;
using Telsarel.Libraries.Logging;

namespace Telsarel.Fortress.Libraries.Proxy
{
    [DataContract]
    public class ProxyRequest
    {
        /// <summary>
        /// Zero or a negative id fails validation.
        /// </summary>
        [DataMember]
        [Range(1, Int32.MaxValue)]
        public int BusinessEntityId { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        [Required]
        public string ActionUrl { get; set; }

        /// <summary>Gets or sets the request payload as an XML.</summary>
        [DataMember]
        [Required]
        public XElement Xml { get; set; }
    }

    [DataContract]
    public class ProxyResponse
    {
        [DataMember]
        public XElement Xml { get; set; }
    }
}
