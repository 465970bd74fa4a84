/*
 * Reports UTF-8 as its encoding, so XML declarations written through it say utf-8.
 */
using System.IO;
using System.Text;

namespace PELRAZO.Utils
{
    internal class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding => Encoding.UTF8;
    }
}
