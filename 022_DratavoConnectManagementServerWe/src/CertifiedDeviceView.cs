/*
 * Models certified devices for both XML, through XmlSerializer, and JSON. CertifiedDevices is the
 * XML root that wraps the entries.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities
{
    /// <summary>
    /// The root element is CertifiedDevices with no namespace. Each list item becomes a direct
    /// CertifiedDevice child, without an extra wrapper element.
    /// </summary>
    [XmlRoot("CertifiedDevices", Namespace = "", IsNullable = false)]
    public class CertifiedDevices
    {
        [XmlElement("CertifiedDevice")]
        public List<CertifiedDeviceView> Devices { get; set; }
    }

    public class CertifiedDeviceView
    {
        [JsonProperty("model")]
        [JsonPropertyName("model")]
        [XmlAttribute("model")]
        public string Model { get; set; }

        [JsonProperty("make")]
        [JsonPropertyName("make")]
        [XmlAttribute("make")]
        public string Make { get; set; }

        /// <summary>
        /// The JSON name deviceInternalType differs from the XML attribute name
        /// deviceTypeInternalId, and both map to this one property.
        /// </summary>
        [JsonProperty("deviceInternalType")]
        [JsonPropertyName("deviceInternalType")]
        [XmlAttribute("deviceTypeInternalId")]
        public string DeviceTypeInternalId { get; set; }

        /// <summary>
        /// This property and DeviceTypeId have no XML attribute, so XmlSerializer writes them as
        /// child elements named after the properties.
        /// </summary>
        [JsonProperty("deviceType")]
        [JsonPropertyName("deviceType")]
        public string DeviceTypeName { get; set; }

        [JsonProperty("deviceTypeId")]
        [JsonPropertyName("deviceTypeId")]
        public int DeviceTypeId { get; set; }

        [JsonProperty("marketplaceLink")]
        [JsonPropertyName("marketplaceLink")]
        [XmlAttribute("marketplaceLink")]
        public string MarketplaceLink { get; set; }

        [JsonProperty("image")]
        [JsonPropertyName("image")]
        [XmlAttribute("image")]
        public string Image { get; set; }

        /// <summary>
        /// In XML, the images sit inside a CarouselImages element, with one Path child for each
        /// entry.
        /// </summary>
        [JsonProperty("carouselImages")]
        [JsonPropertyName("carouselImages")]
        [XmlArray("CarouselImages")]
        [XmlArrayItem("Path", typeof(string))]
        public List<string> CarouselImages { get; set; }
    }
}
