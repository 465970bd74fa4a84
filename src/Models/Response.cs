/*
 * Holds a server response mapped from a response element with codes, messages and a raw XML node.
 * GetData returns null when that node is missing or has no inner XML. Otherwise it copies the
 * children of the node's data element into a new document rooted at an empty data element that
 * declares the xsi and xsd namespaces.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace PELRAZO.Models
{
    [Serializable()]
    [XmlRoot("response")]
    public class Response
    {
        public string response_data1 { get; set; }
        public string response_data2 { get; set; }
        public string response_code { get; set; }
        public string response_date { get; set; }
        public string response_message { get; set; }
        public string response_simpledata { get; set; }
        public XmlNode response_xml { get; set; }

        public XmlDocument GetData()
        {
            if (response_xml != null && !string.IsNullOrEmpty(response_xml.InnerXml))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><data xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"></data>");
                foreach (XmlNode target in response_xml.SelectSingleNode("data").ChildNodes)
                {
                    // ImportNode with deep set to true copies each child and its subtree into doc.
                    // A node owned by another document cannot be appended directly.
                    XmlNode node = doc.ImportNode(target, true);
                    doc.DocumentElement.AppendChild(node);
                }
                return doc;
            } else {
                return null;
            }
        }

        public Response()
        {
        }
    }
}
