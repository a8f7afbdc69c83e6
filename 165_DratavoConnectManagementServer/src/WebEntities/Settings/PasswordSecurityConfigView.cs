using System.Text.Json.Serialization;

using Newtonsoft.Json;

using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

/// <summary>
/// Password rules sent to and read from the web interface, with camelCase JSON names for both
/// serializers.
/// </summary>
public class PasswordSecurityConfigView
{
    public PasswordSecurityConfigView()
    {
    }

    /// <summary>
    /// Copies the three rules from the stored configuration.
    /// </summary>
    public PasswordSecurityConfigView(PasswordSecurityConfig passwordSecurityConfig)
    {
        MinimumLength = passwordSecurityConfig.MinimumLength;
        UppercaseRequired = passwordSecurityConfig.UppercaseRequired;
        LowercaseRequired = passwordSecurityConfig.LowercaseRequired;
    }

    [JsonProperty("minimumLength")]
    [JsonPropertyName("minimumLength")]
    public int MinimumLength { get; set; }

    [JsonProperty("uppercaseRequired")]
    [JsonPropertyName("uppercaseRequired")]
    public bool UppercaseRequired { get; set; }

    [JsonProperty("lowercaseRequired")]
    [JsonPropertyName("lowercaseRequired")]
    public bool LowercaseRequired { get; set; }
}
