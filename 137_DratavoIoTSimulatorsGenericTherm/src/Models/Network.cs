/*
 * Settings of one network interface. Device gives lan and wlan separate instances that start with
 * identical defaults, and InitDevice later writes the same ipAddress into both. The address fields
 * are plain strings with no format checks, and networkMode is written by its enum name.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.GenericThermal.Models.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models
{
    public class Network
    {
        [JsonPropertyName("NetworkMode")]
        public NetworkingNetworkMode? networkMode { get; set; } = NetworkingNetworkMode.Auto;

        [JsonPropertyName("AutoObtainIpAddress")]
        public bool? autoObtainIpAddress { get; set; } = true;

        [JsonPropertyName("IpAddress")]
        public string ipAddress { get; set; } = "10.0.208.93";

        [JsonPropertyName("SubnetMask")]
        public string subnetMask { get; set; } = "255.255.254.0";

        [JsonPropertyName("NetworkGateway")]
        public string networkGateway { get; set; } = "10.0.208.1";

        [JsonPropertyName("DnsIpAddress")]
        public string dnsIpAddress { get; set; } = "8.8.8.8";

        [JsonPropertyName("MacAddress")]
        public string macAddress { get; set; } = "30-9C-23-C9-58-9A";

        /// <summary>
        /// Deserializes the interface settings made by ToJson below back into a Network.
        /// </summary>
        public static Network FromJson(string data) => System.Text.Json.JsonSerializer.Deserialize<Network>(data, Common.SerializerSettings.Settings);

        /// <summary>
        /// Null properties are left out of the output, so passing that text to FromJson yields the
        /// initializer defaults for them rather than null.
        /// </summary>
        public string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, Common.SerializerSettings.Settings);
    }
}
