/*
 * Describes a device found by discovery. Only id, type and apiDeviceId are written to JSON, while
 * the API id, instance address, disconnect flag and timestamp stay in memory. Id and Type have
 * protected setters, so outside code sets them only through a constructor.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Utilities.Messages
{
    public class DiscoveredDevice
    {
        /// <summary>
        /// Defaults to the UTC time the object was created unless the six-argument constructor
        /// supplies another value.
        /// </summary>
        [JsonIgnore]
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// The deserializer binds these parameters to Id and Type by matching names without regard
        /// to case, and apiDeviceId is then set through its public setter.
        /// </summary>
        [JsonConstructor]
        public DiscoveredDevice(string id, string type)
        {
            Id = id;
            Type = type;
        }

        public DiscoveredDevice(string id, string type, string apiId, bool isDisconnected)
        {
            Id = id;
            Type = type;
            ApiId = apiId;
            IsDisconnected = isDisconnected;
        }

        public DiscoveredDevice(string id, string type, string apiId, bool isDisconnected, string apiInstanceId, DateTime timestamp)
        {
            Id = id;
            Type = type;
            ApiId = apiId;
            IsDisconnected = isDisconnected;
            // The apiInstanceId argument fills ApiInstanceAddress.
            ApiInstanceAddress = apiInstanceId;
            Timestamp = timestamp;
        }

        [JsonPropertyName("id")]
        [JsonInclude]
        public string Id { get; protected set; } // generally endpointAddress of the device

        [JsonPropertyName("type")]
        [JsonInclude]
        public string Type { get; protected set; }

        [JsonPropertyName("apiDeviceId")]
        [JsonInclude]
        public string ApiDeviceId { get; set; }

        // Extended Addons Attributes
        [JsonIgnore]
        public string ApiId { get; set; }
        [JsonIgnore]
        public string ApiInstanceAddress { get; set; }

        [JsonIgnore]
        public bool IsDisconnected { get; set; }
    }
}
