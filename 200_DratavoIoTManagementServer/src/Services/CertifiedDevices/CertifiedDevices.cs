/*
 * XML shape for a list of certified devices: a CertifiedDevices root element in no namespace,
 * holding one CertifiedDevice element per CertifiedDeviceView.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.CertifiedDevices
{
    [XmlRoot("CertifiedDevices", Namespace = "", IsNullable = false)]
    public class CertifiedDevices
    {
        [XmlElement("CertifiedDevice")]
        public List<CertifiedDeviceView> Devices { get; set; }
    }
}
