/*
 * Holds the TCP simulator settings bound from camelCase configuration keys. These cover how many
 * plain and TLS devices to run, the lowest port for each kind, and an idle-connection timeout.
 */
using Microsoft.Extensions.Configuration;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Tcp
{
    public class TcpConfig
    {
        [ConfigurationKeyName("numberOfPlainTcpDevices")]
        public int NumberOfPlainTcpDevices { get; set; }

        [ConfigurationKeyName("portMinPlainTcpDevices")]
        public short PortMinPlainTcpDevices { get; set; }

        [ConfigurationKeyName("numberOfTlsTcpDevices")]
        public int NumberOfTlsTcpDevices { get; set; }

        [ConfigurationKeyName("portMinTlsTcpDevices")]
        public short PortMinTlsTcpDevices { get; set; }

        /// <summary>
        /// The total is derived from the two counts and is left out of JSON output. For example, 10
        /// plain devices and 5 TLS devices give 15.
        /// </summary>
        [JsonIgnore]
        public int TotalNumberOfTcpDevices => NumberOfPlainTcpDevices + NumberOfTlsTcpDevices;

        [ConfigurationKeyName("idleConnectionTimeoutSeconds")]
        public int IdleConnectionTimeoutSeconds { get; set; }
    }
}
