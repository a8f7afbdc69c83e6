/*
 * Holds the ViewProperty entries read from repeated Exclude child elements, each with an id
 * attribute.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace Dratavo.Connect.SemanticEngine.DeviceViews.Models
{
    public class ConditionalsExclusions
    {
        [XmlElement("Exclude")]
        public List<ViewProperty> Properties { get; set; }
    }
}
