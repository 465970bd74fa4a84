using System.IO;
using System.Xml.Serialization;
using PELRAZO.Utils;

namespace PELRAZO.Helpers
{
    public static class DataConvert
    {
        /// <summary>
        /// Deep copy through XmlSerializer, as Conv stores objects, so the copy shares nothing with
        /// the original.
        /// </summary>
        public static object CloneObject(object obj)
        {
            using (var sw = new StringWriter())
            {
                new XmlSerializer(obj.GetType()).Serialize(sw, obj);
                return Conv.XMLStringToObject(sw.ToString(), obj.GetType());
            }
        }
    }
}
