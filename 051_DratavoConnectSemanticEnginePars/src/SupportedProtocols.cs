using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Dratavo.Connect.SemanticEngine.Parser
{
    /// <summary>
    /// The protocols a device type can be reached through (Device/SupportedProtocols).
    /// </summary>
    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    public class SupportedProtocols
    {
        [XmlElement("Protocol")]
        public List<SupportedProtocol> Protocol { get; set; } = new List<SupportedProtocol>();
    }

    [GeneratedCode("System.Xml", "4.8.4084.0")]
    [Serializable]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.dratavo.net/connect-definitions")]
    public class SupportedProtocol
    {
        [XmlAttribute("label")]
        public string Label { get; set; }

        [XmlAttribute("protocolId")]
        public string ProtocolId { get; set; }
    }
}
