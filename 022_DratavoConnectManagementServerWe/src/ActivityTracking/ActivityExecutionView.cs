/*
 * Flat view of one activity execution, filled field by field from any IActivityExecution so it can
 * be returned by the web API or read back from JSON. Each property carries both a Newtonsoft
 * JsonProperty and a System.Text.Json JsonPropertyName with the same camelCase key, so the JSON
 * shape is the same whichever serializer handles it. The parameterless constructor serves
 * deserialization, and the copy constructor serves building responses from stored records.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

namespace Dratavo.Connect.ManagementServer.WebEntities.ActivityTracking;

public class ActivityExecutionView : IActivityExecution
{
    [JsonProperty("activityId")]
    [JsonPropertyName("activityId")]
    public Guid ActivityId { get; set; }

    /// <summary>
    /// ActivityActionId and ActivityTargetId are nullable, so an execution can be represented
    /// without an action or target link.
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
    public string? Name { get; set; }

    [JsonProperty("externalIdText")]
    [JsonPropertyName("externalIdText")]
    public string? ExternalIdText { get; set; }

    [JsonProperty("externalId")]
    [JsonPropertyName("externalId")]
    public long? ExternalId { get; set; }

    [JsonProperty("externalType")]
    [JsonPropertyName("externalType")]
    public ExternalObjectTypes ExternalType { get; set; }

    [JsonProperty("startTime")]
    [JsonPropertyName("startTime")]
    public DateTimeOffset StartTime { get; set; }

    /// <summary>
    /// EndTime is nullable while StartTime is not, so a null EndTime in the source stays null here.
    /// </summary>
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
    public string? ResultStateDescription { get; set; }

    [JsonProperty("activityArtefactsCount")]
    [JsonPropertyName("activityArtefactsCount")]
    public int ActivityArtefactsCount { get; set; }

    /// <summary>
    /// Lets a deserializer create the object and then set properties by their JSON keys.
    /// </summary>
    public ActivityExecutionView()
    {

    }

    /// <summary>
    /// Reads all fifteen interface properties from source, one assignment each, with no null check,
    /// so a null source throws a NullReferenceException on the first read.
    /// </summary>
    public ActivityExecutionView(IActivityExecution source)
    {
        ActivityId = source.ActivityId;
        ActivityActionId = source.ActivityActionId;
        ActivityTargetId = source.ActivityTargetId;
        Id = source.Id;
        Type = source.Type;
        Name = source.Name;
        ExternalIdText = source.ExternalIdText;
        ExternalId = source.ExternalId;
        ExternalType = source.ExternalType;
        StartTime = source.StartTime;
        EndTime = source.EndTime;
        ProgressState = source.ProgressState;
        ResultState = source.ResultState;
        ResultStateDescription = source.ResultStateDescription;
        ActivityArtefactsCount = source.ActivityArtefactsCount;
    }
}
