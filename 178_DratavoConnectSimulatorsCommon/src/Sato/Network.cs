/*
 * IPv4 and IPv6 network settings of the simulated printer, with addresses, DNS servers, gateways
 * and modes all kept as strings.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato

{
    public class Network
    {
        [JsonPropertyName("ipv6")]
        public bool Ipv6 { get; set; }

        /// <summary>
        /// Defaults to false even though an address and gateway are filled in.
        /// </summary>
        [JsonPropertyName("connected")]
        public bool Connected { get; set; }

        [JsonPropertyName("gateway6")]
        public string Gateway6 { get; set; } = "::";

        /// <summary>
        /// Several servers sit in one comma-separated string rather than a list, so consumers must
        /// split it themselves.
        /// </summary>
        [JsonPropertyName("dns")]
        public string Dns { get; set; } = "10.0.0.1, 10.0.0.2, 10.0.0.3";

        [JsonPropertyName("netmask")]
        public string Netmask { get; set; } = "255.255.254.0";

        /// <summary>
        /// IPv6 is off by default: Ipv6 is false, the mode is "disable", and the IPv6 address,
        /// gateway and DNS fields hold "::".
        /// </summary>
        [JsonPropertyName("mode6")]
        public string Mode6 { get; set; } = "disable";

        [JsonPropertyName("ipaddress6")]
        public string Ipaddress6 { get; set; } = "::";

        [JsonPropertyName("dns6")]
        public string Dns6 { get; set; } = "::";

        [JsonPropertyName("gateway")]
        public string Gateway { get; set; } = "10.0.0.1";

        /// <summary>
        /// With mode "dhcp", the static-looking address fields below are still just preset strings.
        /// </summary>
        [JsonPropertyName("mode")]
        public string Mode { get; set; } = "dhcp";

        [JsonPropertyName("prefix6")]
        public int Prefix6 { get; set; } = 64;

        /// <summary>
        /// SatoDevice.InitDevice writes the chosen IP here, while GeneralInfo.Ipaddress keeps its
        /// own default, so the two can differ.
        /// </summary>
        [JsonPropertyName("ipaddress")]
        public string Ipaddress { get; set; } = "10.0.0.1";
    }
}
