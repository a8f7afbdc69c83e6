/*
 * Holds two optional limits, a TimeSpan interval and a long threshold; each stays null when
 * absent.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.DataStructures.Settings;

public class DeviceLogsConfig
{
    [JsonPropertyName("logRemovalTimeInterval")]
    public TimeSpan? LogRemovalTimeInterval { get; set; }
        
    [JsonPropertyName("logRemovalSizeThreshold")]
    public long? LogRemovalSizeThreshold { get; set; }
}
