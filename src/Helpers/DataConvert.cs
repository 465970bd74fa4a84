using System.IO;
using System.Xml.Serialization;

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
            var serializer = new XmlSerializer(obj.GetType());
            using (var sw = new StringWriter())
            {
                serializer.Serialize(sw, obj);
                using (var reader = new StringReader(sw.ToString()))
                {
                    return serializer.Deserialize(reader);
                }
            }
        }
    }
}
