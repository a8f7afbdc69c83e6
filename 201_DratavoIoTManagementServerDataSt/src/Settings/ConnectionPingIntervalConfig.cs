/*
 * Holds one integer minute count under key intervalValueInMin; a missing key gives zero.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.ManagementServer.DataStructures.Settings
{
    public class ConnectionPingIntervalConfig
    {
        [JsonPropertyName("intervalValueInMin")]
        public int IntervalValueInMin { get; set; }
    }
}
