/*
 * Lists the printer's hardware capability flags as JSON-mapped booleans, plus a timestamp taken
 * when the instance is built. The class has no logic; the serializer or the device constructor
 * fills it, and the flags keep their defaults unless the JSON or a caller changes them.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice
{
    /// <summary>
    /// Hardware option flags; every one defaults to enabled.
    /// </summary>
    public class Options
    {
        [JsonPropertyName("sensorCpu")] public bool SensorCpu { get; set; } = true;

        [JsonPropertyName("rs232")] public bool Rs232 { get; set; } = true;

        [JsonPropertyName("parallel")] public bool Parallel { get; set; } = true;

        /// <summary>
        /// This is a capability flag, separate from the Battery status section on the device.
        /// </summary>
        [JsonPropertyName("battery")] public bool Battery { get; set; } = true;

        [JsonPropertyName("rfid")] public bool Rfid { get; set; } = true;

        [JsonPropertyName("substrate")] public bool Substrate { get; set; } = true;

        [JsonPropertyName("rtc")] public bool Rtc { get; set; } = true;

        [JsonPropertyName("iOS")] public bool IOS { get; set; } = true;

        /// <summary>
        /// Lan, Bluetooth and Wlan here only mark that a capability is present. The matching
        /// interface settings are in the device's separate interface section.
        /// </summary>
        [JsonPropertyName("lan")] public bool Lan { get; set; } = true;

        [JsonPropertyName("nfc")] public bool Nfc { get; set; } = true;

        [JsonPropertyName("cutter")] public bool Cutter { get; set; } = true;

        [JsonPropertyName("oled")] public bool Oled { get; set; } = true;

        [JsonPropertyName("ext")] public bool Ext { get; set; } = true;

        [JsonPropertyName("linerless")] public bool Linerless { get; set; } = true;

        [JsonPropertyName("bluetooth")] public bool Bluetooth { get; set; } = true;

        [JsonPropertyName("dispenser")] public bool Dispenser { get; set; } = true;

        [JsonPropertyName("wlan")] public bool Wlan { get; set; } = true;

        /// <summary>
        /// The JSON key comes from the attribute, not from the lowercase property name, so renaming
        /// the property leaves the serialized form unchanged.
        /// </summary>
        [JsonPropertyName("lastOptionsDateTime")]
        public DateTime lastOptionsDateTime { get; set; } = DateTime.Now;
    }
}
