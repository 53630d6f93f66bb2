/*
 * Reports UTF-8 without a byte order mark, so XML written to it declares utf-8 instead of utf-16.
 */
using System.IO;
using System.Text;

namespace Evritra.Voice.Utilities.Addin
{
    public class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding => new UTF8Encoding(false);
    }
}
