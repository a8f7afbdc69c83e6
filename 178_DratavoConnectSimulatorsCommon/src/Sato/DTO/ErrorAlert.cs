/*
 * Extends Alert with an event type that defaults to "ERROR" and an event id, read and written
 * under snake_case keys.
 */
namespace Dratavo.Connect.Simulators.Common.Sato.DTO;

using System.Text.Json.Serialization;

using System.Text.Json;

public class ErrorAlert : Alert
{
    [JsonPropertyName("event_type")]
    public string eventType { get; set; } = "ERROR";

    [JsonPropertyName("event_id")]
    public string EventId { get; set; }

    public static ErrorAlert FromJson(string data) => JsonSerializer.Deserialize<ErrorAlert>(data, SerializerSettings.Settings);
	public string ToJson() => JsonSerializer.Serialize(this, SerializerSettings.Settings);
}
