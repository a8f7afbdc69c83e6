/*
 * Four on/off switches for which I/O channels are managed: RFID, Ethernet, wireless and Bluetooth.
 * Only RFID defaults to off.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class IOSettings
    {
        /// <summary>
        /// These are non-nullable bools, so a JSON null for any of them fails deserialization.
        /// </summary>
        [JsonPropertyName("ManageIORFID")]
        public bool manageIORFID { get; set; } = false;

        [JsonPropertyName("ManageIOEthernet")]
        public bool manageIOEthernet { get; set; } = true;

        [JsonPropertyName("ManageIOWireless")]
        public bool manageIOWireless { get; set; } = true;

        [JsonPropertyName("ManageIOBluetooth")]
        public bool manageIOBluetooth { get; set; } = true;
    }
}
