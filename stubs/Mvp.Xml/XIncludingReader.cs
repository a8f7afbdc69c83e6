// Stands in for Mvp.Xml's Mvp.Xml.XInclude.XIncludingReader: an XmlReader that reads another
// reader's document with its W3C XInclude 1.0 elements (xi:include, xi:fallback) expanded.
// Supported: href (relative to the including document), parse="xml"|"text", encoding,
// xpointer with a shorthand id, element() child sequences or xpointer(XPath) plus xmlns(),
// xi:fallback, nested includes, and detection of circular inclusion.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Mvp.Xml.XInclude
{
    public class XIncludingReader : XmlReader
    {
        public const string XIncludeNamespace = "http://www.w3.org/2001/XInclude";

        private readonly XmlReader source;
        private XmlReader inner;

        public XIncludingReader(XmlReader reader)
        {
            source = reader ?? throw new ArgumentNullException(nameof(reader));
        }

        // The document is resolved on the first read, as the real reader expands includes while reading.
        private XmlReader Inner => inner ??= new XmlNodeReader(Resolve());

        private XmlDocument Resolve()
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(source);
            string baseUri = string.IsNullOrEmpty(source.BaseURI) ? document.BaseURI : source.BaseURI;
            Expand(document.DocumentElement, baseUri, new Stack<string>(string.IsNullOrEmpty(baseUri) ? [] : [Key(baseUri, null)]));
            return document;
        }

        private static string Key(string uri, string xpointer) => uri + "#" + xpointer;

        private static void Expand(XmlNode node, string baseUri, Stack<string> inclusionChain)
        {
            if (node is XmlElement element && IsXInclude(element, "include"))
            {
                ReplaceInclude(element, baseUri, inclusionChain);
                return;
            }

            foreach (XmlNode child in node.ChildNodes.Cast<XmlNode>().ToList())
            {
                Expand(child, baseUri, inclusionChain);
            }
        }

        private static bool IsXInclude(XmlElement element, string localName) =>
            element.NamespaceURI == XIncludeNamespace && element.LocalName == localName;

        private static void ReplaceInclude(XmlElement include, string baseUri, Stack<string> inclusionChain)
        {
            XmlDocument owner = include.OwnerDocument;
            IReadOnlyList<XmlNode> replacement;
            try
            {
                replacement = LoadIncluded(include, baseUri, inclusionChain);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or XmlException
                                          or UriFormatException or FatalResourceException)
            {
                XmlElement fallback = include.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => IsXInclude(e, "fallback"));
                if (fallback == null)
                {
                    throw ex as FatalResourceException
                          ?? new FatalResourceException($"Cannot include '{include.GetAttribute("href")}': {ex.Message}", ex);
                }

                // The fallback's children stand in for the resource; includes inside it are expanded too.
                foreach (XmlNode node in fallback.ChildNodes.Cast<XmlNode>().ToList())
                {
                    Expand(node, baseUri, inclusionChain);
                }
                replacement = fallback.ChildNodes.Cast<XmlNode>().ToList();
            }

            XmlNode parent = include.ParentNode;
            foreach (XmlNode node in replacement)
            {
                XmlNode imported = node.OwnerDocument == owner ? node : owner.ImportNode(node, true);
                if (parent is XmlDocument && imported is not XmlElement && imported is not XmlComment && imported is not XmlProcessingInstruction)
                {
                    continue; // text cannot stand at document level
                }
                parent.InsertBefore(imported, include);
            }
            parent.RemoveChild(include);
        }

        private static IReadOnlyList<XmlNode> LoadIncluded(XmlElement include, string baseUri, Stack<string> inclusionChain)
        {
            string href = include.GetAttribute("href");
            string parse = include.HasAttribute("parse") ? include.GetAttribute("parse") : "xml";
            string xpointer = include.HasAttribute("xpointer") ? include.GetAttribute("xpointer") : null;

            if (string.IsNullOrEmpty(href) && xpointer == null)
            {
                throw new XmlException("xi:include needs an href or an xpointer attribute");
            }
            if (parse != "xml" && parse != "text")
            {
                throw new XmlException($"xi:include parse attribute '{parse}' is not 'xml' or 'text'");
            }

            string uri = string.IsNullOrEmpty(href) ? baseUri : ResolveUri(baseUri, href);
            XmlDocument owner = include.OwnerDocument;

            if (parse == "text")
            {
                Encoding encoding = include.HasAttribute("encoding") ? Encoding.GetEncoding(include.GetAttribute("encoding")) : Encoding.UTF8;
                // Text is read here only from a local file path, so http URIs fail; the public
                // reader fetches text through its XmlResolver.
                return [owner.CreateTextNode(File.ReadAllText(new Uri(uri).LocalPath, encoding))];
            }

            string key = Key(uri, xpointer);
            if (inclusionChain.Contains(key))
            {
                throw new FatalResourceException($"Circular inclusion of '{uri}'");
            }

            XmlDocument included;
            if (string.IsNullOrEmpty(href))
            {
                included = owner; // same-document reference through the xpointer
            }
            else
            {
                included = new XmlDocument { PreserveWhitespace = true };
                using (XmlReader reader = XmlReader.Create(uri, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                {
                    included.Load(reader);
                }
            }

            inclusionChain.Push(key);
            try
            {
                List<XmlNode> selected = xpointer == null
                    ? included.ChildNodes.Cast<XmlNode>().Where(n => n is not XmlDeclaration and not XmlDocumentType).ToList()
                    : SelectByXPointer(included, xpointer);
                if (included == owner)
                {
                    selected = selected.Select(n => n.CloneNode(true)).ToList();
                }

                var holder = owner.CreateDocumentFragment();
                foreach (XmlNode node in selected)
                {
                    holder.AppendChild(owner.ImportNode(node, true));
                }
                Expand(holder, uri, inclusionChain);
                return holder.ChildNodes.Cast<XmlNode>().ToList();
            }
            finally
            {
                inclusionChain.Pop();
            }
        }

        private static string ResolveUri(string baseUri, string href)
        {
            if (Uri.TryCreate(href, UriKind.Absolute, out Uri absolute))
            {
                return absolute.AbsoluteUri;
            }
            if (string.IsNullOrEmpty(baseUri))
            {
                return new Uri(Path.GetFullPath(href)).AbsoluteUri;
            }
            return new Uri(new Uri(baseUri), href).AbsoluteUri;
        }

        private static readonly Regex SchemePart = new Regex(@"\G\s*(?<scheme>[A-Za-z_][\w.\-]*)\((?<data>(?:[^()^]|\^.|\((?:[^()^]|\^.)*\))*)\)");

        private static List<XmlNode> SelectByXPointer(XmlDocument document, string xpointer)
        {
            if (!xpointer.Contains('('))
            {
                return ById(document, xpointer.Trim());
            }

            var namespaces = new XmlNamespaceManager(document.NameTable);
            int position = 0;
            Match part;
            while ((part = SchemePart.Match(xpointer, position)).Success && part.Length > 0)
            {
                position = part.Index + part.Length;
                string data = Regex.Replace(part.Groups["data"].Value, @"\^(.)", "$1");
                switch (part.Groups["scheme"].Value)
                {
                    case "xmlns":
                        int eq = data.IndexOf('=');
                        if (eq > 0)
                        {
                            namespaces.AddNamespace(data.Substring(0, eq).Trim(), data.Substring(eq + 1).Trim());
                        }
                        break;
                    case "element":
                        List<XmlNode> byElement = ByChildSequence(document, data);
                        if (byElement.Count > 0) return byElement;
                        break;
                    case "xpointer":
                    case "xpath1":
                        List<XmlNode> byXPath = document.SelectNodes(data, namespaces)!.Cast<XmlNode>().ToList();
                        if (byXPath.Count > 0) return byXPath;
                        break;
                }
            }

            throw new FatalResourceException($"XPointer '{xpointer}' selects nothing in '{document.BaseURI}'");
        }

        private static List<XmlNode> ById(XmlDocument document, string id)
        {
            XmlElement element = document.GetElementById(id)
                                 ?? document.SelectSingleNode($"//*[@id='{id.Replace("'", "")}']") as XmlElement;
            return element == null ? [] : [element];
        }

        // element(id/2/1) or element(/1/3): an optional id, then 1-based child element positions.
        private static List<XmlNode> ByChildSequence(XmlDocument document, string data)
        {
            string[] steps = data.Split('/');
            XmlNode current = steps[0].Length == 0 ? document : ById(document, steps[0]).FirstOrDefault();
            foreach (string step in steps.Skip(1))
            {
                if (current == null || !int.TryParse(step, out int index) || index < 1)
                {
                    return [];
                }
                current = current.ChildNodes.OfType<XmlElement>().ElementAtOrDefault(index - 1);
            }
            return current == null || current is XmlDocument ? [] : [current];
        }

        public override int AttributeCount => Inner.AttributeCount;
        public override string BaseURI => inner?.BaseURI ?? source.BaseURI;
        public override int Depth => Inner.Depth;
        public override bool EOF => Inner.EOF;
        public override bool IsEmptyElement => Inner.IsEmptyElement;
        public override string LocalName => Inner.LocalName;
        public override string NamespaceURI => Inner.NamespaceURI;
        public override XmlNameTable NameTable => Inner.NameTable;
        public override XmlNodeType NodeType => Inner.NodeType;
        public override string Prefix => Inner.Prefix;
        public override ReadState ReadState => inner?.ReadState ?? ReadState.Initial;
        public override string Value => Inner.Value;
        public override string GetAttribute(int i) => Inner.GetAttribute(i);
        public override string GetAttribute(string name) => Inner.GetAttribute(name);
        public override string GetAttribute(string name, string namespaceURI) => Inner.GetAttribute(name, namespaceURI);
        public override string LookupNamespace(string prefix) => Inner.LookupNamespace(prefix);
        public override bool MoveToAttribute(string name) => Inner.MoveToAttribute(name);
        public override bool MoveToAttribute(string name, string ns) => Inner.MoveToAttribute(name, ns);
        public override bool MoveToElement() => Inner.MoveToElement();
        public override bool MoveToFirstAttribute() => Inner.MoveToFirstAttribute();
        public override bool MoveToNextAttribute() => Inner.MoveToNextAttribute();
        public override bool Read() => Inner.Read();
        public override bool ReadAttributeValue() => Inner.ReadAttributeValue();
        public override void ResolveEntity() => Inner.ResolveEntity();

        public override void Close()
        {
            inner?.Close();
            source.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }
    }
}
