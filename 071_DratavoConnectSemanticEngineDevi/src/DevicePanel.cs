/*
 * XML model for a panel whose repeated Card child elements map directly into the Cards list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace Dratavo.Connect.SemanticEngine.DeviceViews.Models
{
    public class DevicePanel
    {
        [XmlElement("Card")]
        public List<Card> Cards { get; set; }

    }
}
