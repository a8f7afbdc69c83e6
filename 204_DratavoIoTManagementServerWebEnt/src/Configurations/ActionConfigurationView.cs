/*
 * Builds the API view of an action configuration from its stored entity, flattening device-type
 * links to ids, users to names and a stored JSON string to a list of actions. The constructor
 * leaves ReadOnly, RelatedRules and RelatedConfigurations null for callers to set.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.Configurations;

public class ActionConfigurationView
{
    public ActionConfigurationView()
    {
    }

    public ActionConfigurationView(DataStructures.Configurations.ActionConfiguration actionConfiguration)
    {
        Id = actionConfiguration.Id;
        // ToList takes a snapshot of the linked ids; the link collection must be non-null or
        // Select throws.
        DeviceTypeIds = actionConfiguration.ActionConfigurationDeviceTypes.Select(t => t.DeviceTypeId).ToList();
        Name = actionConfiguration.Name;
        Description = actionConfiguration.Description;
        CreationDate = actionConfiguration.CreationDate;
        CreatedBy = actionConfiguration.CreatedByUser.GetUserName();
        LastModifiedDate = actionConfiguration.LastModifiedDate;
        LastModifiedBy = actionConfiguration.LastModifiedByUser.GetUserName();
        // Fully qualified because both imported namespaces define a JsonSerializer. Default
        // options match names case-sensitively, so the stored text must use the exact camelCase
        // keys of ActionConfigurationActionView; a JSON null gives a null list.
        Actions = System.Text.Json.JsonSerializer.Deserialize<List<ActionConfigurationActionView>>(actionConfiguration.ActionConfigurationInputs);
        // Copied from the entity, not counted from Actions.
        NumberOfActions = actionConfiguration.NumberOfActions;
    }

    [JsonProperty("id"), JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonProperty("deviceTypeIDs"), JsonPropertyName("deviceTypeIDs")]
    public List<int> DeviceTypeIds { get; set; }

    [JsonProperty("name"), JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonProperty("description"), JsonPropertyName("description")]
    public string Description { get; set; }

    [JsonProperty("creationDate"), JsonPropertyName("creationDate")]
    public DateTimeOffset CreationDate { get; set; }

    [JsonProperty("lastModifiedDate"), JsonPropertyName("lastModifiedDate")]
    public DateTimeOffset LastModifiedDate { get; set; }

    [JsonProperty("actions"), JsonPropertyName("actions")]
    public List<ActionConfigurationActionView> Actions { get; set; }

    [JsonProperty("createdBy"), JsonPropertyName("createdBy")]
    public string CreatedBy { get; set; }

    [JsonProperty("lastModifiedBy"), JsonPropertyName("lastModifiedBy")]
    public string LastModifiedBy { get; set; }

    [JsonProperty("readOnly"), JsonPropertyName("readOnly")]
    public bool? ReadOnly { get; set; }

    [JsonProperty("numberOfActions"), JsonPropertyName("numberOfActions")]
    public int? NumberOfActions { get; set; }

    /// <summary>
    /// Each pair serializes as an object with Key and Value members under both serializers.
    /// </summary>
    [JsonProperty("relatedRules"), JsonPropertyName("relatedRules")]
    public List<KeyValuePair<int, string>> RelatedRules { get; set; }

    [JsonProperty("relatedConfigurations"), JsonPropertyName("relateConfigurations")]
    public List<KeyValuePair<int, string>> RelatedConfigurations { get; set; }
}
