/*
 * A flat set of network service switches and endpoints: the active interface, flags for SNMP,
 * Telnet, HTTP and LPD/TCP printing, SFTP and FTP server settings, and an SNMP trap target. Every
 * key is named by attribute, so renaming a C# property leaves the JSON unchanged.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.GenericSim
{
    public class GeneralNetworkSettings
    {
        [JsonPropertyName("ActiveInterface")]
        public string activeInterface { get; set; } = "eth0";

        /// <summary>
        /// These flags are plain bool rather than bool?, so a JSON null for any of them makes
        /// deserialization throw instead of storing a value.
        /// </summary>
        [JsonPropertyName("SNMPEnable")]
        public bool snmpEnable { get; set; } = true;

        [JsonPropertyName("TelnetEnable")]
        public bool telnetEnable { get; set; } = false;

        [JsonPropertyName("HTTPServerEnable")]
        public bool httpServerEnable { get; set; } = true;

        [JsonPropertyName("LPDPrintEnable")]
        public bool lpdPrintEnable { get; set; } = false;

        [JsonPropertyName("TCPPrintEnable")]
        public bool tcpPrintEnable { get; set; } = true;

        // SFTP/SSH Server
        [JsonPropertyName("SFTPServerEnable")]
        public bool sftpServerEnable { get; set; } = false;

        /// <summary>
        /// The port fields are plain ints with no range check. Any integer in the JSON, including
        /// zero or a negative number, is kept as given.
        /// </summary>
        [JsonPropertyName("SFTPServerPort")]
        public int sftpServerPort { get; set; } = 22;

        [JsonPropertyName("SFTPServerUsername")]
        public string sftpServerUsername { get; set; } = "admin";

        [JsonPropertyName("SFTPServerDirectory")]
        public string sftpServerDirectory { get; set; } = "/var/sftp";

        // FTP Server
        [JsonPropertyName("FTPServerEnable")]
        public bool ftpServerEnable { get; set; } = true;

        [JsonPropertyName("FTPServerPort")]
        public int ftpServerPort { get; set; } = 21;

        [JsonPropertyName("FTPServerUsername")]
        public string ftpServerUsername { get; set; } = "ftp_user";

        [JsonPropertyName("FTPServerPassword")]
        public string ftpServerPassword { get; set; } = "password123";

        [JsonPropertyName("FTPServerDirectory")]
        public string ftpServerDirectory { get; set; } = "/home/ftp";

        // SNMP Trap
        [JsonPropertyName("SNMPTRAPIP")]
        public string snmptrapIp { get; set; } = "192.168.1.100";
    }
}
