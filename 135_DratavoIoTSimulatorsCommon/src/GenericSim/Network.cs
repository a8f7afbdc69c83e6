/*
 * Wired LAN configuration: the network mode, whether the address is obtained automatically, static
 * address fields and the MAC address. It converts to and from JSON with the shared options and
 * appears in Networking as lan.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class Network
    {
        /// <summary>
        /// Deserializes the LAN settings made by ToJson back into a Network.
        /// </summary>
        public static Network FromJson(string data) => System.Text.Json.JsonSerializer.Deserialize<Network>(data, SerializerSettings.Settings);
        public string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, SerializerSettings.Settings);

        [JsonPropertyName("NetworkMode")]
        public NetworkingNetworkMode? networkMode { get; set; } = NetworkingNetworkMode.Auto;

        [JsonPropertyName("AutoObtainIpAddress")]
        public bool? autoObtainIpAddress { get; set; } = true;

        /// <summary>
        /// The static address fields keep their values whatever autoObtainIpAddress says. This
        /// class neither clears nor ignores them in automatic mode.
        /// </summary>
        [JsonPropertyName("IpAddress")]
        public string ipAddress { get; set; } = "10.0.0.1";

        [JsonPropertyName("SubnetMask")]
        public string subnetMask { get; set; } = "255.255.254.0";

        [JsonPropertyName("NetworkGateway")]
        public string networkGateway { get; set; } = "10.0.0.1";

        [JsonPropertyName("DnsIpAddress")]
        public string dnsIpAddress { get; set; } = "8.8.8.8";

        [JsonPropertyName("MacAddress")]
        public string macAddress { get; set; } = "30-9C-23-C9-58-9A";
    }
}
