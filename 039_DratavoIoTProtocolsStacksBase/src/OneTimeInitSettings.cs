using System.Text.Json.Serialization;

namespace Dratavo.IoT.Protocols.Stacks.Base;

/// <summary>
/// Settings applied once when the server restarts; a null override keeps the name the management
/// server passes.
/// </summary>
public class OneTimeInitSettings
{
    // Set this to PA name to override PA name passed by the management server on restart server
    [JsonPropertyName("overridePaName")]
    public string? OverridePaName { get; set; }
}
