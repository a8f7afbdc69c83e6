using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

/// <summary>
/// Represents a request to add or update a new action rule.
/// </summary>
public class InputActionRuleView
{
    [JsonProperty("name")]
    [JsonPropertyName("name")]
    public string Name { get; set; } = default!;

    [JsonProperty("description")]
    [JsonPropertyName("description")]
    public string? Description { get; set; }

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
    /// OverallDeviceTypeIDs contains the Ids of particular Device Types to which this rule applies.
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
    /// Each entry is one ConditionActionView with its own targets, inputs and fail flow.
    /// </summary>
    [JsonProperty("actions")]
    [JsonPropertyName("actions")]
    public List<ConditionActionView> Actions { get; set; } = default!;

    /// <summary>
    /// Determines the frequency of evaluating this rule. The actual frequency is defined by user
    /// input as per requirement. It is the upper bound of running the rule in the specified time interval and
    /// will not take precedence over the actual running time of rule and its actions.
    /// </summary>
    [JsonProperty("frequency")]
    [JsonPropertyName("frequency")]
    public int Frequency { get; set; }

    /// <summary>
    /// Determines a start date and time for scheduling rule evaluation. If the start date and
    /// time is not set, a rule will be evaluated from the current time for the next time interval
    /// of the Frequency value.
    /// </summary>
    [JsonProperty("startDateTime")]
    [JsonPropertyName("startDateTime")]
    public DateTimeOffset? StartDateTime { get; set; }

    /// <summary>
    /// A value of true indicates that this rule is a Data Collection rule.
    /// </summary>
    [JsonProperty("isDataCollectionRule")]
    [JsonPropertyName("isDataCollectionRule")]
    public bool IsDataCollectionRule { get; set; }

    /// <summary>
    /// An array of Device properties that will be collected using a data collection rule in Rule Properties Json.
    /// </summary>
    [JsonProperty("collectedDeviceProperties")]
    [JsonPropertyName("collectedDeviceProperties")]
    public List<string>? CollectedDeviceProperties { get; set; }
}
