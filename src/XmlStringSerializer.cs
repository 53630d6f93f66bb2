/*
 * Converts objects to and from XML strings, sharing one reader configuration and one writer
 * configuration across all calls. Readers ignore DTDs, resolve no external resources, accept
 * characters outside the XML range and drop whitespace. Output is indented, keeps the XML
 * declaration and carries no namespace declarations. A new XmlSerializer is built on every call
 * from the requested or runtime type.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Evritra.Voice.Utilities.Addin
{
    public static class XmlStringSerializer
    {
        private static readonly XmlReaderSettings ReaderSettings = new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Ignore, 
            XmlResolver = null, 
            CheckCharacters = false, 
            IgnoreWhitespace = true
        };

        /// <summary>
        /// The Encoding set here does not apply when the target is a TextWriter, because the
        /// declared encoding comes from the writer, which is why Serialize writes into a
        /// Utf8StringWriter. Entitize turns line breaks inside values into character references so
        /// they survive a round trip.
        /// </summary>
        private static readonly XmlWriterSettings XmlWriterSettings = new XmlWriterSettings
        {
            Indent = true,
            OmitXmlDeclaration = false,
            NewLineHandling = NewLineHandling.Entitize,
            Encoding = new UTF8Encoding(false)
        };

        /// <summary>
        /// A single empty prefix mapped to the empty namespace stops XmlSerializer from adding its
        /// default xsi and xsd declarations to the root element.
        /// </summary>
        private static readonly XmlSerializerNamespaces SerializerNamespaces = new XmlSerializerNamespaces(
            new[] { new XmlQualifiedName(string.Empty, string.Empty) });

        public static T Deserialize<T>(string xml)
        {
            var serializer = new XmlSerializer(typeof(T));

            T result;
            using (var textReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(textReader, ReaderSettings))
            {
                result = (T)serializer.Deserialize(xmlReader);
            }
            return result;
        }

        /// <summary>
        /// The serializer is chosen by instance.GetType(), so a derived object is written with its
        /// own members, and instance must not be null.
        /// </summary>
        public static string Serialize(object instance)
        {
            var serializer = new XmlSerializer(instance.GetType());

            var sw = new Utf8StringWriter();
            using (var xw = XmlWriter.Create(sw, XmlWriterSettings))
            {
                serializer.Serialize(xw, instance, SerializerNamespaces);
            }
            return sw.ToString();
        }

        /// <summary>
        /// Works like the generic version but for a type known only at run time, and the caller
        /// casts the result.
        /// </summary>
        internal static object Deserialize(string payload, Type typeInfo)
        {
            var serializer = new XmlSerializer(typeInfo);

            object result;
            using (var textReader = new StringReader(payload))
            using (var xmlReader = XmlReader.Create(textReader, ReaderSettings))
            {
                result = serializer.Deserialize(xmlReader);
            }
            return result;
        }
    }
}
