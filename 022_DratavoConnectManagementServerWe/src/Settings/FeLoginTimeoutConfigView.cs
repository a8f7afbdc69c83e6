/*
 * Holds a login timeout in minutes and an on/off flag as JSON, built either empty for
 * deserializing or from the two values directly.
 */
using System.Text.Json.Serialization;

using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

public class FeLoginTimeoutConfigView
{
    public FeLoginTimeoutConfigView()
    {
    }

    public FeLoginTimeoutConfigView(int timeout, bool enabled)
    {
        // Stored unchanged, so zero or negative minutes pass through as given.
        TimeoutInMins = timeout;
        Enabled = enabled;
    }

    [JsonProperty("timeoutInMins")]
    [JsonPropertyName("timeoutInMins")]
    public int TimeoutInMins { get; set; }

    [JsonProperty("enabled")]
    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }
}
