/*
 * Network service settings serialized as one JSON section; lower camel case keys come from
 * JsonPropertyName, and Sos and Snmp nest as child sections.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice
{
    /// <summary>
    /// Network services; Sos and Snmp are created inline so they are non-null by default.
    /// </summary>
    public class Services
    {
        [JsonPropertyName("ntpEnabled")] public bool NtpEnabled { get; set; } = true;

        /// <summary>
        /// Defaults to true like NtpEnabled, so a new instance starts with the error flag already
        /// set.
        /// </summary>
        [JsonPropertyName("ntpError")] public bool NtpError { get; set; } = true;

        [JsonPropertyName("ntpTimeServerIp")] public string NtpTimeServerIp { get; set; } = "127.0.0.1";

        [JsonPropertyName("lpdEnabled")] public bool LpdEnabled { get; set; } = true;

        [JsonPropertyName("lpdDnsLookup")] public bool LpdDnsLookup { get; set; } = true;

        [JsonPropertyName("ftpEnabled")] public bool FtpEnabled { get; set; } = true;

        [JsonPropertyName("ftpTimeout")] public int FtpTimeout { get; set; } = 100;

        /// <summary>
        /// An explicit null for "sos" in JSON still replaces this default with null.
        /// </summary>
        [JsonPropertyName("sos")] public Sos Sos { get; set; } = new();

        [JsonPropertyName("snmp")] public Snmp Snmp { get; set; } = new();
    }
}
