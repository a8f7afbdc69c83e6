/*
 * Wraps the single ping interval setting, in minutes, for JSON. The copying constructor takes it
 * from a ConnectionPingIntervalConfig and throws if that is null, while the empty constructor
 * serves deserialization.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings
{
    public class ConnectionPingIntervalConfigView
    {
        public ConnectionPingIntervalConfigView()
        {
        }

        public ConnectionPingIntervalConfigView(ConnectionPingIntervalConfig connectionPingIntervalConfig)
        {
            IntervalValueInMin = connectionPingIntervalConfig.IntervalValueInMin;
        }

        [JsonProperty("intervalValueInMin")]
        [JsonPropertyName("intervalValueInMin")]
        public int IntervalValueInMin { get; set; }
    }
}
