using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

/// <summary>
/// Represents a request to add or update a new enrollment rule.
/// </summary>
public class InputEnrollmentRuleView
{
    [JsonProperty("name")]
    [JsonPropertyName("name")]
    public string Name { get; set; } = default!;

    [JsonProperty("description")]
    [JsonPropertyName("description")]
    public string? Description { get; set; }

    /// <summary>
    /// OverallDeviceTypeIDs contains the Ids of the particular device types to which this rule applies.
    /// Only used for Datamatrix and Mailbox types of enrollment rules. 
    /// No rule can apply to "all device types"; for instance, there is no rule applied by DRATAVO.
    /// For Datamatrix or Mailbox type rules, this list must be one or more Ids.
    /// </summary>
    [JsonProperty("overallDeviceTypeIDs")]
    [JsonPropertyName("overallDeviceTypeIDs")]
    public List<int>? OverallDeviceTypeIds { get; set; }

    /// <summary>
    /// Selects the kind of enrollment rule, which decides whether the device type list and the
    /// search element apply.
    /// </summary>
    [JsonProperty("triggerType")]
    [JsonPropertyName("triggerType")]
    public EnrollmentRuleTriggerType TriggerType { get; set; }

    [JsonProperty("actions")]
    [JsonPropertyName("actions")]
    public List<ConditionActionView> Actions { get; set; } = default!;

    #region Search Element

    /// <summary>
    /// Determines a start date and time for scheduling search in the email box.
    /// </summary>
    [JsonProperty("searchStartDateTime")]
    [JsonPropertyName("searchStartDateTime")]
    public DateTimeOffset? SearchStartDateTime { get; set; }

    /// <summary>
    /// Determines the frequency of searching in the email box.
    /// </summary>
    [JsonProperty("searchFrequency")]
    [JsonPropertyName("searchFrequency")]
    public int SearchFrequency { get; set; }

    /// <summary>
    /// Indicates whether the search element of an enrollment rule is disabled.
    /// </summary>
    [JsonProperty("searchIsDisabled")]
    [JsonPropertyName("searchIsDisabled")]
    public bool SearchIsDisabled { get; set; }

    /// <summary>
    /// SearchParameters contains the InputView values of the particular parameter Ids (PropertyIds) for the search element. 
    /// </summary>
    [JsonProperty("searchParameters")]
    [JsonPropertyName("searchParameters")]
    public Dictionary<string, InputView>? SearchParameters { get; set; }

    #endregion
}
