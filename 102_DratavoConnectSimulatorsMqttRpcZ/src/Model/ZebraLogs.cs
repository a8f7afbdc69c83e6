/*
 * Wraps device syslog entries as one string under "device-syslog-entries".
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.MqttRpc.Zebra.Model
{
    public class ZebraLogs
    {
        [JsonPropertyName("device-syslog-entries")]
        public string DeviceLogEntries { set; get; }
    }
}
