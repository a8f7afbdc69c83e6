/*
 * Holds Bluetooth settings mapped to JSON keys. Most keys carry a Bluetooth prefix, and the
 * lower-camel property names keep it.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    /// <summary>
    /// The nine settings declared before enable have no initializer, so they start as false, or 0
    /// for bluetoothInactiveDisconnect, unless the JSON sets them. The enable flag starts as true
    /// and the three strings start with fixed text.
    /// </summary>
    public class BluetoothSettings
    {
        [JsonPropertyName("BluetoothDiscoverable")]
        public bool bluetoothDiscoverable { get; set; }

        [JsonPropertyName("BluetoothConnectable")]
        public bool bluetoothConnectable { get; set; }

        [JsonPropertyName("BluetoothBondable")]
        public bool bluetoothBondable { get; set; }

        [JsonPropertyName("BluetoothAuthenticationReq")]
        public bool bluetoothAuthenticationReq { get; set; }

        [JsonPropertyName("BluetoothEncryption")]
        public bool bluetoothEncryption { get; set; }

        [JsonPropertyName("BluetoothInactiveDisconnect")]
        public int bluetoothInactiveDisconnect { get; set; }

        [JsonPropertyName("BluetoothEnable")]
        public bool bluetoothEnable { get; set; }

        [JsonPropertyName("BluetoothSSPEnable")]
        public bool bluetoothSSPEnable { get; set; }

        [JsonPropertyName("BluetoothMFiEnable")]
        public bool bluetoothMFiEnable { get; set; }

        /// <summary>
        /// Its key is plain "Enable", without the prefix, so it is a different key from
        /// "BluetoothEnable" above.
        /// </summary>
        [JsonPropertyName("Enable")]
        public bool enable { get; set; } = true;

        [JsonPropertyName("BluetoothFirmwareVersion")]
        public string bluetoothFirmwareVersion { get; set; } = "V 1";

        [JsonPropertyName("BluetoothDeviceName")]
        public string bluetoothDeviceName { get; set; } = "test";

        [JsonPropertyName("BluetoothPasskey")]
        public string bluetoothPasskey { get; set; } = "test";
    }
}
