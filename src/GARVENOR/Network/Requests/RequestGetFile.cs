/*
 * Describes a request for one file, named by a scope, three scope values, a guid and a filename,
 * and serialized under a request root element. Both constructors set the same request type and the
 * download flag, and both build an XmlSerializer for this concrete type.
 */
using PELRAZO.Network.Requests;
using System;
using System.Xml;

namespace GARVENOR.Network.Requests
{
    [Serializable, System.Xml.Serialization.XmlRoot("request")]
    public class RequestGetFile : Request
    {
        public String scope { get; set; }
        public String scopedata1 { get; set; }
        public String scopedata2 { get; set; }
        public String scopedata3 { get; set; }
        public String guid { get; set; }
        public String filename { get; set; }

        public RequestGetFile(String scope, String scopedata1, String scopedata2, String scopedata3, String guid, String filename)
        {
            this.RequestType = RequestTypes.GET_DCMAPS_FILE;
            this.IsFileDownload = true;
            this.scope = scope;
            this.scopedata1 = scopedata1;
            this.scopedata2 = scopedata2;
            this.scopedata3 = scopedata3;
            this.guid = guid;
            this.filename = filename;
            // The serializer is built for the concrete type so that these subclass properties are
            // covered.
            this.serializerRequest = new System.Xml.Serialization.XmlSerializer(typeof(RequestGetFile));
        }
        /// <summary>
        /// XmlSerializer needs this parameterless constructor, and it leaves every data property
        /// null.
        /// </summary>
        public RequestGetFile()
        {
            this.IsFileDownload = true;
            this.RequestType = RequestTypes.GET_DCMAPS_FILE;
            this.serializerRequest = new System.Xml.Serialization.XmlSerializer(typeof(RequestGetFile));
        }
    }
}
