/*
 * Holds wired LAN settings serialized under Interface's lan key: proxy options plus separate IPv4
 * (lan4) and IPv6 (lan6) mode, address, gateway and DNS values, each with a default.
 */
using System.Text.Json.Serialization;
using Dratavo.Connect.Simulators.Common.GenericSim;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice
{
    public class Lan
    {
        [JsonPropertyName("proxyEnabled")] public bool ProxyEnabled { get; set; }

        /// <summary>
        /// The mode is nullable, so JSON null is accepted; both address families start in Auto
        /// mode.
        /// </summary>
        [JsonPropertyName("lan4Mode")] public NetworkingNetworkMode? Lan4Mode { get; set; } = NetworkingNetworkMode.Auto;

        /// <summary>
        /// BluetoothDevice.InitDevice overwrites this default with the address it is given.
        /// </summary>
        [JsonPropertyName("lan4IpAddress")] public string Lan4IpAddress { get; set; } = "127.0.0.1";

        [JsonPropertyName("lan4Netmask")] public string Lan4Netmask { get; set; } = "255.255.254.0";

        [JsonPropertyName("lan4Gateway")] public string Lan4Gateway { get; set; } = "10.0.0.1";

        [JsonPropertyName("lan4Dns")] public string Lan4Dns { get; set; } = "8.8.8.8";

        [JsonPropertyName("lan6Mode")] public NetworkingNetworkMode? Lan6Mode { get; set; } = NetworkingNetworkMode.Auto;

        [JsonPropertyName("lan6IpAddress")] public string Lan6IpAddress { get; set; } = "::";

        /// <summary>
        /// The IPv6 prefix, gateway and DNS start as empty strings rather than null.
        /// </summary>
        [JsonPropertyName("lan6Prefix")] public string Lan6Prefix { get; set; } = "";

        [JsonPropertyName("lan6Gateway")] public string Lan6Gateway { get; set; } = "";

        [JsonPropertyName("lan6Dns")] public string Lan6Dns { get; set; } = "";

        [JsonPropertyName("proxyServer")] public string ProxyServer { get; set; } = "127.0.0.1";

        [JsonPropertyName("proxyExclude")] public string ProxyExclude { get; set; } = "DRATAVO";
    }
}
