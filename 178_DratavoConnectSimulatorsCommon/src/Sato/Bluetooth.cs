/*
 * Bluetooth settings of the simulated printer: an enable flag plus fixed firmware and address
 * strings.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato

{
    public class Bluetooth
    {
        /// <summary>
        /// Enabled by default, matching the DeviceOptions.Bluetooth flag, which also defaults to
        /// true.
        /// </summary>
        [JsonPropertyName("enable")]
        public bool Enable { get; set; } = true;

        [JsonPropertyName("firmwareVersion")]
        public string FirmwareVersion { get; set; } = "spp3_v2.00";

        [JsonPropertyName("address")]
        public string Address { get; set; } = "a06610941816";
    }
}
