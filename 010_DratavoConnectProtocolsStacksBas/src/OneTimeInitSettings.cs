/*
 * JSON settings holding one optional name override, null when absent.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Stacks.Base;

public class OneTimeInitSettings
{
    [JsonPropertyName("overridePaName")]
    public string? OverridePaName { get; set; }
}
