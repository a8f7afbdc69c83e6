/*
 * Holds network settings: five service flags that default to false, plus services, security and
 * wifi sub-sections that stay null until assigned, which BluetoothDevice's populating constructor
 * does.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice
{
    public class Network
    {
        [JsonPropertyName("netFirewallEnabled")]
        public bool NetFirewallEnabled { get; set; }

        [JsonPropertyName("netDataportEnabled")]
        public bool NetDataportEnabled { get; set; }

        [JsonPropertyName("netAiotEnabled")] public bool NetAiotEnabled { get; set; }

        [JsonPropertyName("netMailCEnabled")] public bool NetMailCEnabled { get; set; }

        [JsonPropertyName("netPingEnabled")] public bool NetPingEnabled { get; set; }

        [JsonPropertyName("services")] public Services Services { get; set; }

        [JsonPropertyName("security")] public Security Security { get; set; }

        /// <summary>
        /// InitDevice writes the device IP into this section's Lan4IpAddress.
        /// </summary>
        [JsonPropertyName("wifi")] public Wifi Wifi { get; set; }
    }
}
