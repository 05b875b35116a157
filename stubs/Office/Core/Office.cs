// Stands in for the Office host (Microsoft Office core interop): custom XML parts and the few Office enums the add-in library calls. Not a rebuild of Office.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Microsoft.Office.Core
{
    /// <summary>Base of Office's dispatch objects (the project's _CustomXMLParts derives from it).</summary>
    public interface _IMsoDispObj
    {
        object Application { get; }
        int Creator { get; }
    }

    public enum MsoLineDashStyle { msoLineSolid = 1, msoLineDash = 4 }

    /// <summary>The custom XML parts of a document, held in memory.</summary>
    public class CustomXMLParts : IEnumerable
    {
        internal readonly List<CustomXMLPart> Parts = new List<CustomXMLPart>();

        public int Count => Parts.Count;
        public CustomXMLPart this[object Index] => Parts.ElementAtOrDefault(Convert.ToInt32(Index) - 1) ?? throw new ArgumentOutOfRangeException(nameof(Index));

        /// <summary>Adds a part holding the given XML, which must be well formed.</summary>
        public CustomXMLPart Add(string XML = "", object SchemaCollection = null)
        {
            var part = new CustomXMLPart(this, XML);
            Parts.Add(part);
            return part;
        }

        public IEnumerator GetEnumerator() => Parts.ToList().GetEnumerator();
    }

    public class CustomXMLPart
    {
        private readonly CustomXMLParts _owner;
        private readonly XmlDocument _doc = new XmlDocument();

        internal CustomXMLPart(CustomXMLParts owner, string xml)
        {
            _owner = owner;
            if (!string.IsNullOrEmpty(xml)) _doc.LoadXml(xml);
            Id = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
        }

        public string Id { get; }
        public bool BuiltIn => false;
        public string XML => _doc.OuterXml;
        public void Delete() => _owner.Parts.Remove(this);

        /// <summary>The first node the XPath selects, or null.</summary>
        public CustomXMLNode SelectSingleNode(string XPath)
        {
            var node = _doc.SelectSingleNode(XPath);
            return node == null ? null : new CustomXMLNode(node);
        }
    }

    public class CustomXMLNode
    {
        private readonly XmlNode _node;
        internal CustomXMLNode(XmlNode node) { _node = node; }
        public string Text { get => _node.InnerText; set => _node.InnerText = value; }
        public string XML => _node.OuterXml;
        public string BaseName => _node.LocalName;
    }
}
