/*
 * Converts between XmlDocument or XmlNode and LINQ to XML types by reading one through an
 * XmlReader into a new tree of the other, and adds helpers for XPath child lookup, child element
 * creation and XmlSerializer round trips.
 */
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Talvezo.DotNet.Utils.XML
{
    public static class XmlUtils
    {
        public static XElement ToXElement(this XmlNode xmlElement)
        {
            if (xmlElement == null)
            {
                return null;
            }

            var nav = xmlElement.CreateNavigator();

            if (nav == null)
            {
                return null;
            }
            
            // ReadSubtree reads only this node and its descendants, and Load builds a separate
            // tree, so later edits to one side do not reach the other.
            return XElement.Load(nav.ReadSubtree());
        }

        public static XmlDocument ToXmlDocument(this XElement xElement)
        {
            var xmlDocument = new XmlDocument();

            using (var xmlReader = xElement.CreateReader())
            {
                // Loading through the reader copies the element into a new document.
                xmlDocument.Load(xmlReader);
            }

            return xmlDocument;
        }

        public static XmlDocument ToXmlDocument(this XDocument xDocument)
        {
            var xmlDocument = new XmlDocument();

            using (var xmlReader = xDocument.CreateReader())
            {
                xmlDocument.Load(xmlReader);
            }

            return xmlDocument;
        }

        public static XDocument ToXDocument(this XmlDocument xmlDocument)
        {
            using (var nodeReader = new XmlNodeReader(xmlDocument))
            {
                // MoveToContent skips anything before the root element, such as the declaration or
                // comments, so they are not carried into the XDocument.
                nodeReader.MoveToContent();
                return XDocument.Load(nodeReader);
            }
        }

        public static string SelectSingleNodeInnerTextOrDefault(this XmlElement node, string name, string def)
        {
            // name is an XPath expression evaluated from node, e.g. "Title" gives the text of the
            // first Title child.
            var child = node.SelectSingleNode((name));

            return child != null ? child.InnerText : def;
        }

        public static XmlElement CreateAddElementWithStringText(this XmlDocument doc, string name, string value, XmlNode parent)
        {
            // The element gets an empty namespace URI, even under a parent with a default
            // namespace.
            var child = (XmlElement)doc.CreateNode(XmlNodeType.Element, name, "");

            child.InnerText = value;
            
            // AppendChild throws ArgumentException when parent belongs to a different document.
            parent.AppendChild(child);

            return child;
        }

        public static T Deserialize<T>(string text)
        {
            // A new XmlSerializer for T is built on every call.
            var serializer = new XmlSerializer(typeof(T));
            using (var sr = new StringReader(text))
            {
                var mappings = serializer.Deserialize(sr);

                sr.Close();

                return (T) mappings;
            }
        }

        public static string SerializeToXml<T>(this T toSerialize)
        {
            if (toSerialize == null)
            {
                return null;
            }

            // The runtime type is used, so an object held in a base-typed variable serializes as
            // its own type; StringWriter reports UTF-16, so the XML declaration names utf-16.
            var xmlSerializer = new XmlSerializer(toSerialize.GetType());
            
            using (var stringWriter = new StringWriter())
            {
                xmlSerializer.Serialize(stringWriter, toSerialize);
                
                return stringWriter.ToString();
            }
        }
    }
}
