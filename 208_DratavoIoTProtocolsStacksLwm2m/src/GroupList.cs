using System.Xml.Serialization;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    [XmlRoot(ElementName = "GroupList", Namespace = "http://IoTProtocol")]
    public class GroupList
    {
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }

        [XmlAttribute(AttributeName = "idref")]
        public string Idref { get; set; }
    }
}
