using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

/// <summary>
/// Represents a request to add or update a new individual automation rule.
/// </summary>
public class InputIndividualAutomationRuleView
{
    [JsonProperty("name")]
    [JsonPropertyName("name")]
    public string Name { get; set; } = default!;

    [JsonProperty("description")]
    [JsonPropertyName("description")]
    public string? Description { get; set; }
      
    [JsonProperty("isTransitionRule")]
    [JsonPropertyName("isTransitionRule")]
    public bool IsTransitionRule { get; set; }

    /// <summary>
    /// OverallDeviceIDs contains the Ids of the particular devices to which this rule applies.
    /// No rule can apply to "all devices"; for instance, there is no rule applied by DRATAVO. Every
    /// rule applies only to a device or devices. Therefore, this list must contain one or more
    /// Ids.
    /// </summary>
    [JsonProperty("overallDeviceIDs")]
    [JsonPropertyName("overallDeviceIDs")]
    public List<int>? OverallDeviceIds { get; set; }

    /// <summary>
    /// OverallDeviceTypeIDs contains the Ids of the particular device types to which this rule applies.
    /// No rule can apply to "all device types"; for instance, there is no rule applied by DRATAVO.
    /// </summary>
    [JsonProperty("overallDeviceTypeIDs")]
    [JsonPropertyName("overallDeviceTypeIDs")]
    public List<int>? OverallDeviceTypeIds { get; set; }

    /// <summary>
    /// OverallDeviceGroupIds contains the Ids of the particular device groups to which this rule
    /// applies.
    /// No rule can apply to "all device groups"; for instance, there is no rule applied by DRATAVO.
    /// </summary>
    [JsonProperty("overallDeviceGroupIds")]
    [JsonPropertyName("overallDeviceGroupIds")]
    public List<int>? OverallDeviceGroupIds { get; set; }

    /// <summary>
    /// Decides how the entries in Conditions are combined.
    /// </summary>
    [JsonProperty("conditionRelation")]
    [JsonPropertyName("conditionRelation")]
    public ConditionRelation ConditionRelation { get; set; }

    /// <summary>
    /// Each condition carries its own targets in addition to the overall ones above.
    /// </summary>
    [JsonProperty("conditions")]
    [JsonPropertyName("conditions")]
    public List<ConditionView> Conditions { get; set; } = default!;

    [JsonProperty("actions")]
    [JsonPropertyName("actions")]
    public List<ConditionActionView> Actions { get; set; } = default!;

    /// <summary>
    /// An object that controls the times of day during which the rule may run. 
    /// </summary>
    [JsonProperty("timeCondition")]
    [JsonPropertyName("timeCondition")]
    public TimeConditionView? TimeCondition { get; set; }
}
