/*
 * Provides XML serialization helpers built on XmlSerializer for the storable model types, plus a
 * SHA-1 hex digest of a string. The serializer is picked from the object's runtime type when
 * writing and from the passed type when reading, so both sides must name the same type.
 */
using PELRAZO.Models;
using PELRAZO.Storage;
using PELRAZO.Storage.Interfaces;
using PELRAZO.Utils;
using PCLStorage;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace PELRAZO.Utils
{
    public static class Conv
    {

        public static String ObjectToXMLString(this IStorableObject obj)
        {
            var serializer = new XmlSerializer(obj.GetType());
            using (var sww = new StringWriter())
            {
                serializer.Serialize(sww, obj);
                // StringWriter reports UTF-16, so the XML declaration written here says utf-16.
                return sww.ToString();
            }


        }

        public static IStorableObject XMLStringToStorableObject(this string xmlstring, Type t)
        {
            var serializer = new XmlSerializer(t);
            using (var reader = new StringReader(xmlstring))
            {
                var obj = serializer.Deserialize(reader);
                return (IStorableObject)obj;
            }
        }

        public static Object XMLStringToObject(string xmlstring, Type t)
        {
            var serializer = new XmlSerializer(t);
            using (var reader = new StringReader(xmlstring))
            {
                return serializer.Deserialize(reader);
            }
        }

        public static string Hash(string input)
        {
            var hash = new System.Security.Cryptography.SHA1Managed().ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));
            // Each byte becomes two lowercase hex digits, so the 20-byte SHA-1 gives a
            // 40-character string.
            return string.Concat(hash.Select(b => b.ToString("x2")));
            
        }
    }
}
