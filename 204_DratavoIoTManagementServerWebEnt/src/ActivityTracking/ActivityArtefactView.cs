/*
 * Carries one artefact of a tracked activity as a serializable mirror of IActivityArtefact, using
 * identical Newtonsoft and System.Text.Json property names. It is filled either by a serializer
 * through the empty constructor or field by field from an IActivityArtefact.
 */
using System;
using System.Text.Json.Serialization;
using ActivityArtefactTypes = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ActivityArtefactTypes;
using ExternalObjectTypes = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ExternalObjectTypes;
using IActivityArtefact = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.IActivityArtefact;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace Dratavo.IoT.ManagementServer.WebEntities.ActivityTracking
{
    public class ActivityArtefactView : IActivityArtefact
    {
        [JsonProperty("activityId")]
        [JsonPropertyName("activityId")]
        public Guid ActivityId { get; set; }

        /// <summary>
        /// The three parent ids are nullable. An artefact can therefore reference only its
        /// activity, or also an action, a target or an execution, and each unset id serializes as
        /// JSON null.
        /// </summary>
        [JsonProperty("activityActionId")]
        [JsonPropertyName("activityActionId")]
        public int? ActivityActionId { get; set; }

        [JsonProperty("activityTargetId")]
        [JsonPropertyName("activityTargetId")]
        public int? ActivityTargetId { get; set; }

        [JsonProperty("activityExecutionId")]
        [JsonPropertyName("activityExecutionId")]
        public int? ActivityExecutionId { get; set; }

        [JsonProperty("id")]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [JsonProperty("type")]
        [JsonPropertyName("type")]
        public ActivityArtefactTypes Type { get; set; }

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
        /// Artefacts carry one nullable timestamp instead of the start and end pair used by actions
        /// and executions.
        /// </summary>
        [JsonProperty("time")]
        [JsonPropertyName("time")]
        public DateTimeOffset? Time { get; set; }

        /// <summary>
        /// Used by serializers; every property starts at its default until JSON assigns it.
        /// </summary>
        public ActivityArtefactView()
        {
        }

        /// <summary>
        /// Copies all eleven properties one to one, and a null source throws at the first member
        /// read.
        /// </summary>
        public ActivityArtefactView(IActivityArtefact source)
        {
            this.ActivityId = source.ActivityId;
            this.ActivityActionId = source.ActivityActionId;
            this.ActivityTargetId = source.ActivityTargetId;
            this.ActivityExecutionId = source.ActivityExecutionId;
            this.Id = source.Id;
            this.Type = source.Type;
            this.Name = source.Name;
            this.ExternalIdText = source.ExternalIdText;
            this.ExternalId = source.ExternalId;
            this.ExternalType = source.ExternalType;
            this.Time = source.Time;
        }
    }
}
