/*
 * XML binding for a property list: a listId attribute plus each repeated Property element as one
 * ViewProperty.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using Dratavo.Connect.SemanticEngine.DeviceViews.Models;

namespace Dratavo.Connect.ManagementServer.Services.DeviceViews.Models
{
    public class CardList
    {
        [XmlAttribute("listId")]
        public string PropertyListId { get; set; }

        [XmlElement("Property")]
        public List<ViewProperty> Properties { get; set; }
    }
}
