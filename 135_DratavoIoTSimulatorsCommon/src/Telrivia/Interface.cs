/*
 * Groups the interface state (active network, Bluetooth and USB), each created with its own
 * defaults so a new instance has no null branches.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.Telrivia
{
	public class Interface
	{
		[JsonPropertyName("activeNetwork")]
		public ActiveNetwork ActiveNetwork { get; set; } = new ActiveNetwork();
		[JsonPropertyName("bluetooth")]
		public Bluetooth Bluetooth { get; set; } = new Bluetooth();
		[JsonPropertyName("usb")]
		public Usb Usb { get; set; } = new Usb();
	}
}
