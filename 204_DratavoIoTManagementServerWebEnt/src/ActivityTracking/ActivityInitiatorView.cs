/*
 * Carries the initiator of a tracked activity as a serializable mirror of IActivityInitiator, with
 * matching Newtonsoft and System.Text.Json names. It is built empty by a serializer or copied from
 * an IActivityInitiator.
 */
using System;
using System.Text.Json.Serialization;
using ActivityInitiatorTypes = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ActivityInitiatorTypes;
using ExternalObjectTypes = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ExternalObjectTypes;
using IActivityInitiator = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.IActivityInitiator;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace Dratavo.IoT.ManagementServer.WebEntities.ActivityTracking
{
    /// <summary>
    /// Unlike the other views, it has no Id property of its own. ActivityId is its only key.
    /// </summary>
    public class ActivityInitiatorView : IActivityInitiator
    {
        [JsonProperty("activityId")]
        [JsonPropertyName("activityId")]
        public Guid ActivityId { get; set; }

        [JsonProperty("type")]
        [JsonPropertyName("type")]
        public ActivityInitiatorTypes Type { get; set; }

        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("externalIdText")]
        [JsonPropertyName("externalIdText")]
        public string ExternalIdText { get; set; }

        /// <summary>
        /// Nullable numeric external id that serializes as JSON null when absent. ExternalIdText is
        /// kept separately.
        /// </summary>
        [JsonProperty("externalId")]
        [JsonPropertyName("externalId")]
        public long? ExternalId { get; set; }

        [JsonProperty("externalType")]
        [JsonPropertyName("externalType")]
        public ExternalObjectTypes ExternalType { get; set; }

        public ActivityInitiatorView()
        {
        }

        /// <summary>
        /// Copies the six properties one to one, and a null source throws NullReferenceException.
        /// </summary>
        public ActivityInitiatorView(IActivityInitiator source)
        {
            this.ActivityId = source.ActivityId;
            this.Type = source.Type;
            this.Name = source.Name;
            this.ExternalIdText = source.ExternalIdText;
            this.ExternalId = source.ExternalId;
            this.ExternalType = source.ExternalType;
        }
    }
}
