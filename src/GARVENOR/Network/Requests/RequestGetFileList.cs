/*
 * Describes a request for a file list under a scope and three scope values, using the same request
 * root element as RequestGetFile. Unlike RequestGetFile, it does not set the download flag.
 */
using PELRAZO.Network.Requests;
using System;
using System.Xml;

namespace GARVENOR.Network.Requests
{
    [Serializable, System.Xml.Serialization.XmlRoot("request")]
    public class RequestGetFileList : Request
    {
        public String scope { get; set; }
        public String scopedata1 { get; set; }
        public String scopedata2 { get; set; }
        public String scopedata3 { get; set; }

        public RequestGetFileList(String scope, String scopedata1, String scopedata2, String scopedata3)
        {
            this.RequestType = RequestTypes.GET_DCMAPS_FILELIST;
            this.scope = scope;
            this.scopedata1 = scopedata1;
            this.scopedata2 = scopedata2;
            this.scopedata3 = scopedata3;
            // The serializer is typed to this class so that the scope properties are included.
            this.serializerRequest = new System.Xml.Serialization.XmlSerializer(typeof(RequestGetFileList));
        }
        /// <summary>
        /// This is the parameterless form that XmlSerializer needs, and the four scope properties
        /// stay null until they are set.
        /// </summary>
        public RequestGetFileList()
        {
            this.RequestType = RequestTypes.GET_DCMAPS_FILELIST;
            this.serializerRequest = new System.Xml.Serialization.XmlSerializer(typeof(RequestGetFileList));
        }
    }
}
