using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato;

/// <summary>
/// Represents a USB device.
/// </summary>
public class Usb
{
    /// <summary>
    /// Nullable, but defaults to "Not Connected", so it is null only when set or deserialized that
    /// way.
    /// </summary>
    [JsonPropertyName("device")]
    public string? Device { get; set; } = "Not Connected";
}
