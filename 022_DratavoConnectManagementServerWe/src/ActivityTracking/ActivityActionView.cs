/*
 * Exposes an activity action as a JSON-ready object that mirrors every member of IActivityAction.
 * Each property carries both a Newtonsoft.Json and a System.Text.Json name attribute with the same
 * camelCase name, so the wire format is the same whichever serializer the host uses. Instances are
 * either created empty and filled by a deserializer or by setters, or built from any
 * IActivityAction through the copying constructor, which takes a one-time snapshot of the source's
 * values.
 */
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.WebEntities.ActivityTracking
{
    /// <summary>
    /// Represents the action of an activity.
    /// </summary>
    public class ActivityActionView : IActivityAction
    {
        /// <inheritdoc />
        [JsonProperty("activityId")]
        [JsonPropertyName("activityId")]
        public Guid ActivityId { get; set; }

        /// <inheritdoc />
        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        /// <inheritdoc />
        [JsonProperty("type")]
        [JsonPropertyName("type")]
        public ActivityActionTypes Type { get; set; }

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
        [JsonProperty("startTime")]
        [JsonPropertyName("startTime")]
        public DateTimeOffset? StartTime { get; set; }

        /// <inheritdoc />
        [JsonProperty("endTime")]
        [JsonPropertyName("endTime")]
        public DateTimeOffset? EndTime { get; set; }

        /// <inheritdoc />
        [JsonProperty("progressState")]
        [JsonPropertyName("progressState")]
        public ActivityTrackingProgressState ProgressState { get; set; }

        /// <inheritdoc />
        [JsonProperty("resultState")]
        [JsonPropertyName("resultState")]
        public ActivityTrackingResultState ResultState { get; set; }

        /// <inheritdoc />
        [JsonProperty("resultStateDescription")]
        [JsonPropertyName("resultStateDescription")]
        public string? ResultStateDescription { get; set; }

        /// <inheritdoc />
        [JsonProperty("activityTargetsCount")]
        [JsonPropertyName("activityTargetsCount")]
        public int ActivityTargetsCount { get; set; }

        /// <inheritdoc />
        [JsonProperty("activityTargetsSucceededCount")]
        [JsonPropertyName("activityTargetsSucceededCount")]
        public int ActivityTargetsSucceededCount { get; set; }

        /// <inheritdoc />
        [JsonProperty("activityTargetsFailedCount")]
        [JsonPropertyName("activityTargetsFailedCount")]
        public int ActivityTargetsFailedCount { get; set; }

        /// <inheritdoc />
        [JsonProperty("activityTargetsSkippedCount")]
        [JsonPropertyName("activityTargetsSkippedCount")]
        public int ActivityTargetsSkippedCount { get; set; }

        /// <inheritdoc />
        [JsonProperty("activityExecutionsCount")]
        [JsonPropertyName("activityExecutionsCount")]
        public int ActivityExecutionsCount { get; set; }

        /// <inheritdoc />
        [JsonProperty("activityExecutionsInProgressCount")]
        [JsonPropertyName("activityExecutionsInProgressCount")]
        public int ActivityExecutionsInProgressCount { get; set; }

        /// <inheritdoc />
        [JsonProperty("activityExecutionsSucceededCount")]
        [JsonPropertyName("activityExecutionsSucceededCount")]
        public int ActivityExecutionsSucceededCount { get; set; }

        /// <inheritdoc />
        [JsonProperty("activityExecutionsFailedCount")]
        [JsonPropertyName("activityExecutionsFailedCount")]
        public int ActivityExecutionsFailedCount { get; set; }

        /// <inheritdoc />
        [JsonProperty("activityExecutionsSkippedCount")]
        [JsonPropertyName("activityExecutionsSkippedCount")]
        public int ActivityExecutionsSkippedCount { get; set; }

        /// <inheritdoc />
        [JsonProperty("activityArtefactsCount")]
        [JsonPropertyName("activityArtefactsCount")]
        public int ActivityArtefactsCount { get; set; }

        /// <inheritdoc />
        [JsonProperty("activityTargetsInterruptedCount")]
        [JsonPropertyName("activityTargetsInterruptedCount")]
        public int ActivityTargetsInterruptedCount { get; set; }

        /// <inheritdoc />
        [JsonProperty("activityExecutionsInterruptedCount")]
        [JsonPropertyName("activityExecutionsInterruptedCount")]
        public int ActivityExecutionsInterruptedCount { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityActionView"/> class.
        /// </summary>
        public ActivityActionView()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityActionView"/> class from a source.
        /// </summary>
        public ActivityActionView(IActivityAction source)
        {
            // A null source throws NullReferenceException on this first read, before any property
            // is set. Each interface member needs its own copy line; adding a member to
            // IActivityAction forces a new property here through the interface, but nothing forces
            // a matching assignment, and a forgotten one would be serialized with its default
            // value.
            ActivityId = source.ActivityId;
            Id = source.Id;
            Type = source.Type;
            // Strings are copied as they are, null included; no empty-string or trimming
            // normalization happens here.
            Name = source.Name;
            ExternalIdText = source.ExternalIdText;
            // ExternalIdText and ExternalId are copied independently, and neither is derived from
            // the other, so a source may supply one, both or neither.
            ExternalId = source.ExternalId;
            ExternalType = source.ExternalType;
            // No check orders the two times, so an EndTime before StartTime, or one set without
            // the other, passes through unchanged.
            StartTime = source.StartTime;
            EndTime = source.EndTime;
            ProgressState = source.ProgressState;
            // Enum values are copied as-is; whether they appear in JSON as numbers or names
            // depends on the serializer's configured converters, not on this class.
            ResultState = source.ResultState;
            ResultStateDescription = source.ResultStateDescription;
            // Counters are copied without any consistency check: a source with 10 targets, 6
            // succeeded, 2 failed and 1 skipped is passed on as exactly those four numbers, and
            // nothing here derives a missing count or requires the parts to add up.
            ActivityTargetsCount = source.ActivityTargetsCount;
            ActivityTargetsSucceededCount = source.ActivityTargetsSucceededCount;
            ActivityTargetsFailedCount = source.ActivityTargetsFailedCount;
            ActivityTargetsSkippedCount = source.ActivityTargetsSkippedCount;
            // The execution counters, including the in-progress count, follow the same rule as the
            // target counters and are only ever set from the source.
            ActivityExecutionsCount = source.ActivityExecutionsCount;
            ActivityExecutionsInProgressCount = source.ActivityExecutionsInProgressCount;
            ActivityExecutionsSucceededCount = source.ActivityExecutionsSucceededCount;
            ActivityExecutionsFailedCount = source.ActivityExecutionsFailedCount;
            ActivityExecutionsSkippedCount = source.ActivityExecutionsSkippedCount;
            ActivityArtefactsCount = source.ActivityArtefactsCount;
            // The interrupted counts come last, but their position has no effect, because no
            // assignment here reads another property.
            ActivityTargetsInterruptedCount = source.ActivityTargetsInterruptedCount;
            ActivityExecutionsInterruptedCount = source.ActivityExecutionsInterruptedCount;
        }
    }
}
