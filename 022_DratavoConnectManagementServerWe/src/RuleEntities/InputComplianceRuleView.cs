using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

/// <summary>
/// Represents a request to add or update a new compliance rule.
/// </summary>
public class InputComplianceRuleView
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
    /// OverallDeviceGroupId contains the Id of the particular device group to which this rule
    /// applies.
    /// No rule can apply to "all device groups"; for instance, there is no rule applied by DRATAVO.
    /// </summary>
    [JsonProperty("overallDeviceGroupId")]
    [JsonPropertyName("overallDeviceGroupId")]
    public int? OverallDeviceGroupId { get; set; }

    /// <summary>
    /// A single nullable int here, unlike the list-based object of the same name in conditions and
    /// actions.
    /// </summary>
    [JsonProperty("deviceTypeInDeviceGroups")]
    [JsonPropertyName("deviceTypeInDeviceGroups")]
    public int? DeviceTypeInDeviceGroups { get; set; }

    /// <summary>
    /// Decides how the entries in Conditions are combined.
    /// </summary>
    [JsonProperty("conditionRelation")]
    [JsonPropertyName("conditionRelation")]
    public ConditionRelation ConditionRelation { get; set; }

    [JsonProperty("conditions")]
    [JsonPropertyName("conditions")]
    public List<ConditionView> Conditions { get; set; } = default!;

    [JsonProperty("actions")]
    [JsonPropertyName("actions")]
    public List<ConditionActionView> Actions { get; set; } = default!;
}
