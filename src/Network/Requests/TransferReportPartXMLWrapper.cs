/*
 * Adds one nesting level, so a TransferReportPart is written as a reportpart child element.
 */
using PELRAZO.Models;
using System;
using System.Xml.Serialization;

namespace PELRAZO.Network.Requests
{
    [Serializable]
    public class TransferReportPartXMLWrapper
    {
        [XmlElement("reportpart")]
        public TransferReportPart m_reportpart { get; set; }
    }
}
