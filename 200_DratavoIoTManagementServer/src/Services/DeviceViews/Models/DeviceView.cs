/*
 * Root of the device-view XML: a DeviceView element with no namespace, holding one DevicePanel and
 * one ConditionalsExclusions section.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Dratavo.IoT.ManagementServer.Services.DeviceViews.Models
{
    [XmlRoot("DeviceView", Namespace = "", IsNullable = false)]
    public class DeviceView
    {
        [XmlElement("DevicePanel")]
        public DevicePanel DevicePanel { get; set; }

        [XmlElement("ConditionalsExclusions")]
        public ConditionalsExclusions ConditionalsExclusions { get; set; }
    }
}
