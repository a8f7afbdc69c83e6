/*
 * Wraps log text under device-syslog-entries, the same key that State uses for its log entries.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.MqttRpc.Zebra.Model
{
    public class ZebraLogs
    {
        [JsonPropertyName("device-syslog-entries")]
        public string? DeviceLogEntries { get; set; }
    }
}
