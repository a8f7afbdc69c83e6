/*
 * Captures one printer's reported state for a registry refresh response, keyed by short JSON
 * names. Settings such as dpi, label size, darkness, speed and TCP port are kept as strings, not
 * numbers.
 */
using System.Text.Json.Serialization;

namespace Dratavo.PrintServer.Common.Definitions;

public class PrinterStateSnapshot
{
    [JsonPropertyName("dpi")]
    public required string Dpi { get; set; }

    [JsonPropertyName("w")]
    public required string LabelWidth { get; set; }

    [JsonPropertyName("h")]
    public required string LabelHeight { get; set; }

    [JsonPropertyName("dark")]
    public required string Darkness { get; set; }

    [JsonPropertyName("spd")]
    public required string PrintSpeed { get; set; }

    /// <summary>
    /// ConnectionStatus is the only non-nullable value type here. Because it is required, the key
    /// must appear in the JSON even when its value is false.
    /// </summary>
    [JsonPropertyName("conn")]
    public required bool ConnectionStatus { get; set; }

    /// <summary>
    /// The three timestamps are required but nullable: the JSON must contain each key, but its
    /// value may be null.
    /// </summary>
    [JsonPropertyName("lc")]
    public required DateTime? LastSeenTimeUtc { get; set; }

    [JsonPropertyName("lu")]
    public required DateTime? LastUpdateTimeUtc { get; set; }

    [JsonPropertyName("lcu")]
    public required DateTime? LastConnectionUpdateTimeUtc { get; set; }

    /// <summary>
    /// The empty-string initializers do not spare callers, because required still makes every
    /// object initializer and every deserialized document supply these members.
    /// </summary>
    [JsonPropertyName("sn")]
    public required string SerialNumber { get; set; } = string.Empty;

    [JsonPropertyName("mn")]
    public required string Manufacturer { get; set; } = string.Empty;

    [JsonPropertyName("mdl")]
    public required string Model { get; set; } = string.Empty;

    [JsonPropertyName("addr")]
    public required string Address { get; set; } = string.Empty;

    [JsonPropertyName("tp")]
    public required string TcpPort { get; set; } = string.Empty;

    [JsonPropertyName("pl")]
    public required string PrintLanguage { get; set; } = string.Empty;

    [JsonPropertyName("enc")]
    public required string ActiveEncodingForLabels { get; set; } = string.Empty;

    [JsonPropertyName("loc")]
    public required string Location { get; set; } = string.Empty;

    [JsonPropertyName("mt")]
    public required string MediaType { get; set; } = string.Empty;

    [JsonPropertyName("dev")]
    public required string DeviceName { get; set; } = string.Empty;
}
