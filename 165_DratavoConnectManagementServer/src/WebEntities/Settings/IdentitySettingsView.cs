using System.Text.Json.Serialization;

using Newtonsoft.Json;

using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

/// <summary>
/// The Dratavo Identity provider settings as the settings endpoints read and return them; the client
/// secret is reduced to a presence flag.
/// </summary>
public class IdentitySettingsView
{
    [Newtonsoft.Json.JsonConstructor]
    [System.Text.Json.Serialization.JsonConstructor]
    public IdentitySettingsView()
    {
    }

    public IdentitySettingsView(IdentitySettings identitySettings)
    {
        Enabled = identitySettings.Enabled;
        IdentityUri = identitySettings.IdentityUri;
        ClientId = identitySettings.ClientId;
        ClientSecret = new SecretView(identitySettings.ClientSecret);
    }

    [JsonProperty("enabled")]
    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("identityUri")]
    [JsonPropertyName("identityUri")]
    public string IdentityUri { get; set; }

    [JsonProperty("clientId")]
    [JsonPropertyName("clientId")]
    public string ClientId { get; set; }

    [JsonProperty("clientSecret")]
    [JsonPropertyName("clientSecret")]
    public SecretView ClientSecret { get; set; }
}
