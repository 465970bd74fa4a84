/*
 * Request that sends a DeleteReportPart under a data element with request type
 * SET_DCMAPS_REPORTPART; the constructor also sets the serializer that SendRequest uses to turn
 * this object into XML.
 */
using System;
using System.Xml.Serialization;
using PELRAZO.Models;

namespace PELRAZO.Network.Requests
{
    [Serializable]
    [XmlRoot("Request")]
    public class DeleteArticleData : Request
    {
        [XmlElement("data")]
        public DeleteReportPart m_reportpart { get; set; }

        public DeleteArticleData(DeleteReportPart drp)
        {
            RequestType = RequestTypes.SET_DCMAPS_REPORTPART;
            m_reportpart = drp;

            //XML-Serializer definieren und Request serialisieren
            serializerRequest = new XmlSerializer(typeof(DeleteArticleData));
        }
        /// <summary>
        /// XmlSerializer needs this parameterless constructor.
        /// </summary>
        public DeleteArticleData() { }
    }
}
