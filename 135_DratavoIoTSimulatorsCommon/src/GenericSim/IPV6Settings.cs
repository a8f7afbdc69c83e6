/*
 * The IPv6 counterpart of IPV4Settings, with a numeric prefix length in place of a netmask. The
 * prefix is a plain int with no range check, so any integer from the JSON is kept.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class IPV6Settings
    {
        [JsonPropertyName("IpMode")]
        public string ipMode { get; set; } = "Static";

        [JsonPropertyName("PrefixLength")]
        public int prefixLength { get; set; } = 64;

        [JsonPropertyName("Gateway")]
        public string gateway { get; set; } = "2001:db8::ff";

        [JsonPropertyName("Dns")]
        public string dns { get; set; } = "2001:4860:4860::8888";
    }
}
