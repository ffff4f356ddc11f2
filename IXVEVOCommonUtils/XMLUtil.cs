/*
 * Converts between objects and XmlElement with XmlSerializer, in both directions. Each path either
 * buffers through a MemoryStream or writes straight into a new XmlDocument, and every call builds
 * a fresh serializer for the runtime type. XmlElement inputs pass through unchanged, and other
 * node types are cast with as.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace IXVEVO.Common.Utils
{
    /// <summary>
    /// XMLUtil provides all necessary methods
    /// </summary>
    public static class XMLUtil
    {
        #region Public Methods
        /// <summary>
        /// To deserialize xmlElement to Desired type
        /// </summary>
        public static T XmlToObject<T>(object resource)
        {
            // Deserializes only when given an XmlElement and a concrete target type; otherwise the
            // input is cast directly, which throws InvalidCastException on a type mismatch.
            if ((resource is XmlElement) && typeof(T) != typeof(object))
            {
                XmlElement anyElement = resource as XmlElement;

                XmlSerializer serializer = new XmlSerializer(typeof(T));

                using (MemoryStream buffer = new MemoryStream())
                {
                    // The element is written as UTF-8 bytes, then the stream is flushed and
                    // rewound to 0. Without the Flush and rewind, the serializer would start
                    // reading at the end and find no XML.
                    XmlTextWriter xmlWriter = new XmlTextWriter(buffer, Encoding.UTF8);
                    anyElement.WriteTo(xmlWriter);
                    xmlWriter.Flush();
                    buffer.Position = 0;
                    return (T)serializer.Deserialize(buffer);
                }
            }
            else
            {
                return (T)resource;
            }
        }

        public static XmlElement ToXml(this object resource, XmlSerializerNamespaces NameSpace)
        {
            if (resource == null)
            {
                return null;
            }

            if (resource is System.Xml.XmlElement)
            {
                // Cast is safe.
                return resource as System.Xml.XmlElement;
            }
            else if (resource is System.Xml.XmlNode)
            {
                // A node that is not an element, such as a text or attribute node, yields null
                // here.
                return resource as System.Xml.XmlElement;
            }
            else
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

                using (Stream buffer = new MemoryStream())
                {
                    // Serializes through an XmlWriter into memory, rewinds and reloads the bytes
                    // as a document. The returned element is the serialized root, named after the
                    // type unless attributes on the type say otherwise.
                    System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(buffer);
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(resource.GetType());
                    serializer.Serialize(writer, resource, NameSpace);
                    buffer.Position = 0;
                    doc.Load(buffer);
                }

                return doc.DocumentElement;
            }
        }

        public static XmlElement ToXml(this object resource)
        {
            return ToXml(resource, new XmlSerializerNamespaces());
        }

        /// <summary>
        /// Writes the object straight into a new XmlDocument through XPathNavigator.AppendChild,
        /// with no byte buffer. The content is committed when the writer is disposed at the end of
        /// the using block, so DocumentElement is read only after it. A null resource throws from
        /// GetType.
        /// </summary>
        public static XmlElement Serialize(this object resource, XmlSerializerNamespaces namespaces)
        {
            // If the user provides us with a value that was wildly impossible then it's their fault. 

            // Using the serializer class.
            XmlSerializer xs = new XmlSerializer(resource.GetType());

            // Creating an empty XML document.
            XmlDocument doc = new XmlDocument();

            // Creating a place to put the XML.
            XPathNavigator builder = doc.CreateNavigator();

            // Appending an XML version as well as the top XML entity.
            using (XmlWriter w = builder.AppendChild())
            {
                // Serializing the object into XML.
                xs.Serialize(w, resource, namespaces);
            }

            // Return the entire XML
            return doc.DocumentElement;
        }

        public static XmlElement Serialize(this object resource)
        {
            return Serialize(resource, new XmlSerializerNamespaces());
        }

        /// <summary>
        /// To convert any supported object  type to System.Xml.XmlElement
        /// </summary>
        public static XmlElement ObjectToXmlAnyElement(object resource)
        {
            if (resource != null)
            {
                if (resource is XmlElement)
                {
                    return resource as XmlElement;
                }
                else if (resource is XmlNode)
                {
                    // Non-element nodes give null here, as they do in ToXml.
                    return resource as XmlElement;

                }
                XmlDocument xmlDoc = new XmlDocument();
                using (MemoryStream ms = new MemoryStream())
                {
                    XmlWriter xmlWriter = XmlWriter.Create(ms);
                    // Unlike ToXml, the serialized object is wrapped in a root element, so the
                    // returned element is root and the object's XML is its child.
                    xmlWriter.WriteStartElement("root");
                    XmlSerializer serializer = new XmlSerializer(resource.GetType());
                    serializer.Serialize(xmlWriter, resource);
                    xmlWriter.WriteEndElement();
                    xmlWriter.Flush();
                    ms.Position = 0;
                    xmlDoc.Load(ms);
                }
                return xmlDoc.DocumentElement;
            }
            return null;
        }
        #endregion
    }
}
