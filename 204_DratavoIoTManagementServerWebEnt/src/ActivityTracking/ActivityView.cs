/*
 * Carries the top-level record of a tracked activity as a serializable mirror of IActivity, with
 * matching Newtonsoft and System.Text.Json names. Besides its identity, type, timing and state, it
 * holds counters for the actions, targets, executions and artefacts under it. This class takes
 * those counters as given and does not compute them. An instance is created empty for
 * deserialization or copied property by property from an IActivity.
 */
using System;
using System.Text.Json.Serialization;
using ActivityTrackingProgressState = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ActivityTrackingProgressState;
using ActivityTrackingResultCode = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ActivityTrackingResultCode;
using ActivityTrackingResultState = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ActivityTrackingResultState;
using ActivityTypes = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ActivityTypes;
using ExternalObjectTypes = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ExternalObjectTypes;
using IActivity = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.IActivity;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace Dratavo.IoT.ManagementServer.WebEntities.ActivityTracking
{
    /// <summary>
    /// Of the views here, only this one carries ResultCode and the action counters.
    /// </summary>
    public class ActivityView : IActivity
    {
        /// <summary>
        /// Here the Guid is the activity's own Id. The child views carry a Guid under activityId,
        /// while the action, artefact, execution and target views use an int for their own Id.
        /// </summary>
        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// A plain flag copied from the source. It is false when the JSON omits it.
        /// </summary>
        [JsonProperty("aggregatable")]
        [JsonPropertyName("aggregatable")]
        public bool Aggregatable { get; set; }

        [JsonProperty("type")]
        [JsonPropertyName("type")]
        public ActivityTypes Type { get; set; }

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
        /// StartTime is non-nullable, so JSON that omits it yields default(DateTimeOffset). EndTime
        /// is nullable and serializes as null until set.
        /// </summary>
        [JsonProperty("startTime")]
        [JsonPropertyName("startTime")]
        public DateTimeOffset StartTime { get; set; }

        [JsonProperty("endTime")]
        [JsonPropertyName("endTime")]
        public DateTimeOffset? EndTime { get; set; }

        [JsonProperty("progressState")]
        [JsonPropertyName("progressState")]
        public ActivityTrackingProgressState ProgressState { get; set; }

        [JsonProperty("resultState")]
        [JsonPropertyName("resultState")]
        public ActivityTrackingResultState ResultState { get; set; }

        /// <summary>
        /// Present alongside ResultState and ResultStateDescription. This class does not tie the
        /// three values to one another.
        /// </summary>
        [JsonProperty("resultCode")]
        [JsonPropertyName("resultCode")]
        public ActivityTrackingResultCode ResultCode { get; set; }

        [JsonProperty("resultStateDescription")]
        [JsonPropertyName("resultStateDescription")]
        public string ResultStateDescription { get; set; }

        /// <summary>
        /// There are four action counters here, and the fifth, ActivityActionsInterruptedCount, is
        /// declared at the end. All are plain ints with no check that the parts sum to
        /// ActivityActionsCount.
        /// </summary>
        [JsonProperty("activityActionsCount")]
        [JsonPropertyName("activityActionsCount")]
        public int ActivityActionsCount { get; set; }

        [JsonProperty("activityActionsInProgressCount")]
        [JsonPropertyName("activityActionsInProgressCount")]
        public int ActivityActionsInProgressCount { get; set; }

        [JsonProperty("activityActionsSucceededCount")]
        [JsonPropertyName("activityActionsSucceededCount")]
        public int ActivityActionsSucceededCount { get; set; }

        [JsonProperty("activityActionsFailedCount")]
        [JsonPropertyName("activityActionsFailedCount")]
        public int ActivityActionsFailedCount { get; set; }

        /// <summary>
        /// Targets get total, succeeded and failed counters, and their interrupted counter is
        /// declared further down. There is no in-progress or skipped target counter.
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

        /// <summary>
        /// There are five execution counters, plus ActivityExecutionsInterruptedCount declared
        /// further down.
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

        [JsonProperty("activityExecutionsSkippedCount")]
        [JsonPropertyName("activityExecutionsSkippedCount")]
        public int ActivityExecutionsSkippedCount { get; set; }

        [JsonProperty("activityArtefactsCount")]
        [JsonPropertyName("activityArtefactsCount")]
        public int ActivityArtefactsCount { get; set; }

        /// <summary>
        /// The three interrupted counters are grouped at the end of the class and of the copying
        /// constructor.
        /// </summary>
        [JsonProperty("activityTargetsInterruptedCount")]
        [JsonPropertyName("activityTargetsInterruptedCount")]
        public int ActivityTargetsInterruptedCount { get; set; }

        [JsonProperty("activityExecutionsInterruptedCount")]
        [JsonPropertyName("activityExecutionsInterruptedCount")]
        public int ActivityExecutionsInterruptedCount { get; set; }

        [JsonProperty("activityActionsInterruptedCount")]
        [JsonPropertyName("activityActionsInterruptedCount")]
        public int ActivityActionsInterruptedCount { get; set; }

        /// <summary>
        /// Used by serializers; every property starts at its default until JSON assigns it.
        /// </summary>
        public ActivityView()
        {
        }

        /// <summary>
        /// Copies all twenty-nine properties one to one, and a null source throws
        /// NullReferenceException at the first read. A property later added to IActivity needs a
        /// line here too, or it silently stays at its default.
        /// </summary>
        public ActivityView(IActivity source)
        {
            this.Id = source.Id;
            this.Aggregatable = source.Aggregatable;
            this.Type = source.Type;
            this.Name = source.Name;
            this.ExternalIdText = source.ExternalIdText;
            this.ExternalId = source.ExternalId;
            this.ExternalType = source.ExternalType;
            this.StartTime = source.StartTime;
            this.EndTime = source.EndTime;
            this.ProgressState = source.ProgressState;
            this.ResultState = source.ResultState;
            this.ResultCode = source.ResultCode;
            this.ResultStateDescription = source.ResultStateDescription;
            this.ActivityActionsCount = source.ActivityActionsCount;
            this.ActivityActionsInProgressCount = source.ActivityActionsInProgressCount;
            this.ActivityActionsSucceededCount = source.ActivityActionsSucceededCount;
            this.ActivityActionsFailedCount = source.ActivityActionsFailedCount;
            this.ActivityTargetsCount = source.ActivityTargetsCount;
            this.ActivityTargetsSucceededCount = source.ActivityTargetsSucceededCount;
            this.ActivityTargetsFailedCount = source.ActivityTargetsFailedCount;
            this.ActivityExecutionsCount = source.ActivityExecutionsCount;
            this.ActivityExecutionsInProgressCount = source.ActivityExecutionsInProgressCount;
            this.ActivityExecutionsSucceededCount = source.ActivityExecutionsSucceededCount;
            this.ActivityExecutionsFailedCount = source.ActivityExecutionsFailedCount;
            this.ActivityExecutionsSkippedCount = source.ActivityExecutionsSkippedCount;
            this.ActivityArtefactsCount = source.ActivityArtefactsCount;
            this.ActivityTargetsInterruptedCount = source.ActivityTargetsInterruptedCount;
            this.ActivityExecutionsInterruptedCount = source.ActivityExecutionsInterruptedCount;
            this.ActivityActionsInterruptedCount = source.ActivityActionsInterruptedCount;
        }
    }
}
