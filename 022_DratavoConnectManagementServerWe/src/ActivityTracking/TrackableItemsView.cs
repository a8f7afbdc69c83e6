/*
 * Row model that groups the related pieces of one tracked item, such as initiator, activity,
 * action, target, execution, artefact, rule and device, into one JSON object. The constructor
 * takes a joined set and wraps each non-null part in its view type. Parts that are missing stay
 * null, so a client sees only the levels that were present in the join.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Pagination;

namespace Dratavo.Connect.ManagementServer.WebEntities.ActivityTracking;

public class TrackableItemsView
{
    [JsonProperty("initiator")]
    [JsonPropertyName("initiator")]
    public ActivityInitiatorView? Initiator { get; set; }

    [JsonProperty("activity")]
    [JsonPropertyName("activity")]
    public ActivityView? Activity { get; set; }

    [JsonProperty("action")]
    [JsonPropertyName("action")]
    public ActivityActionView? Action { get; set; }

    [JsonProperty("target")]
    [JsonPropertyName("target")]
    public ActivityTargetView? Target { get; set; }

    [JsonProperty("execution")]
    [JsonPropertyName("execution")]
    public ActivityExecutionView? Execution { get; set; }

    [JsonProperty("artefact")]
    [JsonPropertyName("artefact")]
    public ActivityArtefactView? Artefact { get; set; }

    [JsonProperty("rule")]
    [JsonPropertyName("rule")]
    public RuleView? Rule { get; set; }

    [JsonProperty("device")]
    [JsonPropertyName("device")]
    public Device? Device { get; set; }

    public TrackableItemsView()
    {

    }

    /// <summary>
    /// A null set, or a set whose members are all null, gives a view with every property null. The
    /// null-conditional checks let the constructor accept either case without throwing.
    /// </summary>
    public TrackableItemsView(TrackableItemsJoinedSet? set)
    {
        if (set?.Initiator != null)
        {
            Initiator = new(set.Initiator);
        }

        if (set?.Activity != null)
        {
            Activity = new(set.Activity);
        }

        if (set?.Action != null)
        {
            Action = new(set.Action);
        }

        if (set?.Target != null)
        {
            Target = new(set.Target);
        }

        if (set?.Execution != null)
        {
            Execution = new(set.Execution);
        }

        if (set?.Artefact != null)
        {
            Artefact = new(set.Artefact);
        }

        if (set?.Rule != null)
        {
            Rule = new(set.Rule);
        }

        // Device is assigned as-is rather than wrapped in a view type like the other parts, and it
        // is null whenever set is null.
        Device = set?.Device;
    }
}
