/*
 * XML-serialization root for a ProtocolProfile element in the IoTProtocol namespace, holding one
 * Group child and one GroupList child.
 */
using System.Xml.Serialization;
using Dratavo.IoT.Protocols.Stacks.Lwm2m.XmlData;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    [XmlRoot(ElementName = "ProtocolProfile", Namespace = "http://IoTProtocol")]
    public class ProtocolProfile
    {
        [XmlElement(ElementName = "Group", Namespace = "http://IoTProtocol")]
        public XMLGroup Group { get; set; }
        [XmlElement(ElementName = "GroupList", Namespace = "http://IoTProtocol")]
        public GroupList GroupList { get; set; }
    }
}
