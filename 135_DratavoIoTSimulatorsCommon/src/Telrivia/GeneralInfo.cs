/*
 * Identity and status data of the simulated device, with every field pre-filled with a fixed value
 * so a new device serializes to a complete record.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.Telrivia
{
	public class GeneralInfo
	{
		[JsonPropertyName("ipaddress")]
		public string Ipaddress { get; set; } = "10.0.0.1";
		/// <summary>
		/// DateTime.Parse reads this date-only text with the current culture and gives midnight
		/// with unspecified kind.
		/// </summary>
		[JsonPropertyName("firmwareDate")]
		public DateTime FirmwareDate { get; set; } = DateTime.Parse("2020-09-04");
		[JsonPropertyName("printerStatus")]
		public string PrinterStatus { get; set; } = "ONLINE";
		[JsonPropertyName("macaddress")]
		public string Macaddress { get; set; } = "00:19:98:17:06:62";
		/// <summary>
		/// SatoDevice.InitDevice replaces Model and Fqdn, and the SatoDevice id constructor
		/// replaces Serial; the other fields keep these defaults.
		/// </summary>
		[JsonPropertyName("model")]
		public string Model { get; set; } = "SATO@@PW208NX@@8";
		/// <summary>
		/// Uptime is fixed text, and nothing here advances it over time.
		/// </summary>
		[JsonPropertyName("uptime")]
		public string Uptime { get; set; } = "13min";
		[JsonPropertyName("manufacturer")]
		public string Manufacturer { get; set; } = "SATO";
		[JsonPropertyName("serial")]
		public string Serial { get; set; } = "DB102638";
		[JsonPropertyName("firmware")]
		public string Firmware { get; set; } = "1.11.3-u485_r6";
		[JsonPropertyName("FQDN")]
		public string Fqdn { get; set; } = "unknown";
	}
}
