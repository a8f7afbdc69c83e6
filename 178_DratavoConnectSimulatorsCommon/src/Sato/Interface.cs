using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato

{
    /// <summary>
    /// Interface section of the printer status, grouping network, Bluetooth and USB.
    /// </summary>
    public class Interface
    {
        /// <summary>
        /// Network interface in place for the printer.
        /// Valid values : LAN | WIFI
        /// </summary>
        [JsonPropertyName("activeNetwork")]
        public ActiveNetwork ActiveNetwork { get; set; } = new ActiveNetwork();

        /// <summary>
        /// Bluetooth configuration of the printer
        /// </summary>
        [JsonPropertyName("bluetooth")]
        public Bluetooth Bluetooth { get; set; } = new Bluetooth();

        [JsonPropertyName("usb")]
        public Usb Usb { get; set; } = new Usb();
    }
}
