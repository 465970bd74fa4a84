/*
 * Payload naming a report part to delete, written as a reportpart element that carries the part's
 * guid and the isdeletet field.
 */
using PELRAZO.Storage.Interfaces;
using System;
using System.Xml.Serialization;

using PELRAZO.Utils;

namespace PELRAZO.Models
{
    [Serializable]
    [XmlRoot("reportpart")]
    public class DeleteReportPart
    {
        public string guid { get; set; }
        public int isdeletet;
        public DeleteReportPart(ReportPart part)
        {
            guid = part.Guid;
        }
        /// <summary>
        /// XmlSerializer needs this parameterless constructor.
        /// </summary>
        public DeleteReportPart()
        { }
    }
}
