/*
 * XML binding for a card: a title attribute and its repeated Property elements, kept in document
 * order.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Services.DeviceViews.Models
{
    public class Card
    {
        [XmlAttribute("title")]
        public string Title { get; set; }

        [XmlElement("Property")]
        public List<ViewProperty> Properties { get; set; }
    }
}
