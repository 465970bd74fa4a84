/*
 * Request of type GET_DCMAPS_MASTERDATA with a MasterData payload under data; the customer name
 * set here is overwritten from the stored clientcode when SetHeaderData runs before sending.
 */
using System;
using System.Xml.Serialization;
using PELRAZO.Models;
namespace PELRAZO.Network.Requests
{
    [Serializable]
    [XmlRoot("Request")]
    public class GetMasterData : Request
    {
        [XmlElement("data")]
        public MasterData m_masterdata{get;set;}

        public GetMasterData()
        {
            RequestType = RequestTypes.GET_DCMAPS_MASTERDATA;
            RequestCustomerName = "democlient";
            //XML-Serializer definieren und Request serialisieren
            serializerRequest = new XmlSerializer(typeof(GetMasterData));
        }
    }
}
