/*
 * Event notification sent for a subscriber, with every field a string under a snake_case key and
 * null unless assigned.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.Sato

{
    public class Notification
    {
        [JsonPropertyName("event_description")]
        public string EventDescription { get; set; }

        /// <summary>
        /// Uses the same subscriber id key as ChannelSubscriberResponseBody, which links an event
        /// to its subscription reply.
        /// </summary>
        [JsonPropertyName("subscriber_id")]
        public string SubscriberId { get; set; }

        [JsonPropertyName("event_id")]
        public string EventId { get; set; }

        [JsonPropertyName("event_uuid")]
        public string EventUuid { get; set; }

        [JsonPropertyName("device_id")]
        public string DeviceId { get; set; }

        /// <summary>
        /// Kept as a string and never parsed here, so its format is whatever the sender writes.
        /// </summary>
        [JsonPropertyName("timestamp")]
        public string Timestamp { get; set; }

        [JsonPropertyName("event_type")]
        public string EventType { get; set; }

        [JsonPropertyName("device_type")]
        public string DeviceType { get; set; }
    }
}
