/*
 * Exposes the device log removal settings, a time interval and a size threshold, as JSON, copying
 * both from a DeviceLogsConfig. Both are nullable, so either can be absent and then serializes as
 * null instead of a zero value.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Newtonsoft.Json;
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings
{
    public class DeviceLogsConfigView
    {
        public DeviceLogsConfigView()
        {
        }

        public DeviceLogsConfigView(DeviceLogsConfig deviceLogsConfig)
        {
            LogRemovalTimeInterval = deviceLogsConfig.LogRemovalTimeInterval;
            LogRemovalSizeThreshold = deviceLogsConfig.LogRemovalSizeThreshold;
        }

        [JsonProperty("logRemovalTimeInterval")]
        [JsonPropertyName("logRemovalTimeInterval")]
        public TimeSpan? LogRemovalTimeInterval { get; set; }

        [JsonProperty("logRemovalSizeThreshold")]
        [JsonPropertyName("logRemovalSizeThreshold")]
        public long? LogRemovalSizeThreshold { get; set; }
    }
}
