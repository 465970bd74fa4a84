/*
 * Holds a login name, password and client code, each mapped to a lowercase XML element, plus
 * DispoCalcID under its property name. The two-argument constructor leaves password and client
 * code null.
 */
using Plugin.DeviceInfo;
using System;
using System.Xml.Serialization;

namespace PELRAZO.Models
{
    [Serializable()]
    public class Person
    {
        [XmlElement("username")]
        public string Username { get; set; }

        [XmlElement("password")]
        public String Password { get; set; }

        [XmlElement("clientcode")]
        public String ClientCode { get; set; }

        public int DispoCalcID { get; set; }

        public Person(string username, int dispoCalcID)
        {
            Username = username;
            DispoCalcID = dispoCalcID;
        }

        public Person() {}
    }
}
