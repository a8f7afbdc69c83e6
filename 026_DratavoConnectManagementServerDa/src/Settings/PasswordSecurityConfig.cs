using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// The password policy stored as JSON in the Settings row named PasswordSecurityConfig (camelCase keys).
/// </summary>
public class PasswordSecurityConfig
{
    [JsonPropertyName("minimumLength")]
    public int MinimumLength { get; set; }

    [JsonPropertyName("uppercaseRequired")]
    public bool UppercaseRequired { get; set; }

    [JsonPropertyName("lowercaseRequired")]
    public bool LowercaseRequired { get; set; }
}
