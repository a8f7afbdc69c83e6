/*
 * Turns a joined activity-tracking record into a view that serializes under the same lowercase
 * names with both Newtonsoft.Json and System.Text.Json. The converting constructor wraps each part
 * of the record that is present in its own view type and leaves missing parts null, so consumers
 * must expect any property to be absent.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.IoT.ManagementServer.WebEntities.RuleEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.WebEntities.ActivityTracking;

public class TrackableItemsView
{
    [JsonProperty("initiator")]
    [JsonPropertyName("initiator")]
    public ActivityInitiatorView Initiator { get; set; }

    [JsonProperty("activity")]
    [JsonPropertyName("activity")]
    public ActivityView Activity { get; set; }

    [JsonProperty("action")]
    [JsonPropertyName("action")]
    public ActivityActionView Action { get; set; }

    [JsonProperty("target")]
    [JsonPropertyName("target")]
    public ActivityTargetView Target { get; set; }

    [JsonProperty("execution")]
    [JsonPropertyName("execution")]
    public ActivityExecutionView Execution { get; set; }

    [JsonProperty("artefact")]
    [JsonPropertyName("artefact")]
    public ActivityArtefactView Artefact { get; set; }

    [JsonProperty("rule")]
    [JsonPropertyName("rule")]
    public RuleView Rule { get; set; }

    [JsonProperty("device")]
    [JsonPropertyName("device")]
    public Device Device { get; set; }

    /// <summary>
    /// Leaves every property null; callers fill them through the setters.
    /// </summary>
    public TrackableItemsView(){}

    public TrackableItemsView(TrackableItemsJoinedSet set)
    {
        // The null-conditional checks mean a null set yields an all-null view instead of throwing,
        // and each part is converted independently of the others.
        if (set?.Initiator != null)
        {
            Initiator = new ActivityInitiatorView(set.Initiator);
        }
        if (set?.Activity != null)
        {
            Activity = new ActivityView(set.Activity);
        }
        if (set?.Action != null)
        {
            Action = new ActivityActionView(set.Action);
        }
        if (set?.Target != null)
        {
            Target = new ActivityTargetView(set.Target);
        }
        if (set?.Execution != null)
        {
            Execution = new ActivityExecutionView(set.Execution);
        }
        if (set?.Artefact != null)
        {
            Artefact = new ActivityArtefactView(set.Artefact);
        }
        if (set?.Rule != null)
        {
            Rule = new RuleView(set.Rule);
        }
        // Device is not wrapped in a view: the same object held by the set is assigned directly,
        // or null.
        Device = set?.Device; 
    }
}
