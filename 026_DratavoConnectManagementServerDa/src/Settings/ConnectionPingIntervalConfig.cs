/*
 * Carries one integer ping interval in minutes, serialized as intervalValueInMin.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

public class ConnectionPingIntervalConfig
{
    [JsonPropertyName("intervalValueInMin")]
    public int IntervalValueInMin { get; set; }
}
