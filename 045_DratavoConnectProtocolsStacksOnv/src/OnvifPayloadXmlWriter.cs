/*
 * Writes XML through XmlTextWriter, but each dash in an element's local name becomes a colon, so
 * dashed names come out prefixed.
 */
using System.IO;
using System.Threading.Tasks;
using System.Xml;

namespace Dratavo.Connect.Protocols.Stacks.Onvif.Utilities
{
    public class OnvifPayloadXmlWriter : XmlTextWriter
    {
        private const char DtdNamespacePrefixSymbol = '-';

        public OnvifPayloadXmlWriter(TextWriter w) : base(w) { }

        public override void WriteStartElement(string prefix, string localName, string ns)
        {
            // Every dash is replaced, not only the first: "a-b-c" becomes "a:b:c".
            localName = localName.Replace(DtdNamespacePrefixSymbol, ':');
            base.WriteStartElement(prefix, localName, ns);
        }

        public override Task WriteStartElementAsync(string prefix, string localName, string ns)
        {
            // Same replacement as the synchronous overload, so both paths emit identical names.
            localName = localName.Replace(DtdNamespacePrefixSymbol, ':');
            return base.WriteStartElementAsync(prefix, localName, ns);
        }
    }
}
