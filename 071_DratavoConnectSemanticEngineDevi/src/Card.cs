/*
 * XML model of a titled card: the title attribute plus each repeated Property child element, read
 * as ViewProperty items.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace Dratavo.Connect.SemanticEngine.DeviceViews.Models
{
    public class Card
    {
        [XmlAttribute("title")]
        public string Title { get; set; }

        [XmlElement("Property")]
        public List<ViewProperty> Properties { get; set; }

        public override string ToString()
        {
            // Properties must be set here, or the Count call throws.
            return $"Card {Title} {Properties.Count} properties";
        }
    }
}
