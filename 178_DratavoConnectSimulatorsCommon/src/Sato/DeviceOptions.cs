/*
 * Set of hardware-option flags reported by the simulated printer, one boolean per option under its
 * own JSON key.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato

{
    public class DeviceOptions
    {
        /// <summary>
        /// Every flag from here down to Wlan defaults to false, so only options set explicitly are
        /// reported as present.
        /// </summary>
        [JsonPropertyName("sensor_cpu")]
        public bool SensorCpu { get; set; }

        [JsonPropertyName("rs232")]
        public bool Rs232 { get; set; }

        [JsonPropertyName("parallel")]
        public bool Parallel { get; set; }

        [JsonPropertyName("battery")]
        public bool Battery { get; set; }

        [JsonPropertyName("rfid")]
        public bool Rfid { get; set; }

        [JsonPropertyName("substrate")]
        public bool Substrate { get; set; }

        [JsonPropertyName("rtc")]
        public bool Rtc { get; set; }

        /// <summary>
        /// The JSON key keeps the mixed-case spelling "iOS", unlike the other lower-case keys.
        /// </summary>
        [JsonPropertyName("iOS")]
        public bool IOS { get; set; }

        [JsonPropertyName("oled")]
        public bool Oled { get; set; }

        [JsonPropertyName("ext")]
        public bool Ext { get; set; }

        [JsonPropertyName("linerless")]
        public bool Linerless { get; set; }

        [JsonPropertyName("dispenser")]
        public bool Dispenser { get; set; }

        [JsonPropertyName("wlan")]
        public bool Wlan { get; set; }

        /// <summary>
        /// Lan, Nfc, Cutter and Bluetooth are the only options that default to true. The Nfc
        /// default lines up with Notice.NfcEnabled, which is also true by default.
        /// </summary>
        [JsonPropertyName("lan")]
        public bool Lan { get; set; } = true;

        [JsonPropertyName("nfc")]
        public bool Nfc { get; set; } = true;

        [JsonPropertyName("cutter")]
        public bool Cutter { get; set; } = true;

        [JsonPropertyName("bluetooth")]
        public bool Bluetooth { get; set; } = true;
    }
}
