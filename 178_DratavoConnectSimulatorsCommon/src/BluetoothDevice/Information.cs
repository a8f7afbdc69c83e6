/*
 * Holds the firmware version string, defaulting to "1.0".
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice
{
    public class Information
    {
        [JsonPropertyName("firmware")] public string Firmware { get; set; } = "1.0";
    }
}
