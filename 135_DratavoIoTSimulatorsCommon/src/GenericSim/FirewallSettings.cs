/*
 * Holds ten firewall allow rules as plain strings: a base set and an Additional set. Each set
 * covers TCP source and destination, UDP source and destination, and ICMP type, and every JSON key
 * is fixed by its attribute.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class FirewallSettings
    {
        [JsonPropertyName("AllowTcpSrc")]
        public string allowTcpSrc { get; set; } = "";
        [JsonPropertyName("AllowTcpDst")]
        public string allowTcpDst { get; set; } = "";
        [JsonPropertyName("AllowUdpSrc")]
        public string allowUdpSrc { get; set; } = "";
        [JsonPropertyName("AllowUdpDst")]
        public string allowUdpDst { get; set; } = "";
        [JsonPropertyName("AllowIcmpType")]
        public string allowIcmpType { get; set; } = "";

        /// <summary>
        /// The Additional fields mirror the five base fields one for one. No code in this class
        /// parses or validates any of them, so their text passes through unchanged.
        /// </summary>
        [JsonPropertyName("AllowAdditionalTcpSrc")]
        public string allowAdditionalTcpSrc { get; set; } = "";
        [JsonPropertyName("AllowAdditionalTcpDst")]
        public string allowAdditionalTcpDst { get; set; } = "";
        [JsonPropertyName("AllowAdditionalUdpSrc")]
        public string allowAdditionalUdpSrc { get; set; } = "";
        [JsonPropertyName("AllowAdditionalUdpDst")]
        public string allowAdditionalUdpDst { get; set; } = "";
        [JsonPropertyName("AllowAdditionalIcmpType")]
        public string allowAdditionalIcmpType { get; set; } = "";
    }
}
