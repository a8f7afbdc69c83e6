/*
 * XML-serialization type for a Range element with Minimum and Maximum children, kept as strings,
 * so no number parsing happens here.
 */
using System.Xml.Serialization;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    [XmlRoot(ElementName = "Range", Namespace = "http://IoTProtocol")]
    public class Range
    {
        [XmlElement(ElementName = "Minimum", Namespace = "http://IoTProtocol")]
        public string Minimum { get; set; }
        [XmlElement(ElementName = "Maximum", Namespace = "http://IoTProtocol")]
        public string Maximum { get; set; }
    }
}
