using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato;

/// <summary>
/// Represents the subscriber information.
/// </summary>
public class Subscriber
{
    /// <summary>
    /// Both fields are nullable with no default, so they stay null unless the JSON supplies them.
    /// </summary>
    [JsonPropertyName("access_token")]
    public string? AccessToken { get; set; }

    [JsonPropertyName("callback_url")]
    public string? CallbackUrl { get; set; }
}

/// <summary>
/// Every nested object starts as a new instance, so a fresh Status serializes with all sections
/// present and callers can set flags without null checks.
/// </summary>
public class Status
{
    [JsonPropertyName("batteryStatus")]
    public BatteryStatus BatteryStatus { get; set; } = new();

    [JsonPropertyName("notice")]
    public Notice Notice { get; set; } = new();

    [JsonPropertyName("warning")]
    public Warning Warning { get; set; } = new();

    [JsonPropertyName("interface")]
    public Interface Interface { get; set; } = new();

    [JsonPropertyName("errors")]
    public Errors Errors { get; set; } = new();
}

public class WirelessLAN
{
    /// <summary>
    /// Wire names mix PascalCase ("Channel", "Link_Speed") with lowercase; keep each attribute
    /// exactly as written.
    /// </summary>
    [JsonPropertyName("Channel")]
    public int Channel { get; set; }

    [JsonPropertyName("State")]
    public string State { get; set; } = "Unknown";

    [JsonPropertyName("bssid")]
    public string Bssid { get; set; } = "00:00:00:00:00:00";

    [JsonPropertyName("rssi")]
    public int Rssi { get; set; }

    [JsonPropertyName("ssid")]
    public string Ssid { get; set; } = "Unknown";

    [JsonPropertyName("Link_Speed")]
    public int LinkSpeed { get; set; }

    [JsonPropertyName("Frequency")]
    public int Frequency { get; set; }

    [JsonPropertyName("mode")]
    public string Mode { get; set; } = "Unknown";
}
