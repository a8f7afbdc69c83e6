/*
 * Carries one action of a tracked activity across the web boundary as a flat record that mirrors
 * IActivityAction. Each property has both a Newtonsoft JsonProperty and a System.Text.Json
 * JsonPropertyName attribute with the same camelCase key, so either serializer reads and writes
 * identical JSON. An instance is created in one of two ways: a serializer builds it empty and then
 * assigns properties, or the copying constructor fills it from any IActivityAction implementation.
 */
using System;
using System.Text.Json.Serialization;
using ActivityActionTypes = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ActivityActionTypes;
using ActivityTrackingProgressState = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ActivityTrackingProgressState;
using ActivityTrackingResultState = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ActivityTrackingResultState;
using ExternalObjectTypes = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ExternalObjectTypes;
using IActivityAction = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.IActivityAction;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace Dratavo.IoT.ManagementServer.WebEntities.ActivityTracking
{
    /// <summary>
    /// Because the view implements IActivityAction itself, it can be passed anywhere the interface
    /// is accepted, including back into this class's own copying constructor.
    /// </summary>
    public class ActivityActionView : IActivityAction
    {
        /// <summary>
        /// Guid of the owning activity. The artefact, execution and target views carry a Guid under
        /// the same activityId key.
        /// </summary>
        [JsonProperty("activityId")]
        [JsonPropertyName("activityId")]
        public Guid ActivityId { get; set; }

        /// <summary>
        /// The action's own integer id. The artefact and execution views hold an int? under
        /// activityActionId, which has the same underlying type.
        /// </summary>
        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        [JsonPropertyName("type")]
        public ActivityActionTypes Type { get; set; }

        [JsonProperty("name")]
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonProperty("externalIdText")]
        [JsonPropertyName("externalIdText")]
        public string ExternalIdText { get; set; }

        /// <summary>
        /// Nullable, so it serializes as JSON null when unset. ExternalIdText is a separate string,
        /// and nothing here keeps the two values in step.
        /// </summary>
        [JsonProperty("externalId")]
        [JsonPropertyName("externalId")]
        public long? ExternalId { get; set; }

        [JsonProperty("externalType")]
        [JsonPropertyName("externalType")]
        public ExternalObjectTypes ExternalType { get; set; }

        /// <summary>
        /// Both StartTime and EndTime are nullable here, unlike ActivityExecutionView and
        /// ActivityView, where StartTime is a plain DateTimeOffset. A null StartTime round-trips as
        /// JSON null instead of a default timestamp.
        /// </summary>
        [JsonProperty("startTime")]
        [JsonPropertyName("startTime")]
        public DateTimeOffset? StartTime { get; set; }

        [JsonProperty("endTime")]
        [JsonPropertyName("endTime")]
        public DateTimeOffset? EndTime { get; set; }

        [JsonProperty("progressState")]
        [JsonPropertyName("progressState")]
        public ActivityTrackingProgressState ProgressState { get; set; }

        [JsonProperty("resultState")]
        [JsonPropertyName("resultState")]
        public ActivityTrackingResultState ResultState { get; set; }

        [JsonProperty("resultStateDescription")]
        [JsonPropertyName("resultStateDescription")]
        public string ResultStateDescription { get; set; }

        /// <summary>
        /// The counters are plain ints taken as given. No code here checks that the succeeded,
        /// failed, skipped and interrupted counts add up to a total or stay non-negative.
        /// </summary>
        [JsonProperty("activityTargetsCount")]
        [JsonPropertyName("activityTargetsCount")]
        public int ActivityTargetsCount { get; set; }

        [JsonProperty("activityTargetsSucceededCount")]
        [JsonPropertyName("activityTargetsSucceededCount")]
        public int ActivityTargetsSucceededCount { get; set; }

        [JsonProperty("activityTargetsFailedCount")]
        [JsonPropertyName("activityTargetsFailedCount")]
        public int ActivityTargetsFailedCount { get; set; }

        [JsonProperty("activityTargetsSkippedCount")]
        [JsonPropertyName("activityTargetsSkippedCount")]
        public int ActivityTargetsSkippedCount { get; set; }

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

        [JsonProperty("activityExecutionsSkippedCount")]
        [JsonPropertyName("activityExecutionsSkippedCount")]
        public int ActivityExecutionsSkippedCount { get; set; }

        [JsonProperty("activityArtefactsCount")]
        [JsonPropertyName("activityArtefactsCount")]
        public int ActivityArtefactsCount { get; set; }

        [JsonProperty("activityTargetsInterruptedCount")]
        [JsonPropertyName("activityTargetsInterruptedCount")]
        public int ActivityTargetsInterruptedCount { get; set; }

        [JsonProperty("activityExecutionsInterruptedCount")]
        [JsonPropertyName("activityExecutionsInterruptedCount")]
        public int ActivityExecutionsInterruptedCount { get; set; }

        /// <summary>
        /// Serializers use this parameterless constructor to create the object before they assign
        /// properties. Any property missing from the JSON keeps its default: null, zero, or the
        /// enum's zero value.
        /// </summary>
        public ActivityActionView()
        {
        }

        /// <summary>
        /// Copies every interface property one to one, and a null source throws
        /// NullReferenceException at the first read. All properties are value types or immutable
        /// strings, so reassigning the source's properties later does not change this view.
        /// </summary>
        public ActivityActionView(IActivityAction source)
        {
            this.ActivityId = source.ActivityId;
            this.Id = source.Id;
            this.Type = source.Type;
            this.Name = source.Name;
            this.ExternalIdText = source.ExternalIdText;
            this.ExternalId = source.ExternalId;
            this.ExternalType = source.ExternalType;
            this.StartTime = source.StartTime;
            this.EndTime = source.EndTime;
            this.ProgressState = source.ProgressState;
            this.ResultState = source.ResultState;
            this.ResultStateDescription = source.ResultStateDescription;
            this.ActivityTargetsCount = source.ActivityTargetsCount;
            this.ActivityTargetsSucceededCount = source.ActivityTargetsSucceededCount;
            this.ActivityTargetsFailedCount = source.ActivityTargetsFailedCount;
            this.ActivityTargetsSkippedCount = source.ActivityTargetsSkippedCount;
            this.ActivityExecutionsCount = source.ActivityExecutionsCount;
            this.ActivityExecutionsInProgressCount = source.ActivityExecutionsInProgressCount;
            this.ActivityExecutionsSucceededCount = source.ActivityExecutionsSucceededCount;
            this.ActivityExecutionsFailedCount = source.ActivityExecutionsFailedCount;
            this.ActivityExecutionsSkippedCount = source.ActivityExecutionsSkippedCount;
            this.ActivityArtefactsCount = source.ActivityArtefactsCount;
            // When a member is added to IActivityAction, the compiler forces a matching property
            // on this class, but not an assignment here. A missing copy line leaves that property
            // at its default without any error.
            this.ActivityTargetsInterruptedCount = source.ActivityTargetsInterruptedCount;
            this.ActivityExecutionsInterruptedCount = source.ActivityExecutionsInterruptedCount;
        }
    }
}
