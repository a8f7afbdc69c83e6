using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Dratavo.Connect.SemanticEngine.Parser
{
    /// <summary>
    /// Severity of an action hint (Hint severity attribute, parsed ignoring case).
    /// </summary>
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [XmlType(Namespace = "http://www.dratavo.net/connect-definitions")]
    public enum Severity
    {
        None = 0,
    }
}
