using Newtonsoft.Json;

namespace Dratavo.IoT.Protocols.Utilities.Messages
{
    /// <summary>
    /// NotificationMsg - POCO class for holding the notification information corresponding to each subscribers.
    /// </summary>
    public class NotificationMsg
    {
        /// <summary>
        ///  Event UUID - Tells which event has happened.
        /// </summary>
        [JsonProperty("event_uuid")]
        public string EventUuid { get; set; }

        /// <summary>
        /// Event Identifier - e.g. Telemetry, Attribute etc.
        /// </summary>
        [JsonProperty("event_id")]
        public string EventId { get; set; }

        /// <summary>
        /// Event Type - e.g. Sent, Received etc.
        /// </summary>
        [JsonProperty("event_type")]
        public string EventType { get; set; }

        /// <summary>
        /// Event Description - extra information about event type.
        /// </summary>
        [JsonProperty("event_description")]
        public string EventDescription { get; set; }

        /// <summary>
        /// Subscriber Id - To which subscriber associated with.
        /// </summary>
        [JsonProperty("subscriber_id")]
        public string SubscriberId { get; set; }

        /// <summary>
        /// Device Id.
        /// </summary>
        [JsonProperty("device_id")]
        public string DeviceId { get; set; }

        /// <summary>
        /// Device Type.
        /// </summary>
        [JsonProperty("device_type")]
        public string DeviceType { get; set; }

        /// <summary>
        /// Timestamp.
        /// </summary>
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }
    }
}
