// Stand-in for Office's custom XML part object model (Microsoft.Office.Core), not Office itself.
// Written from the add-in's calls (WorkbookConfigXml and the query forms): the parts hold real
// XML in System.Xml documents and answer real XPath. Collections are 1-based like Office's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.Office.Core
{
    public enum MsoCustomXMLNodeType
    {
        msoCustomXMLNodeElement = 1
    }

    public interface _CustomXMLParts
    {
        CustomXMLPart Add(string XML = "", object SchemaCollection = null);
    }

    /// <summary>The custom XML parts of a workbook, or a selection of them.</summary>
    public class CustomXMLParts : _CustomXMLParts, IEnumerable
    {
        private readonly List<CustomXMLPart> _parts;
        private readonly bool _owner;

        public CustomXMLParts()
        {
            _parts = new List<CustomXMLPart>();
            _owner = true;
        }

        private CustomXMLParts(List<CustomXMLPart> selection)
        {
            _parts = selection;
            _owner = false;
        }

        public int Count => _parts.Count;

        public CustomXMLPart this[object Index]
        {
            get
            {
                int i = Convert.ToInt32(Index);
                if (i < 1 || i > _parts.Count) throw new ArgumentOutOfRangeException(nameof(Index));
                return _parts[i - 1];
            }
        }

        /// <summary>Adds a part holding the given XML; its namespace is that of the root element.</summary>
        public CustomXMLPart Add(string XML = "", object SchemaCollection = null)
        {
            if (!_owner) throw new InvalidOperationException("Parts can only be added to the workbook's collection.");
            var part = new CustomXMLPart(this, XML);
            _parts.Add(part);
            return part;
        }

        public CustomXMLParts SelectByNamespace(string NamespaceURI)
        {
            var list = new List<CustomXMLPart>();
            foreach (var p in _parts)
                if (string.Equals(p.NamespaceURI, NamespaceURI ?? string.Empty, StringComparison.Ordinal)) list.Add(p);
            return new CustomXMLParts(list);
        }

        internal void Remove(CustomXMLPart part) => _parts.Remove(part);

        public IEnumerator GetEnumerator() => _parts.GetEnumerator();
    }

    /// <summary>One custom XML part: a real XmlDocument.</summary>
    public class CustomXMLPart
    {
        private readonly CustomXMLParts _owner;
        internal readonly XmlDocument Document = new XmlDocument();

        internal CustomXMLPart(CustomXMLParts owner, string xml)
        {
            _owner = owner;
            if (!string.IsNullOrEmpty(xml)) Document.LoadXml(xml);
        }

        public string XML => Document.OuterXml;

        public string NamespaceURI => Document.DocumentElement?.NamespaceURI ?? string.Empty;

        public CustomXMLNodes SelectNodes(string XPath) => new CustomXMLNodes(Document.SelectNodes(XPath));

        public void Delete() => _owner?.Remove(this);
    }

    /// <summary>A node of a custom XML part (wraps the XmlNode it stands for).</summary>
    public class CustomXMLNode
    {
        internal readonly XmlNode Node;

        private CustomXMLNode(XmlNode node) { Node = node; }

        internal static CustomXMLNode Wrap(XmlNode node) => node == null ? null : new CustomXMLNode(node);

        public string BaseName => Node.LocalName;

        /// <summary>The node's text; setting it replaces the node's content with that text.</summary>
        public string Text
        {
            get => Node.InnerText;
            set => Node.InnerText = value ?? string.Empty;
        }

        public CustomXMLNodes ChildNodes => new CustomXMLNodes(Node.ChildNodes);

        public CustomXMLNode LastChild => Wrap(Node.LastChild);

        /// <summary>Appends an element child (the only node type the add-in appends).</summary>
        public void AppendChildNode(string Name = "", string NamespaceURI = "",
            MsoCustomXMLNodeType NodeType = MsoCustomXMLNodeType.msoCustomXMLNodeElement, string NodeValue = "")
        {
            if (NodeType != MsoCustomXMLNodeType.msoCustomXMLNodeElement)
                throw new NotSupportedException("Node type " + NodeType + " is not supported by the stand-in.");
            XmlDocument doc = Node as XmlDocument ?? Node.OwnerDocument;
            XmlElement el = doc.CreateElement(Name, NamespaceURI ?? string.Empty);
            if (!string.IsNullOrEmpty(NodeValue)) el.InnerText = NodeValue;
            Node.AppendChild(el);
        }

        public void Delete() => Node.ParentNode?.RemoveChild(Node);
    }

    /// <summary>A 1-based list of custom XML nodes.</summary>
    public class CustomXMLNodes : IEnumerable
    {
        private readonly List<CustomXMLNode> _nodes = new List<CustomXMLNode>();

        internal CustomXMLNodes(XmlNodeList list)
        {
            if (list == null) return;
            foreach (XmlNode n in list) _nodes.Add(CustomXMLNode.Wrap(n));
        }

        public int Count => _nodes.Count;

        public CustomXMLNode this[int Index]
        {
            get
            {
                if (Index < 1 || Index > _nodes.Count) throw new ArgumentOutOfRangeException(nameof(Index));
                return _nodes[Index - 1];
            }
        }

        public IEnumerator GetEnumerator() => _nodes.GetEnumerator();
    }
}
