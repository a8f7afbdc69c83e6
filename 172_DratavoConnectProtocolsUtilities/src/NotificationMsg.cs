using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Utilities.Messages
{
    /// <summary>
    /// Notification payload; after deserialization the hook lifts the nested event and operation
    /// objects into flat properties.
    /// </summary>
    public class NotificationMsg : IJsonOnDeserialized
    {
        // Properties mapped directly from the message fields, used during serialization and deserialization

        // we use subscriberId to identify the connection not the GUID; previously we sent it, its no issue to keep it
        [JsonPropertyName("event_uuid")]
        public string EventUuid { get; set; }

        [JsonPropertyName("event_id")]
        public string EventId { get; set; }

        [JsonPropertyName("event_type")]
        public string EventType { get; set; }

        [JsonPropertyName("event_description")]
        public string EventDescription { get; set; }

        [JsonPropertyName("subscriber_id")]
        public string SubscriberId { get; set; }

        [JsonPropertyName("device_id")]
        public string DeviceId { get; set; }

        [JsonPropertyName("device_type")]
        public string DeviceType { get; set; }

        [JsonPropertyName("notification_state")]
        public string NotificationState { get; set; }

        [JsonPropertyName("notification_type")]
        public string NotificationType { get; set; }

        [JsonPropertyName("timestamp")]
        public string Timestamp { get; set; }

        // Properties used for easier extraction from and for creating the correct AEP Messages.

        // Used to build the correct response message
        [JsonIgnore]
        public string OperationId { get; set; }

        // should only be "OK" when operation is successful
        [JsonIgnore]
        public string OperationResult { get; set; }

        /// <summary>
        /// Holds only the aepDmOperationResult child of the operation resource, or null when either
        /// is absent.
        /// </summary>
        [JsonIgnore]
        public JsonNode OperationResource { get; set; }

        [JsonIgnore]
        public string OperationMessageId { get; set; }

        /// <summary>
        /// Only stored here; nothing in this class reads it.
        /// </summary>
        [JsonIgnore]
        public string MessageIdOverride { get; set; }

        [JsonIgnore]
        public bool IsError { get; set; }

        // Any extra fields in notifications will be deserialized here
        [JsonExtensionData]
        public Dictionary<string, object> AdditionalData { get; set; }

        // used for ConnectableProtocolAddOn only; to extract the connection value
        [JsonIgnore]
        public string ConnectionStatusPath { get; set; }

        [JsonIgnore]
        public string ConnectionStatusValue { get; set; }

        // Extract some Event info
        private class EventBody
        {
            [JsonPropertyName("eventId")]
            public string EventId { get; set; }

            [JsonPropertyName("eventType")]
            public string EventType { get; set; }

            [JsonPropertyName("eventDateTime")]
            public string EventDateTime { get; set; }

            /// <summary>
            /// Non-nullable, so a missing eventNumber reads as 0.
            /// </summary>
            [JsonPropertyName("eventNumber")]
            public int EventNumber { get; set; }

            [JsonPropertyName("eventText")]
            public string EventText { get; set; }
        }

        // Extract some Operation info
        private class OperationBody
        {
            [JsonPropertyName("operationId")]
            public string OperationId { get; set; }

            [JsonPropertyName("operationResult")]
            public string OperationResult { get; set; }

            [JsonPropertyName("resource")]
            public JsonNode OperationResource { get; set; }

            [JsonPropertyName("operationMessageId")]
            public string OperationMessageId { get; set; }
        }

        // Use hook to extract useful content from the additional message content
        public void OnDeserialized()
        {
            // Extract values from the "event" and "operation" additional properties
            if (AdditionalData != null)
            {
                // Extension data holds unmapped fields as JsonElement by default, so this pattern
                // match succeeds only when the serializer is configured to produce JsonNode
                // values.
                if (AdditionalData.TryGetValue("event", out object eventObj) && eventObj is JsonNode eventJsonNode)
                {
                    // A JSON null under "event" makes this return null, and the assignments below
                    // would then throw.
                    EventBody eventNotification = JsonSerializer.Deserialize<EventBody>(eventJsonNode);
                    EventId = eventNotification.EventId;
                    EventType = eventNotification.EventType;
                    // Event values overwrite the top-level event_id, event_type, timestamp and
                    // event_description read from the same message.
                    Timestamp = eventNotification.EventDateTime;
                    EventDescription = eventNotification.EventText;
                }

                // Runs after the event block, so when both are present the operation result wins
                // for EventId.
                if (AdditionalData.TryGetValue("operation", out object operationObj) && operationObj is JsonNode operationJsonNode)
                {
                    OperationBody operationNotification = JsonSerializer.Deserialize<OperationBody>(operationJsonNode);
                    OperationId = operationNotification.OperationId;
                    // Determine if the operation was successful or not. 
                    OperationResult = EventId = operationNotification.OperationResult;
                    // Indexing a non-object resource node throws, so the resource must be a JSON
                    // object or null.
                    OperationResource = operationNotification.OperationResource?["aepDmOperationResult"];
                    OperationMessageId = operationNotification.OperationMessageId;
                }
            }
        }
    }
}
