/*
 * Holds network connection settings mapped to JSON keys. Unlike the sibling settings classes, its
 * property names are the same as its key names.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    /// <summary>
    /// The properties with no initializer are the NetBIOS and Status5 flags and the two Status5
    /// counters, and they start as false or 0. The NetBIOS name, the workgroup and the LAN status
    /// mode start as empty strings, and the rest carry fixed defaults.
    /// </summary>
    public class ConnectionSettings
    {
        [JsonPropertyName("RadioPowerState")]
        public string RadioPowerState { get; set; } = "On";

        /// <summary>
        /// RetractDelay keeps its value as text, while the other numeric settings in this class are
        /// ints.
        /// </summary>
        [JsonPropertyName("RetractDelay")]
        public string RetractDelay { get; set; } = "2";

        [JsonPropertyName("NetbiosEnabled")]
        public bool NetbiosEnabled { get; set; }

        [JsonPropertyName("DefaultModule")]
        public string DefaultModule { get; set; } = "WiFi";

        [JsonPropertyName("DNSPrimaryServer")]
        public string DNSPrimaryServer { get; set; } = "8.8.8.8";

        [JsonPropertyName("DNSSecondaryServer")]
        public string DNSSecondaryServer { get; set; } = "8.8.4.4";

        [JsonPropertyName("WebServerImageBuffer")]
        public int WebServerImageBuffer { get; set; } = 1024;

        [JsonPropertyName("WebServerProtocol")]
        public string WebServerProtocol { get; set; } = "HTTPS";

        [JsonPropertyName("TimeServerAddress")]
        public string TimeServerAddress { get; set; } = "time.company.com";

        /// <summary>
        /// 123 is the standard NTP port, which fits the time-server address setting above.
        /// </summary>
        [JsonPropertyName("TimeServerPort")]
        public int TimeServerPort { get; set; } = 123;

        [JsonPropertyName("ConnectivityAgentBuzzer")]
        public bool ConnectivityAgentBuzzer { get; set; } = true;

        [JsonPropertyName("PPPAPN")]
        public string PPPAPN { get; set; } = "internet.company.com";

        [JsonPropertyName("Status5DelayEnq")]
        public int Status5DelayEnq { get; set; }

        [JsonPropertyName("Status5ReplyCycle")]
        public int Status5ReplyCycle { get; set; }

        /// <summary>
        /// The three MAC defaults are colon-separated hex strings that are not checked here, and
        /// each interface has its own default.
        /// </summary>
        [JsonPropertyName("EthernetMAC")]
        public string EthernetMAC { get; set; } = "00:1A:2B:3C:4D:5E";

        [JsonPropertyName("WirelessMAC")]
        public string WirelessMAC { get; set; } = "00:1A:2B:3C:4D:5F";

        [JsonPropertyName("BluetoothMAC")]
        public string BluetoothMAC { get; set; } = "00:1A:2B:3C:4D:60";

        [JsonPropertyName("Status5Bcc")]
        public bool Status5Bcc { get; set; }

        [JsonPropertyName("NetbiosName")]
        public string NetbiosName { get; set; } = "";

        [JsonPropertyName("NetbiosWorkgroup")]
        public string NetbiosWorkgroup { get; set; } = "";

        [JsonPropertyName("NetbiosBrowseMaster")]
        public bool NetbiosBrowseMaster { get; set; }

        [JsonPropertyName("StatusModeLan")]
        public string StatusModeLan { get; set; } = "";
    }
}
