/*
 * Serializable model of the active network, naming the current interface (default "LAN") and
 * carrying a wireless LAN block that is created non-null.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato

{
    public class ActiveNetwork
    {
        [JsonPropertyName("currentInterface")]
        public string CurrentInterface { get; set; } = "LAN";

        [JsonPropertyName("wirelessLAN")]
        public WirelessLAN WirelessLAN { get; set; } = new WirelessLAN();
    }
}
