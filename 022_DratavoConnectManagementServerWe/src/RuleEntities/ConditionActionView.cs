/*
 * Describes one action in a rule: the devices or device types it targets, the action id, its named
 * input values and an optional failure flow. Newtonsoft and System.Text.Json attributes give each
 * property the same JSON name.
 */
using Newtonsoft.Json;
using JsonPropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace Dratavo.Connect.ManagementServer.WebEntities.RuleEntities;

public class ConditionActionView
{
    [JsonProperty("deviceTypeIDs")]
    [JsonPropertyName("deviceTypeIDs")]
    public List<int>? DeviceTypeIds { get; set; }

    [JsonProperty("deviceIDs")]
    [JsonPropertyName("deviceIDs")]
    public List<int>? DeviceIds { get; set; }

    [JsonProperty("deviceTypeInDeviceGroups")]
    [JsonPropertyName("deviceTypeInDeviceGroups")]
    public DeviceTypeInDeviceGroups DeviceTypeInDeviceGroups { get; set; } = default!;

    [JsonProperty("actionId")]
    [JsonPropertyName("actionId")]
    public string ActionId { get; set; } = default!;

    [JsonProperty("inputs")]
    [JsonPropertyName("inputs")]
    public IDictionary<string, InputView>? Inputs { get; set; }

    [JsonProperty("flow")]
    [JsonPropertyName("flow")]
    public ActionFlowView? Flow { get; set; }
}
