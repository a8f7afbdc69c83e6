/*
 * A panel's repeated Card and CardList elements, each collected into its own list in document
 * order.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Services.DeviceViews.Models
{
    public class DevicePanel
    {
        [XmlElement("Card")]
        public List<Card> Cards { get; set; }
        [XmlElement("CardList")]
        public List<CardList> CardLists { get; set; }
    }
}
