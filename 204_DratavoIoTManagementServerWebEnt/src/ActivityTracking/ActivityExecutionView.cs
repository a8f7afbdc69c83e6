/*
 * Carries one execution within a tracked activity as a serializable mirror of IActivityExecution.
 * Every property has matching Newtonsoft and System.Text.Json camelCase names. Like the other
 * views, it is built either empty by a serializer or from an IActivityExecution through the
 * copying constructor.
 */
using System;
using System.Text.Json.Serialization;
using ActivityExecutionTypes = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ActivityExecutionTypes;
using ActivityTrackingProgressState = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ActivityTrackingProgressState;
using ActivityTrackingResultState = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ActivityTrackingResultState;
using ExternalObjectTypes = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ExternalObjectTypes;
using IActivityExecution = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.IActivityExecution;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace Dratavo.IoT.ManagementServer.WebEntities.ActivityTracking
{
    /// <summary>
    /// Implementing IActivityExecution lets a view stand in wherever the interface is expected,
    /// including as the source of another copy.
    /// </summary>
    public class ActivityExecutionView : IActivityExecution
    {
        [JsonProperty("activityId")]
        [JsonPropertyName("activityId")]
        public Guid ActivityId { get; set; }

        /// <summary>
        /// Both parent ids are nullable, so an execution can exist under an activity without an
        /// action or a target. Its own int Id identifies it within that activity.
        /// </summary>
        [JsonProperty("activityActionId")]
        [JsonPropertyName("activityActionId")]
        public int? ActivityActionId { get; set; }

        [JsonProperty("activityTargetId")]
        [JsonPropertyName("activityTargetId")]
        public int? ActivityTargetId { get; set; }

        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        [JsonPropertyName("type")]
        public ActivityExecutionTypes Type { get; set; }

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
        /// StartTime is a non-nullable DateTimeOffset, so JSON that omits it leaves
        /// default(DateTimeOffset) rather than null. EndTime remains nullable and stays null until
        /// a value is assigned.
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

        [JsonProperty("resultStateDescription")]
        [JsonPropertyName("resultStateDescription")]
        public string ResultStateDescription { get; set; }

        /// <summary>
        /// Executions hold only an artefact counter, with no counters for child targets or
        /// executions.
        /// </summary>
        [JsonProperty("activityArtefactsCount")]
        [JsonPropertyName("activityArtefactsCount")]
        public int ActivityArtefactsCount { get; set; }

        /// <summary>
        /// Used by serializers, which then assign each property found in the JSON.
        /// </summary>
        public ActivityExecutionView()
        {
        }

        /// <summary>
        /// Copies all fifteen properties in declaration order, and a null source throws at the
        /// first read. A property later added to the interface also needs its own assignment here,
        /// or it stays at its default.
        /// </summary>
        public ActivityExecutionView(IActivityExecution source)
        {
            this.ActivityId = source.ActivityId;
            this.ActivityActionId = source.ActivityActionId;
            this.ActivityTargetId = source.ActivityTargetId;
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
            this.ActivityArtefactsCount = source.ActivityArtefactsCount;
        }
    }
}
