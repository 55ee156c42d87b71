using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace beltavia.Common.Serialization
{
    /// <summary>
    /// XML serializer.
    /// </summary>
    public static class XmlFormatter
    {
        /// <summary>
        ///  Deserialize object from a xml fragment.
        /// </summary>
        /// <typeparam name="T">Return type.</typeparam>
        /// <param name="xml">Xml fragment.</param>
        /// <returns>Returns an object of type <typeparamref name="T"/> deserialized from xml.</returns>
        public static T Deserialize<T>(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return default(T);
            }

            var sw = new MemoryStream();
            // StreamWriter writes UTF-8 without a byte order mark. An XML declaration naming
            // another encoding, such as utf-16, therefore makes the reader fail.
            TextWriter tw = new StreamWriter(sw);

            tw.Write(xml);
            tw.Flush();

            // Rewind so the reader starts at the first byte written.
            sw.Seek(0, SeekOrigin.Begin);

            var xser = new XmlSerializer(typeof(T));

            var readerSettings = new XmlReaderSettings();
            // A document with a DOCTYPE throws XmlException, and with no resolver no external
            // resource is fetched.
            readerSettings.DtdProcessing = DtdProcessing.Prohibit;
            readerSettings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(sw, readerSettings))
            {
                // A root element that does not match T throws InvalidOperationException.
                return (T)xser.Deserialize(reader);
            }
        }

        /// <summary>
        /// Serialize object to a xml fragment.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="encoding">String encoding.</param>
        /// <param name="settings">XML writer settings.</param>
        /// <param name="namespaces">XML serializer namespaces.</param>
        /// <returns>Serialized string to xml.</returns>
        public static string Serialize(object obj, Encoding encoding, XmlWriterSettings settings, XmlSerializerNamespaces namespaces)
        {
            if (obj == null)
            {
                return string.Empty;
            }

            XmlWriterSettings writerSettings = settings;

            // The defaults are a two-space indent, attributes on one line and no XML declaration.
            // Settings passed in are used unchanged.
            if (settings == null)
            {
                writerSettings = new XmlWriterSettings();
                writerSettings.Indent = true;
                writerSettings.IndentChars = "  ";
                writerSettings.NewLineOnAttributes = false;
                writerSettings.OmitXmlDeclaration = true;
            }

            using (var ms = new MemoryStream())
            {
                var xser = new XmlSerializer(obj.GetType());
                XmlWriter xw = XmlWriter.Create(ms, writerSettings);
                if (xw == null)
                {
                    throw new QGenericException("Cannot serialize object to xml", ExceptionFormatter.Reason("Cannot create XmlWriter object"));
                }
                // Without namespaces the serializer adds its default xsi and xsd declarations to
                // the root element.
                if (namespaces == null)
                {
                    xser.Serialize(xw, obj);
                }
                else
                {
                    xser.Serialize(xw, obj, namespaces);
                }

                ms.Seek(0, SeekOrigin.Begin);
                // The bytes are in writerSettings.Encoding. They are decoded with encoding unless
                // a byte order mark at the start selects another.
                return new StreamReader(ms, encoding).ReadToEnd();
            }
        }

        /// <summary>
        /// Serialize object to a xml fragment.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="encoding">String encoding.</param>
        /// <param name="settings">XML writer settings.</param>
        /// <returns>Serialized string to xml.</returns>
        public static string Serialize(object obj, Encoding encoding, XmlWriterSettings settings)
        {
            return Serialize(obj, encoding, settings, null);
        }

        /// <summary>
        /// Serialize object to a xml fragment.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="encoding">String encoding.</param>
        /// <returns>Serialized string to xml.</returns>
        /// <remarks>Namespaces are not used.</remarks>
        public static string Serialize(object obj, Encoding encoding)
        {
            return Serialize(obj, encoding, null, null);
        }

        /// <summary>
        /// Serialize object to a xml fragment.
        /// </summary>
        /// <param name="obj">The object to serialize.</param>
        /// <returns>Serialized string to xml.</returns>
        /// <remarks>Namespaces are not used.</remarks>
        public static string Serialize(object obj)
        {
            return Serialize(obj, Encoding.UTF8);
        }
    }
}
