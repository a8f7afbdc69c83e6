/*
 * XML text writer that turns every '-' in element local names into ':', so "tt-Name" is written as
 * "tt:Name" and "a-b-c" as "a:b:c".
 */
using System.IO;
using System.Threading.Tasks;
using System.Xml;

namespace Dratavo.IoT.Protocols.Stacks.Onvif.Utilities;

public class OnvifPayloadXmlWriter : XmlTextWriter
{
    private const char DtdNamespacePrefixSymbol = '-';

    public OnvifPayloadXmlWriter(TextWriter w)
        : base(w)
    {
        // Do nothing
    }

    public override void WriteStartElement(string prefix, string localName, string ns)
    {
        // Only element names change; attribute names and text pass through unchanged.
        localName = localName.Replace(DtdNamespacePrefixSymbol, ':');
        base.WriteStartElement(prefix, localName, ns);
    }

    public override Task WriteStartElementAsync(string prefix, string localName, string ns)
    {
        localName = localName.Replace(DtdNamespacePrefixSymbol, ':');
        return base.WriteStartElementAsync(prefix, localName, ns);
    }
}
