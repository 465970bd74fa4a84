/*
 * Describes a staff member with a guid, an id and a name, each read from a lowercase XML element.
 * TransferReportPart sends only the id.
 */
using System;
using System.Xml.Serialization;

namespace PELRAZO.Models
{
    [Serializable()]
    public class Staff
    {
        [XmlElement("guid")]
        public string guid { get; set; }

        [XmlElement("id")]
        public string id { get; set; }

        [XmlElement("staffname")]
        public string staffname { get; set; }
        public Staff() { }
    }
}
