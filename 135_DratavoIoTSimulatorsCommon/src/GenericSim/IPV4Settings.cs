/*
 * IPv4 addressing for the device: address mode, netmask, gateway and DNS server. All four are kept
 * as strings, and none is parsed here.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class IPV4Settings
    {
        [JsonPropertyName("IpMode")]
        public string ipMode { get; set; } = "Static";

        [JsonPropertyName("Netmask")]
        public string netmask { get; set; } = "255.255.255.0";

        [JsonPropertyName("Gateway")]
        public string gateway { get; set; } = "192.168.1.1";

        [JsonPropertyName("Dns")]
        public string dns { get; set; } = "8.8.8.8";
    }
}
