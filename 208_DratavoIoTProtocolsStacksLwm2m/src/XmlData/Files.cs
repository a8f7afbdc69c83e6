/*
 * Classes that XmlSerializer uses to map Resource elements, and a Resources element holding a list
 * of them, in the namespace each attribute names.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;

using Dratavo.IoT.Protocols.Stacks.Lwm2m.XmlData;
using Dratavo.IoT.Protocols.Stacks.Lwm2m.JsonSerializer;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m.XmlData {
    [XmlRoot(ElementName = "Resource", Namespace = "http://IoTProtocol")]
    public class XMLResource {
        
        /// <summary>
        /// Id and Idref are kept as raw strings; no numeric parsing happens here.
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }

        [XmlAttribute(AttributeName = "idref")]
        public string Idref { get; set; }

        [XmlElement(ElementName = "Type", Namespace = "http://IoTProtocol")]
        public string Type { get; set; }

        /// <summary>
        /// Operations holds the element's text unparsed.
        /// </summary>
        [XmlElement(ElementName = "Operations", Namespace = "http://IoTProtocol")]
        public string Operations { get; set; }

        [XmlElement(ElementName = "Range", Namespace = "http://IoTProtocol")]
        public Range Range { get; set; }

        [XmlElement(ElementName = "Units", Namespace = "http://IoTProtocol")]
        public string Units { get; set; }
    }

    /// <summary>
    /// Every Resource child element is collected into XmlResource in document order.
    /// </summary>
    [XmlRoot(ElementName = "Resources", Namespace = "http://IoTProtocol")]
    public class XMLResources {
        [XmlElement(ElementName = "Resource", Namespace = "http://IoTProtocol")]
        public List<XMLResource> XmlResource { get; set; }
    }
}
