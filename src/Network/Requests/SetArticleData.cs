/*
 * Request with type SET_DCMAPS_REPORTPART that sends a TransferReportPart; the wrapper nests it so
 * the XML reads request_xml containing reportpart, whereas DeleteArticleData, which has the same
 * type, sends its payload under data.
 */
using System;
using System.Xml.Serialization;
using PELRAZO.Models;

namespace PELRAZO.Network.Requests
{
    [Serializable]
    [XmlRoot("Request")]
    public class SetArticleData : Request
    {
        [XmlElement("request_xml")]
        public TransferReportPartXMLWrapper m_reportpart { get; set; }

        public SetArticleData(TransferReportPart trp)
        {
            RequestType = RequestTypes.SET_DCMAPS_REPORTPART;

            m_reportpart = new TransferReportPartXMLWrapper();
            m_reportpart.m_reportpart = trp;

            //XML-Serializer definieren und Request serialisieren
            serializerRequest = new XmlSerializer(typeof(SetArticleData));
        }
        public SetArticleData() { }
    }
}
