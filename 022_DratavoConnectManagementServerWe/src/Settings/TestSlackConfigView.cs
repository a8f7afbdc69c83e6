/*
 * Request body that bundles a complete Slack configuration view with optional channel and body
 * strings; it has no constructor and no mapping to a model.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

public class TestSlackConfigView
{
    [JsonProperty("slackConfigView"), JsonPropertyName("slackConfigView")]
    public SlackConfigView SlackConfigView{ get; set; } = null!;

    [JsonProperty("channel"), JsonPropertyName("channel")]
    public string? Channel { get; set; }

    [JsonProperty("body"), JsonPropertyName("body")]
    public string? Body { get; set; }
}
