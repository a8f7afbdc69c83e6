/*
 * Identity and status summary of the simulated printer: addresses, model, serial, firmware and
 * uptime, each with a fixed default. SatoDevice overwrites the serial when it builds a device, and
 * InitDevice overwrites the model and FQDN.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato

{
    public class GeneralInfo
    {
        //Address of the printer
        [JsonPropertyName("ipaddress")]
        public string Ipaddress { get; set; } = "10.0.0.1";

        /// <summary>
        /// DateTime.Parse runs on each construction and turns the fixed text into a DateTime with
        /// an unspecified kind.
        /// </summary>
        [JsonPropertyName("firmwareDate")]
        public DateTime FirmwareDate { get; set; } = DateTime.Parse("2020-09-04");

        /// <summary>
        /// The status is plain text, and nothing in these classes ties it to the battery or error
        /// sections.
        /// </summary>
        [JsonPropertyName("printerStatus")]
        public string PrinterStatus { get; set; } = "ONLINE";

        [JsonPropertyName("macaddress")]
        public string Macaddress { get; set; } = "00:19:98:17:06:62";

        /// <summary>
        /// Replaced by the deviceType argument of SatoDevice.InitDevice.
        /// </summary>
        [JsonPropertyName("model")]
        public string Model { get; set; } = "SATO@@PW208NX@@8";

        /// <summary>
        /// Uptime is fixed text and does not advance with real time.
        /// </summary>
        [JsonPropertyName("uptime")]
        public string Uptime { get; set; } = "13min";

        [JsonPropertyName("manufacturer")]
        public string Manufacturer { get; set; } = "SATO";

        /// <summary>
        /// The SatoDevice constructor replaces this with the generated device id, so every created
        /// device gets a unique serial.
        /// </summary>
        [JsonPropertyName("serial")]
        public string Serial { get; set; } = "DB102638";

        /// <summary>
        /// A separate string from the print-module versions in SatoSystem, and nothing keeps the
        /// two in step.
        /// </summary>
        [JsonPropertyName("firmware")]
        public string Firmware { get; set; } = "1.11.3-u485_r6";

        /// <summary>
        /// Fully Qualified Domain Name of the printer
        /// </summary>
        [JsonPropertyName("FQDN")]
        public string Fqdn { get; set; } = "unknown";
    }
}
