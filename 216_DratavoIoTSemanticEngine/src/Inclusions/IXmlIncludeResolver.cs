/*
 * Contract that turns XML text or an XML file into an XmlDocument, reporting success through its
 * return value.
 */
using System.Xml;

namespace Dratavo.IoT.SemanticEngine.Inclusions
{
    public interface IXmlIncludeResolver
    {
        bool TryResolveXmlString(string xml, out XmlDocument xmlDoc);
        bool TryResolveXmlFile(string xmlFilePath, out XmlDocument xmlDoc);
    }
}
