/*
 * Maps a data root, whose filelist element wraps repeated file elements, onto a list of File
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace GARVENOR.Models
{
    [Serializable, System.Xml.Serialization.XmlRoot("data"), XmlInclude(typeof(File))]
    public class FileList
    {
        [XmlArray("filelist"), XmlArrayItem("file")]
        public List<File> Files { get; set; }

        public FileList()
        {
        }
    }
}
