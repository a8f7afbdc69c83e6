/*
 * Version, build date and checksum of the print module's boot and main firmware.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato
{
    public class PrintModule
    {
        /// <summary>
        /// Both dates are parsed from fixed text on each construction and come out as DateTime
        /// values of unspecified kind.
        /// </summary>
        [JsonPropertyName("main_date")]
        public DateTime MainDate { get; set; } = DateTime.Parse("2019-08-19");

        [JsonPropertyName("boot_version")]
        public string BootVersion { get; set; } = "1.1.0-r1";

        [JsonPropertyName("boot_date")]
        public DateTime BootDate { get; set; } = DateTime.Parse("2014-06-20");

        [JsonPropertyName("main_version")]
        public string MainVersion { get; set; } = "1.9.3-r1";

        /// <summary>
        /// Checksums are strings, so leading zeros survive serialization.
        /// </summary>
        [JsonPropertyName("main_checksum")]
        public string MainChecksum { get; set; } = "0099";

        [JsonPropertyName("boot_checksum")]
        public string BootChecksum { get; set; } = "B965";
    }
}
