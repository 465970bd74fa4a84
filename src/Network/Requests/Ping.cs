/*
 * Sends only the base header fields with request type PING and no data payload.
 */
using PELRAZO.Models;
using System;
using System.Xml.Serialization;

namespace PELRAZO.Network.Requests
{
    [Serializable]
    [XmlRoot("Request")]
    public class Ping : Request
    {
        public Ping()
        {
            RequestType = RequestTypes.PING;
            serializerRequest = new XmlSerializer(typeof(Ping));
        }
    }
}
