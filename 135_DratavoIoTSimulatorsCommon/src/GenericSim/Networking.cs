/*
 * Root network object: Bluetooth address, Wi-Fi SSID and switch, the wired Network and
 * WifiConfiguration, plus interface, IPv4, IPv6 and NTP settings. One FromJson or ToJson call
 * handles the whole nested tree with the shared options.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class Networking
    {
        public static Networking FromJson(string data) => System.Text.Json.JsonSerializer.Deserialize<Networking>(data, SerializerSettings.Settings);
        public string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, SerializerSettings.Settings);

        [JsonPropertyName("BluetoothAddress")]
        public string bluetoothAddress { get; set; } = "11:22:33:44:55:66";

        [JsonPropertyName("SSID")]
        public string ssid { get; set; } = "DRATAVO-Wifi";

        [JsonPropertyName("WifiEnabled")]
        public bool? wifiEnabled { get; set; } = true;

        /// <summary>
        /// lan and wlan have no initializer, so they stay null unless the JSON supplies them. The
        /// four settings objects below, by contrast, are created by default.
        /// </summary>
        [JsonPropertyName("Lan")]
        public Network lan { get; set; }

        [JsonPropertyName("WLan")]
        public WifiConfiguration wlan { get; set; }

        /// <summary>
        /// The JSON key is the exact attribute text. Changing its spelling would stop existing
        /// payloads from filling this property.
        /// </summary>
        [JsonPropertyName("NwtworkConfiuration")]
        public NetworkConfiguration networkConfiguration { get; set; } = new NetworkConfiguration();

        [JsonPropertyName("IPV4Setings")]
        public IPV4Settings iPV4Settings { get; set; } = new IPV4Settings();

        [JsonPropertyName("IPV6Setings")]
        public IPV6Settings iPV6Settings { get; set; } = new IPV6Settings();

        [JsonPropertyName("NTPSettings")]
        public NTPSettings nTPSettings { get; set; } = new NTPSettings();
    }
}
