using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice
{
    /// <summary>
    /// Firewall allow entries stored as plain strings; all default to loopback.
    /// </summary>
    public class Security
    {
        [JsonPropertyName("allowAddTcpSource")]
        public string AllowAddTcpSource { get; set; } = "127.0.0.1";

        [JsonPropertyName("allowAddTcpDestination")]
        public string AllowAddTcpDestination { get; set; } = "127.0.0.1";

        [JsonPropertyName("allowAddUdpSource")]
        public string AllowAddUdpSource { get; set; } = "127.0.0.1";

        /// <summary>
        /// The key "allowUdpDestination" lacks the "Add" that the other keys have, and it must be
        /// kept as is.
        /// </summary>
        [JsonPropertyName("allowUdpDestination")]
        public string AllowUdpDestination { get; set; } = "127.0.0.1";

        [JsonPropertyName("allowAddIcmpType")]
        public string AllowAddIcmpType { get; set; } = "127.0.0.1";
    }
}
