/*
 * Exposes an activity artefact as a JSON-ready object mirroring IActivityArtefact, with matching
 * Newtonsoft.Json and System.Text.Json names on each property. It is created empty for
 * deserialization, or built from any IActivityArtefact through the copying constructor, which
 * snapshots the source's values once.
 */
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.ActivityTracking
{
    /// <summary>
    /// Represents an artefact of an activity.
    /// </summary>
    public class ActivityArtefactView : IActivityArtefact
    {
        /// <inheritdoc />
        [JsonProperty("activityId")]
        [JsonPropertyName("activityId")]
        public Guid ActivityId { get; set; }

        /// <inheritdoc />
        [JsonProperty("activityActionId")]
        [JsonPropertyName("activityActionId")]
        public int? ActivityActionId { get; set; }

        /// <inheritdoc />
        [JsonProperty("activityTargetId")]
        [JsonPropertyName("activityTargetId")]
        public int? ActivityTargetId { get; set; }

        /// <inheritdoc />
        [JsonProperty("activityExecutionId")]
        [JsonPropertyName("activityExecutionId")]
        public int? ActivityExecutionId { get; set; }

        /// <inheritdoc />
        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        /// <inheritdoc />
        [JsonProperty("type")]
        [JsonPropertyName("type")]
        public ActivityArtefactTypes Type { get; set; }

        /// <inheritdoc />
        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        /// <inheritdoc />
        [JsonProperty("externalIdText")]
        [JsonPropertyName("externalIdText")]
        public string? ExternalIdText { get; set; }

        /// <inheritdoc />
        [JsonProperty("externalId")]
        [JsonPropertyName("externalId")]
        public long? ExternalId { get; set; }

        /// <inheritdoc />
        [JsonProperty("externalType")]
        [JsonPropertyName("externalType")]
        public ExternalObjectTypes ExternalType { get; set; }

        /// <inheritdoc />
        [JsonProperty("time")]
        [JsonPropertyName("time")]
        public DateTimeOffset? Time { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityArtefactView"/> class.
        /// </summary>
        public ActivityArtefactView()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityArtefactView"/> class from a source.
        /// </summary>
        public ActivityArtefactView(IActivityArtefact source)
        {
            // A null source throws NullReferenceException here, before any assignment. Each
            // interface member needs its own copy line, and one that is left out would be
            // serialized with its default value.
            ActivityId = source.ActivityId;
            // The action, target and execution ids are nullable and copied as they are, so an
            // artefact can carry any combination of them, including none; nothing here checks them
            // against ActivityId or against each other.
            ActivityActionId = source.ActivityActionId;
            ActivityTargetId = source.ActivityTargetId;
            ActivityExecutionId = source.ActivityExecutionId;
            Id = source.Id;
            Type = source.Type;
            Name = source.Name;
            ExternalIdText = source.ExternalIdText;
            ExternalId = source.ExternalId;
            ExternalType = source.ExternalType;
            // Time stays null when the source has none, rather than being replaced by a current
            // time.
            Time = source.Time;
        }
    }
}
