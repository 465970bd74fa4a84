/*
 * Holds one file entry, read from XML as a file element with guid and name children.
 */
using System;
using System.Xml;

namespace GARVENOR.Models
{
    [Serializable, System.Xml.Serialization.XmlRoot("file")]
    public class File
    {
        public String guid { get; set; }
        public String name { get; set; }

        public File()
        {
        }
    }
}
