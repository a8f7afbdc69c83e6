/*
 * Holds the Bluetooth settings that Interface serializes under its bluetooth key; every property
 * has a JSON name and a default, so a newly built instance already describes an enabled, ready
 * device.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice
{
    public class Bluetooth
    {
        [JsonPropertyName("enabled")] public bool Enable { get; set; } = true;

        [JsonPropertyName("name")] public string Name { get; set; } = "TELRIVIA Bluetooth Simulator";

        [JsonPropertyName("pinCode")] public string PinCode { get; set; } = "ABCD";

        [JsonPropertyName("iOSReconnect")] 
        public int IOsReconnect { get; set; }

        [JsonPropertyName("iapReady")] public bool IapReady { get; set; } = true;

        [JsonPropertyName("crcMode")] public bool CrcMode { get; set; } = true;

        [JsonPropertyName("flowControl")]
        public string FlowControl { get; set; } = "bt_non_protcl";

        /// <summary>
        /// This JSON key starts with an upper-case letter, unlike the other keys in this class.
        /// </summary>
        [JsonPropertyName("Authentication")]
        public int Authentication { get; set; }
    }
}
