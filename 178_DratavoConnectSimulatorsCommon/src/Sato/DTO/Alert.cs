using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato.DTO;
/// <summary>
/// Required(AllowEmptyStrings = true) rejects only null under DataAnnotations validation, and on
/// the value-type timestamp it never fails; System.Text.Json itself does not enforce these
/// attributes.
/// </summary>
public class Alert
{
    /// <summary>
    /// Unique event id (uuid v4)
    /// </summary>
    [JsonPropertyName("event_uuid")]
    [Required(AllowEmptyStrings = true)]
    public string uuid { get; set; }

    /// <summary>
    /// Event description
    /// </summary>
    [JsonPropertyName("event_description")]
    public string description { get; set; }

    /// <summary>
    /// Event type
    /// </summary>
    [JsonPropertyName("event_type")]
    public string eventType { get; set; }

    /// <summary>
    /// TELRIVIA WT Subscriber ID
    /// </summary>
    [JsonPropertyName("subscriber_id")]
    [Required(AllowEmptyStrings = true)]
    public string subscriberId { get; set; }

    /// <summary>
    /// Device ID
    /// </summary>
    [JsonPropertyName("device_id")]
    public string? deviceId { get; set; }

    /// <summary>
    /// Device type
    /// </summary>
    [JsonPropertyName("device_type")]
    public string? deviceType { get; set; }

    /// <summary>
    /// Time the event has occurred
    /// </summary>
    [JsonPropertyName("timestamp")]
    [Required(AllowEmptyStrings = true)]
    public DateTimeOffset timestamp { get; set; }

    /// <summary>
    /// The null-forgiving operator hides a null result: JSON text "null" yields null here rather
    /// than an exception.
    /// </summary>
    public static Alert FromJson(string data) => JsonSerializer.Deserialize<Alert>(data, SerializerSettings.Settings)!;
    public string ToJson() => JsonSerializer.Serialize<Alert>(this, SerializerSettings.Settings);
}
