/*
 * View of one target of an activity, copied from any IActivityTarget with matching Newtonsoft and
 * System.Text.Json camelCase keys. Besides identity and external-reference fields, it carries
 * execution tallies by state and an artefact count, all taken from the source rather than computed
 * here.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

namespace Dratavo.Connect.ManagementServer.WebEntities.ActivityTracking;

public class ActivityTargetView : IActivityTarget
{
    [JsonProperty("activityId")]
    [JsonPropertyName("activityId")]
    public Guid ActivityId { get; set; }

    /// <summary>
    /// Id is an integer, separate from the Guid ActivityId, so the two are not interchangeable in
    /// lookups.
    /// </summary>
    [JsonProperty("id")]
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonProperty("type")]
    [JsonPropertyName("type")]
    public ActivityTargetTypes Type { get; set; }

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

    /// <summary>
    /// The total and the in-progress, succeeded and failed tallies are copied independently, and
    /// nothing here checks that the three state counts add up to the total.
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

    [JsonProperty("activityArtefactsCount")]
    [JsonPropertyName("activityArtefactsCount")]
    public int ActivityArtefactsCount { get; set; }

    /// <summary>
    /// Parameterless constructor for deserializers, which then set properties by their JSON keys.
    /// </summary>
    public ActivityTargetView()
    {

    }

    /// <summary>
    /// Copies all twelve interface properties with no null check, so a null source throws on the
    /// first read.
    /// </summary>
    public ActivityTargetView(IActivityTarget source)
    {
        ActivityId = source.ActivityId;
        Id = source.Id;
        Type = source.Type;
        Name = source.Name;
        ExternalIdText = source.ExternalIdText;
        ExternalId = source.ExternalId;
        ExternalType = source.ExternalType;
        ActivityExecutionsCount = source.ActivityExecutionsCount;
        ActivityExecutionsInProgressCount = source.ActivityExecutionsInProgressCount;
        ActivityExecutionsSucceededCount = source.ActivityExecutionsSucceededCount;
        ActivityExecutionsFailedCount = source.ActivityExecutionsFailedCount;
        ActivityArtefactsCount = source.ActivityArtefactsCount;
    }
}
