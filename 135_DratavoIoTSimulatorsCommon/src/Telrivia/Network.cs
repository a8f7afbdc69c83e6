/*
 * IPv4 and IPv6 network configuration of the simulated device, filled with fixed defaults.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.Telrivia
{
	public class Network
	{
		/// <summary>
		/// Ipv6 and Connected default to false, so a new device reports IPv6 off and not connected
		/// even though the IPv4 fields are filled.
		/// </summary>
		[JsonPropertyName("ipv6")]
		public bool Ipv6 { get; set; }
		[JsonPropertyName("connected")]
		public bool Connected { get; set; }
		[JsonPropertyName("gateway6")]
		public string Gateway6 { get; set; } = "::";
		/// <summary>
		/// Several servers share one comma-separated string rather than a list, so readers must
		/// split it.
		/// </summary>
		[JsonPropertyName("dns")]
		public string Dns { get; set; } = "10.0.0.1, 10.0.0.2, 10.0.0.3";
		[JsonPropertyName("netmask")]
		public string Netmask { get; set; } = "255.255.254.0";
		[JsonPropertyName("mode6")]
		public string Mode6 { get; set; } = "disable";
		[JsonPropertyName("ipaddress6")]
		public string Ipaddress6 { get; set; } = "::";
		[JsonPropertyName("dns6")]
		public string Dns6 { get; set; } = "::";
		[JsonPropertyName("gateway")]
		public string Gateway { get; set; } = "10.0.0.1";
		[JsonPropertyName("mode")]
		public string Mode { get; set; } = "dhcp";
		[JsonPropertyName("prefix6")]
		public int Prefix6 { get; set; } = 64;
		/// <summary>
		/// InitDevice sets only this address; netmask, gateway and DNS keep their defaults.
		/// </summary>
		[JsonPropertyName("ipaddress")]
		public string Ipaddress { get; set; } = "10.0.0.1";
	}
}
