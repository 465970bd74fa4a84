/*
 * Login request that carries the Person under a data element; SendRequest fills the header fields
 * and then serializes it with the serializer set in the constructor.
 */
using PELRAZO.Models;
using System;
using System.Xml.Serialization;

namespace PELRAZO.Network.Requests
{
    [Serializable]
    [XmlRoot("Request")]
    public class Login : Request
    {
        public Login(Person u)
        {
            RequestType = RequestTypes.LOGIN;
            m_user = u;

            //XML-Serializer definieren und Request serialisieren
            serializerRequest = new XmlSerializer(typeof(Login));
        }

        [XmlElement("data")]
        public Person m_user { get; set; }

        public Login() {}
    }
}
