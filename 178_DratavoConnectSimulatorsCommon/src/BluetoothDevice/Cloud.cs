/*
 * Describes the cloud connection section as JSON-mapped properties with defaults. A new instance
 * reports a live Bluetooth connection, stamped with the local time at which it was built.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice
{
    /// <summary>
    /// Cloud connection state; the simulator reports itself as connected over Bluetooth.
    /// </summary>
    public class Cloud
    {
        [JsonPropertyName("connected")] public bool Connected { get; set; } = true;

        [JsonPropertyName("connectedMethod")] public string ConnectedMethod { get; set; } = "Bluetooth";

        [JsonPropertyName("connectedProtocol")]
        public string ConnectedProtocol { get; set; } = "Bluetooth";

        /// <summary>
        /// DateTime.Now is read each time an instance is created, so every new Cloud gets its own
        /// local timestamp with no offset.
        /// </summary>
        [JsonPropertyName("lastConnectedDateTime")]
        public DateTime LastConnectedDateTime { get; set; } = DateTime.Now;

        [JsonPropertyName("managedServiceApp")]
        public string ManagedServiceApp { get; set; } = "DRATAVO";

        [JsonPropertyName("aepCloudServiceVersion")]
        public string AepCloudServiceVersion { get; set; } = "PA12";

        /// <summary>
        /// Numeric, unlike the version string above.
        /// </summary>
        [JsonPropertyName("aepCloudServiceSysVersion")]
        public int AepCloudServiceSysVersion { get; set; } = 30;
    }
}
