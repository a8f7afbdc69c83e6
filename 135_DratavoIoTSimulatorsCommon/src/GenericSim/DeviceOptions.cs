/*
 * Holds one on/off flag per device feature, which System.Text.Json reads and writes under the key
 * named in each JsonPropertyName attribute rather than under the lower-case property name.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    /// <summary>
    /// The first seven flags default to false and the rest to true. A flag whose key is missing
    /// from the JSON keeps that default, because the deserializer only sets properties whose keys
    /// it finds.
    /// </summary>
    public class DeviceOptions
    {
        [JsonPropertyName("Rs232")]
        public bool rs232 { get; set; }

        [JsonPropertyName("Rfid")]
        public bool rfid { get; set; }

        [JsonPropertyName("Rtc")]
        public bool rtc { get; set; }

        [JsonPropertyName("Nfc")]
        public bool nfc { get; set; }

        [JsonPropertyName("Oled")]
        public bool oled { get; set; }

        [JsonPropertyName("Linerless")]
        public bool linerless { get; set; }

        [JsonPropertyName("Dispenser")]
        public bool dispenser { get; set; }

        [JsonPropertyName("SensorCpu")]
        public bool sensorCpu { get; set; } = true;

        [JsonPropertyName("Parallel")]
        public bool parallel { get; set; } = true;

        [JsonPropertyName("Battery")]
        public bool battery { get; set; } = true;

        [JsonPropertyName("Substrate")]
        public bool substrate { get; set; } = true;

        [JsonPropertyName("IOS")]
        public bool iOS { get; set; } = true;

        [JsonPropertyName("Lan")]
        public bool lan { get; set; } = true;

        [JsonPropertyName("Cutter")]
        public bool cutter { get; set; } = true;

        [JsonPropertyName("Ext")]
        public bool ext { get; set; } = true;

        [JsonPropertyName("Bluetooth")]
        public bool bluetooth { get; set; } = true;

        [JsonPropertyName("Wlan")]
        public bool wlan { get; set; } = true;
    }
}
