/*
 * Root object serialized as a masterdata element holding a joblist of job elements. Through
 * IStorableObject it returns "MasterData" as its file name and as its sent, error and pending list
 * keys. SetFileName ignores its argument, so the file name cannot be changed.
 */
using PELRAZO.Storage;
using PELRAZO.Storage.Abstracts;
using PELRAZO.Storage.Interfaces;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PELRAZO.Models
{
    [Serializable()]
    [XmlRoot("masterdata")]
    [XmlInclude(typeof(Job))]
    public class MasterData : AMasterData, IStorableObject
    {
        public MasterData() { }

        [XmlArray("joblist")]
        [XmlArrayItem("job")]
        public List<Job> JobList { get; set; }

        public string GetName()
        {
            // The short type name, "MasterData", matches the constant keys below.
            return GetType().Name;
        }

        public Type GetObjectType()
        {
            return GetType();
        }

        public string GetSentFileListKey()
        {
            return "MasterData";
        }

        public string GetErrorFileListKey()
        {
            return "MasterData";
        }

        public string GetPendingFileListKey()
        {
            return "MasterData";
        }

        public string GetFileName()
        {
            return "MasterData";
        }

        public void SetFileName(string filename)
        {
            return;
        }
    }
}
