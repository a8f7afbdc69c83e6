using System.Xml.Serialization;
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Services.DeviceViews.Models
{
    /// <summary>
    /// The listId attribute maps to PropertyListId. Property children become ViewProperty entries.
    /// </summary>
    public class CardList
    {
        [XmlAttribute("listId")]
        public string PropertyListId { get; set; }

        [XmlElement("Property")]
        public List<ViewProperty> Properties { get; set; }
    }
}
