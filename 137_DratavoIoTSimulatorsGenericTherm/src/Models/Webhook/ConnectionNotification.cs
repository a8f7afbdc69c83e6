/*
 * Webhook payload for a device connection event, with all values fixed at construction.
 * Subscriber, device id and device type serialize at the top level. The event fields are hidden
 * with JsonIgnore and are emitted only together, through EventBody, as one nested "event" object.
 */
using System.Text.Json.Serialization;

namespace Dratavo.IoT.Simulators.GenericThermal.Models.Webhook
{
    public class ConnectionNotification
    {
        [JsonPropertyName("subscriber_id")]
        public string SubscriberId { get; }

        [JsonPropertyName("device_id")]
        public string DeviceId { get; }

        [JsonPropertyName("device_type")]
        public string DeviceType { get; }

        [JsonPropertyName("event")]
        public object EventBody => new { EventId, EventType, EventDateTime, EventNumber, EventText };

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

        public ConnectionNotification(string subscriberId, string deviceId, string deviceType, string eventId, string eventType, string eventDateTime)
        {
            SubscriberId = subscriberId;
            DeviceId = deviceId;
            DeviceType = deviceType;
            EventId = eventId;
            EventType = eventType;
            EventDateTime = eventDateTime;
            // EventText gets the same value as eventId. EventNumber is not assigned here and stays
            // 0.
            EventText = eventId;
        }
    }
}
