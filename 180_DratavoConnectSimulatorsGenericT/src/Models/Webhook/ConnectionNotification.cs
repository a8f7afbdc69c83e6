/*
 * Immutable connection event payload. It serializes to a JSON object with subscriber, device and
 * device type at the top level, and with the event fields nested under an "event" object.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.GenericThermal.Models.Webhook
{
    public class ConnectionNotification
    {
        public ConnectionNotification(
            string subscriberId,
            string deviceId,
            string deviceType,
            string eventId,
            string eventType,
            string eventDateTime)
        {
            SubscriberId = subscriberId;
            DeviceId = deviceId;
            DeviceType = deviceType;
            EventId = eventId;
            EventType = eventType;
            EventDateTime = eventDateTime;
            // The event id doubles as the event text, so event_id and event_text serialize with
            // the same value.
            EventText = eventId;
        }

        [JsonPropertyName("subscriber_id")]
        public string SubscriberId { get; }

        [JsonPropertyName("device_id")]
        public string DeviceId { get; }

        [JsonPropertyName("device_type")]
        public string DeviceType { get; }

        [JsonPropertyName("event")]
        public object EventBody
        {
            // A new anonymous object is built on every read. It carries the JsonIgnore'd
            // properties under snake_case names, so they appear only inside the nested event
            // object and never at the top level.
            get => new
            {
                event_id = EventId,
                event_type = EventType,
                event_datetime = EventDateTime,
                event_num = EventNumber,
                event_text = EventText,
            };
        }

        [JsonIgnore]
        public string EventId { get; }

        [JsonIgnore]
        public string EventType { get; }

        [JsonIgnore]
        public string EventDateTime { get; }

        [JsonIgnore]
        public int EventNumber { get; }

        [JsonIgnore]
        public string EventText { get; }
    }
}
