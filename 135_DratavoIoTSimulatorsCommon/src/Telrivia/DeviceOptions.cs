/*
 * Holds on/off flags for the optional hardware of the simulated device, written by
 * System.Text.Json under the key names in the attributes.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.Telrivia
{
	public class DeviceOptions
	{
		[JsonPropertyName("sensor_cpu")]
		public bool SensorCpu { get; set; }
		[JsonPropertyName("rs232")]
		public bool Rs232 { get; set; }
		[JsonPropertyName("parallel")]
		public bool Parallel { get; set; }
		[JsonPropertyName("battery")]
		public bool Battery { get; set; }
		[JsonPropertyName("rfid")]
		public bool Rfid { get; set; }
		[JsonPropertyName("substrate")]
		public bool Substrate { get; set; }
		[JsonPropertyName("rtc")]
		public bool Rtc { get; set; }
		/// <summary>
		/// The JSON key keeps its mixed case, and System.Text.Json matches keys case-sensitively by
		/// default.
		/// </summary>
		[JsonPropertyName("iOS")]
		public bool IOS { get; set; }
		[JsonPropertyName("oled")]
		public bool Oled { get; set; }
		[JsonPropertyName("ext")]
		public bool Ext { get; set; }
		[JsonPropertyName("linerless")]
		public bool Linerless { get; set; }
		[JsonPropertyName("dispenser")]
		public bool Dispenser { get; set; }
		[JsonPropertyName("wlan")]
		public bool Wlan { get; set; }
		/// <summary>
		/// These last four flags default to true and all earlier ones to false, so a new instance,
		/// or a JSON body without these keys, reports LAN, NFC, cutter and Bluetooth as present.
		/// </summary>
		[JsonPropertyName("lan")]
		public bool Lan { get; set; } = true;
		[JsonPropertyName("nfc")]
		public bool Nfc { get; set; } = true;
		[JsonPropertyName("cutter")]
		public bool Cutter { get; set; } = true;
		[JsonPropertyName("bluetooth")]
		public bool Bluetooth { get; set; } = true;
	}
}
