using System.Text.Json.Serialization;

namespace Dratavo.IoT.Common.Logging
{
	/// <summary>
	/// Syslog settings bound from JSON using the camelCase names given in the attributes. Defaults
	/// are false, the first enum members, null and port 0.
	/// </summary>
	public class SyslogConfig
	{
		/// <summary>
		/// Determines whether the syslog functionality is turned on or off.
		/// </summary>
		[JsonPropertyName("enabled")]
		public bool Enabled { get; set; }

		/// <summary>
		/// The protocol to use for the connection from the client to the syslog server, e.g. TCP, UDP, etc.
		/// </summary>
		[JsonPropertyName("syslogProtocol")]
		public SyslogProtocol SyslogProtocol { get; set; }

		/// <summary>
		/// The IP address or hostname of the syslog server.
		/// </summary>
		[JsonPropertyName("serverAddress")]
		public string ServerAddress { get; set; }

		/// <summary>
		/// The port number of the syslog server. The port number can range from 0-65535 but due to other 
		/// configuration restriction, it is recommend using a port from the available and registered
		/// in IANA ranges of for User and Private Ports, i.e., from 1025-65535.
		/// </summary>
		[JsonPropertyName("serverPort")]
		public int ServerPort { get; set; }

		/// <summary>
		/// The message format to use for the syslog messages, e.g. RFC-5424 or RFC-3164.
		/// </summary>
		[JsonPropertyName("syslogMessageFormat")]
		public SyslogMessageFormat SyslogMessageFormat { get; set; }

		/// <summary>
		/// The message template to use for the syslog messages, i.e. formatted by Serilog. This template supports string interpolations.
		/// </summary>
		[JsonPropertyName("messageTemplate")]
		public string MessageTemplate { get; set; }
	}
}
