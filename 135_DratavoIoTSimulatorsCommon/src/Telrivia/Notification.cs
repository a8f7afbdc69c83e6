/*
 * Describes one event sent to a subscriber: which device and event, when, and of what type. Every
 * field is a nullable string with no default, so a key missing from the JSON leaves null.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.Common.Telrivia
{
	public class Notification
	{
		[JsonPropertyName("event_description")]
		public string? EventDescription { get; set; }
		[JsonPropertyName("subscriber_id")]
		public string? SubscriberId { get; set; }
		[JsonPropertyName("event_id")]
		public string? EventId { get; set; }
		[JsonPropertyName("event_uuid")]
		public string? EventUuid { get; set; }
		[JsonPropertyName("device_id")]
		public string? DeviceId { get; set; }
		/// <summary>
		/// Kept as raw text with no date parsing, so its format is whatever the sender wrote.
		/// </summary>
		[JsonPropertyName("timestamp")]
		public string? Timestamp { get; set; }
		[JsonPropertyName("event_type")]
		public string? EventType { get; set; }
		[JsonPropertyName("device_type")]
		public string? DeviceType { get; set; }
	}
}
