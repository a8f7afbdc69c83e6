/*
 * Summary view of a whole activity, copied from any IActivity, with matching Newtonsoft and
 * System.Text.Json camelCase keys on every property. Beyond identity, timing and result fields, it
 * holds tallies for four kinds of child item: actions, targets, executions and artefacts. Each
 * tally is copied as given, and none is derived or cross-checked here. Actions have in-progress,
 * succeeded, failed and interrupted counts. Targets have succeeded, failed and interrupted counts
 * but no in-progress count. Executions have the action set plus a skipped count. The parameterless
 * constructor serves deserializers, and the copy constructor builds the view from a stored
 * activity.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

namespace Dratavo.Connect.ManagementServer.WebEntities.ActivityTracking;

public class ActivityView : IActivity
{
    [JsonProperty("id")]
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    /// <summary>
    /// Aggregatable is a plain boolean taken from the source, and this view does not act on it.
    /// </summary>
    [JsonProperty("aggregatable")]
    [JsonPropertyName("aggregatable")]
    public bool Aggregatable { get; set; }

    [JsonProperty("type")]
    [JsonPropertyName("type")]
    public ActivityTypes Type { get; set; }

    [JsonProperty("name")]
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonProperty("externalIdText")]
    [JsonPropertyName("externalIdText")]
    public string? ExternalIdText { get; set; }

    /// <summary>
    /// The space in long ? does not matter, so this is the same nullable long as ExternalId in the
    /// other views.
    /// </summary>
    [JsonProperty("externalId")]
    [JsonPropertyName("externalId")]
    public long ? ExternalId { get; set; }

    [JsonProperty("externalType")]
    [JsonPropertyName("externalType")]
    public ExternalObjectTypes ExternalType { get; set; }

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
    /// ResultCode appears on the activity view but not on the execution view, so clients read the
    /// code from the activity level.
    /// </summary>
    [JsonProperty("resultCode")]
    [JsonPropertyName("resultCode")]
    public ActivityTrackingResultCode ResultCode { get; set; }

    [JsonProperty("resultStateDescription")]
    [JsonPropertyName("resultStateDescription")]
    public string? ResultStateDescription { get; set; }

    /// <summary>
    /// The action tallies start here, and their interrupted count is declared near the end of the
    /// class.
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
    /// Target tallies have no in-progress count, unlike actions and executions, so clients cannot
    /// get a running-target figure from this view.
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
    /// Only executions have a skipped tally, so a skipped execution is counted here and not in any
    /// target or action field.
    /// </summary>
    [JsonProperty("activityExecutionsSkippedCount")]
    [JsonPropertyName("activityExecutionsSkippedCount")]
    public int ActivityExecutionsSkippedCount { get; set; }

    [JsonProperty("activityArtefactsCount")]
    [JsonPropertyName("activityArtefactsCount")]
    public int ActivityArtefactsCount { get; set; }

    /// <summary>
    /// The three interrupted tallies are declared after the artefact count, so by default both
    /// serializers write them last in the JSON object, after activityArtefactsCount.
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

    public ActivityView()
    {

    }

    /// <summary>
    /// Copies all twenty-nine interface properties, one per line, with no null check, so a null
    /// source throws on the first read. Any property added to the class has to be assigned here as
    /// well, or the new property keeps its default value in every view built from a source.
    /// </summary>
    public ActivityView(IActivity source)
    {
        Id = source.Id;
        Aggregatable = source.Aggregatable;
        Type = source.Type;
        Name = source.Name;
        ExternalIdText = source.ExternalIdText;
        ExternalId = source.ExternalId;
        ExternalType = source.ExternalType;
        StartTime = source.StartTime;
        EndTime = source.EndTime;
        ProgressState = source.ProgressState;
        ResultState = source.ResultState;
        ResultCode = source.ResultCode;
        ResultStateDescription = source.ResultStateDescription;
        ActivityActionsCount = source.ActivityActionsCount;
        ActivityActionsInProgressCount = source.ActivityActionsInProgressCount;
        ActivityActionsSucceededCount = source.ActivityActionsSucceededCount;
        ActivityActionsFailedCount = source.ActivityActionsFailedCount;
        ActivityTargetsCount = source.ActivityTargetsCount;
        ActivityTargetsSucceededCount = source.ActivityTargetsSucceededCount;
        ActivityTargetsFailedCount = source.ActivityTargetsFailedCount;
        ActivityExecutionsCount = source.ActivityExecutionsCount;
        ActivityExecutionsInProgressCount = source.ActivityExecutionsInProgressCount;
        ActivityExecutionsSucceededCount = source.ActivityExecutionsSucceededCount;
        ActivityExecutionsFailedCount = source.ActivityExecutionsFailedCount;
        ActivityExecutionsSkippedCount = source.ActivityExecutionsSkippedCount;
        ActivityArtefactsCount = source.ActivityArtefactsCount;
        ActivityTargetsInterruptedCount = source.ActivityTargetsInterruptedCount;
        ActivityExecutionsInterruptedCount = source.ActivityExecutionsInterruptedCount;
        ActivityActionsInterruptedCount = source.ActivityActionsInterruptedCount;
    }
}
