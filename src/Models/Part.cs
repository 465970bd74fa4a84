/*
 * Describes one part: a guid, two part numbers, a description and a delivery-number field, with
 * error details serialized as errordetailslist/errordetail.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PELRAZO.Models
{
    [Serializable()]
    [XmlRoot("Part")]
    [XmlInclude(typeof(ErrorDetail))]
    public class Part
    {
        public string partguid { get; set; }
        public string partnumber1 { get; set; }
        public string partnumber2 { get; set; }
        public string part_checkuntil_deliverynumber { get; set; }
        public string partdescription { get; set; }

        [XmlArray("errordetailslist")]
        [XmlArrayItem("errordetail")]
        public List<ErrorDetail> ListErrorDetails;

        public Part() { }

        public Part(string partGuid, string partNumber1, string partNumber2, string partDescription)
        {
            this.partguid = partGuid;
            this.partnumber1 = partNumber1;
            this.partnumber2 = partNumber2;
            this.partdescription = partDescription;


            ListErrorDetails = new List<ErrorDetail>();
        }
    }
}
