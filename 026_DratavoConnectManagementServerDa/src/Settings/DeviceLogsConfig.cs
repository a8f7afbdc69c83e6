/*
 * Two optional device log removal limits, a time interval and a size threshold; null in either
 * means no value for that limit.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

public class DeviceLogsConfig
{
    [JsonPropertyName("logRemovalTimeInterval")]
    public TimeSpan? LogRemovalTimeInterval { get; set; }

    [JsonPropertyName("logRemovalSizeThreshold")]
    public long? LogRemovalSizeThreshold { get; set; }
}
