/*
 * Groups the Bluetooth and Wi-Fi details with two interface sections. lan and wlan have no
 * initializers and stay null unless set; Device's constructor creates both, and Device.Initialized
 * requires both to be non-null.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Simulators.GenericThermal.Models.Common;

namespace Dratavo.IoT.Simulators.GenericThermal.Models
{
    public class Networking
    {
        [JsonPropertyName("BluetoothAddress")]
        public string bluetoothAddress { get; set; } = "11:22:33:44:55:66";

        [JsonPropertyName("SSID")]
        public string ssid { get; set; } = "DRATAVO-Wifi";

        [JsonPropertyName("WifiEnabled")]
        public bool? wifiEnabled { get; set; } = true;

        [JsonPropertyName("Lan")]
        public Network lan { get; set; }

        [JsonPropertyName("WLan")]
        public Network wlan { get; set; }

        public static Networking FromJson(string data) => System.Text.Json.JsonSerializer.Deserialize<Networking>(data, Common.SerializerSettings.Settings);

        public string ToJson() => System.Text.Json.JsonSerializer.Serialize(this, Common.SerializerSettings.Settings);
    }
}
