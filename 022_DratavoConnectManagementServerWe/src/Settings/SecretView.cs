/*
 * Passes secrets through JSON: Secret carries text, and SecretPresent tells the client whether a
 * secret is stored.
 */
using System.Text.Json.Serialization;

using Newtonsoft.Json;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

public class SecretView
{
    /// <summary>
    /// Both attributes make their serializer build the object through this constructor when reading
    /// JSON.
    /// </summary>
    [Newtonsoft.Json.JsonConstructor]
    [System.Text.Json.Serialization.JsonConstructor]
    public SecretView()
    {
    }

    public SecretView(string secret)
    {
        // The secret text is not kept; only whether it is non-null and non-empty.
        Secret = null;
        SecretPresent = !string.IsNullOrEmpty(secret);
    }

    [JsonProperty("secret")]
    [JsonPropertyName("secret")]
    public string Secret { get; set; }

    [JsonProperty("secretPresent")]
    [JsonPropertyName("secretPresent")]
    public bool SecretPresent { get; set; }
}
