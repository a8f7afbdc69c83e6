/*
 * Presents the stored Slack settings to the web API. Each property carries matching
 * Newtonsoft.Json and System.Text.Json names, so either serializer gives the same wire form.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

using ConfigModel = Dratavo.Connect.ManagementServer.DataStructures.Settings.SlackConfig;


namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

public class SlackConfigView
{
    public SlackConfigView()
    {
    }

    public SlackConfigView(ConfigModel config)
    {
        Enabled = config.Enabled;
        ServerAddress = config.ServerAddress;
        UseTokenRotation = config.UseTokenRotation;
        BotToken = config.BotToken;
        ClientId = config.ClientId;
        // Only ClientSecret is wrapped in a SecretView; BotToken and ClientId are copied as plain
        // strings.
        ClientSecret = new SecretView(config.ClientSecret);
    }

    [JsonProperty("enabled"), JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    /// <summary>
    /// Declared non-nullable with null!, yet the parameterless constructor leaves it null until a
    /// setter or deserializer fills it.
    /// </summary>
    [JsonProperty("serverAddress"), JsonPropertyName("serverAddress")]
    public string ServerAddress { get; set; } = null!;

    [JsonProperty("botToken"), JsonPropertyName("botToken")]
    public string? BotToken { get; set; }

    [JsonProperty("useTokenRotation"), JsonPropertyName("useTokenRotation")]
    public bool UseTokenRotation { get; set; }

    [JsonProperty("clientId"), JsonPropertyName("clientId")]
    public string? ClientId { get; set; }

    [JsonProperty("clientSecret"), JsonPropertyName("clientSecret")]
    public SecretView? ClientSecret { get; set; }
}
