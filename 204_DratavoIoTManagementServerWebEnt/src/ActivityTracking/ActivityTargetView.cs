/*
 * Carries one target of a tracked activity as a serializable mirror of IActivityTarget, with
 * matching Newtonsoft and System.Text.Json names. It is filled either by a serializer through the
 * empty constructor or from an IActivityTarget through the copying constructor.
 */
using System;
using System.Text.Json.Serialization;
using ActivityTargetTypes = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ActivityTargetTypes;
using ExternalObjectTypes = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ExternalObjectTypes;
using IActivityTarget = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.IActivityTarget;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace Dratavo.IoT.ManagementServer.WebEntities.ActivityTracking
{
    /// <summary>
    /// Implements IActivityTarget, so a view can be used wherever the interface is accepted.
    /// </summary>
    public class ActivityTargetView : IActivityTarget
    {
        [JsonProperty("activityId")]
        [JsonPropertyName("activityId")]
        public Guid ActivityId { get; set; }

        /// <summary>
        /// The target's own int id. ActivityArtefactView and ActivityExecutionView hold an int?
        /// under activityTargetId.
        /// </summary>
        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        [JsonPropertyName("type")]
        public ActivityTargetTypes Type { get; set; }

        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("externalIdText")]
        [JsonPropertyName("externalIdText")]
        public string ExternalIdText { get; set; }

        [JsonProperty("externalId")]
        [JsonPropertyName("externalId")]
        public long? ExternalId { get; set; }

        [JsonProperty("externalType")]
        [JsonPropertyName("externalType")]
        public ExternalObjectTypes ExternalType { get; set; }

        /// <summary>
        /// Targets carry total, in-progress, succeeded and failed execution counters, but not the
        /// skipped and interrupted execution counters that ActivityActionView has. Nothing here
        /// checks that the parts sum to the total.
        /// </summary>
        [JsonProperty("activityExecutionsCount")]
        [JsonPropertyName("activityExecutionsCount")]
        public int ActivityExecutionsCount { get; set; }

        [JsonProperty("activityExecutionsInProgressCount")]
        [JsonPropertyName("activityExecutionsInProgressCount")]
        public int ActivityExecutionsInProgressCount { get; set; }

        [JsonProperty("activityExecutionsSucceededCount")]
        [JsonPropertyName("activityExecutionsSucceededCount")]
        public int ActivityExecutionsSucceededCount { get; set; }

        [JsonProperty("activityExecutionsFailedCount")]
        [JsonPropertyName("activityExecutionsFailedCount")]
        public int ActivityExecutionsFailedCount { get; set; }

        /// <summary>
        /// Artefact counter taken as given, with no range check.
        /// </summary>
        [JsonProperty("activityArtefactsCount")]
        [JsonPropertyName("activityArtefactsCount")]
        public int ActivityArtefactsCount { get; set; }

        /// <summary>
        /// Used by serializers; properties missing from the JSON keep their defaults.
        /// </summary>
        public ActivityTargetView()
        {
        }

        /// <summary>
        /// Copies all twelve properties one to one, and a null source throws at the first read. The
        /// values are value types or strings, so the view does not change when the source's
        /// properties are reassigned afterwards.
        /// </summary>
        public ActivityTargetView(IActivityTarget source)
        {
            this.ActivityId = source.ActivityId;
            this.Id = source.Id;
            this.Type = source.Type;
            this.Name = source.Name;
            this.ExternalIdText = source.ExternalIdText;
            this.ExternalId = source.ExternalId;
            this.ExternalType = source.ExternalType;
            this.ActivityExecutionsCount = source.ActivityExecutionsCount;
            this.ActivityExecutionsInProgressCount = source.ActivityExecutionsInProgressCount;
            this.ActivityExecutionsSucceededCount = source.ActivityExecutionsSucceededCount;
            this.ActivityExecutionsFailedCount = source.ActivityExecutionsFailedCount;
            this.ActivityArtefactsCount = source.ActivityArtefactsCount;
        }
    }
}
