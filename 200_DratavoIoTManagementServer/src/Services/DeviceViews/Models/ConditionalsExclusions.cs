/*
 * Deserializes each repeated Exclude element as a ViewProperty, keeping them in document order.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Services.DeviceViews.Models
{
    public class ConditionalsExclusions
    {
        [XmlElement("Exclude")]
        public List<ViewProperty> Properties { get; set; }
    }
}
