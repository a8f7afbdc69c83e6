/*
 * Presents an action configuration to the web layer. The constructor that takes the stored entity
 * copies its fields, turns user references into names and parses the stored actions JSON into
 * typed action views.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.Configurations;

using Newtonsoft.Json;
using System.Text.Json.Serialization;

public class ActionConfigurationView
{
  /// <summary>
  /// Parameterless so serializers can build the view and fill it from JSON.
  /// </summary>
  public ActionConfigurationView()
  {
  }

  public ActionConfigurationView(Dratavo.Connect.ManagementServer.DataStructures.Configurations.ActionConfiguration actionConfiguration)
  {
    this.Id = actionConfiguration.Id;
    // Materialized into a list here, so later changes to the entity's collection do not show
    // through.
    this.DeviceTypeIds = actionConfiguration.ActionConfigurationDeviceTypes.Select(t => t.DeviceTypeId).ToList();
    this.Name = actionConfiguration.Name;
    this.Description = actionConfiguration.Description;
    this.CreationDate = actionConfiguration.CreationDate;
    this.CreatedBy = actionConfiguration.CreatedByUser.GetUserName();
    this.LastModifiedDate = actionConfiguration.LastModifiedDate;
    this.LastModifiedBy = actionConfiguration.LastModifiedByUser.GetUserName();
    // Parsed with System.Text.Json, so the JsonPropertyName keys on ActionConfigurationActionView
    // must match the stored text; null input throws ArgumentNullException, and the JSON literal
    // null leaves Actions null.
    this.Actions = System.Text.Json.JsonSerializer.Deserialize<List<ActionConfigurationActionView>>(actionConfiguration.ActionConfigurationInputs);
    this.NumberOfActions = actionConfiguration.NumberOfActions;
  }

  [JsonProperty("id")]
  [JsonPropertyName("id")]
  public int Id { get; set; }

  [JsonProperty("deviceTypeIDs")]
  [JsonPropertyName("deviceTypeIDs")]
  public List<int> DeviceTypeIds { get; set; }

  [JsonProperty("name")]
  [JsonPropertyName("name")]
  public string Name { get; set; }

  [JsonProperty("description")]
  [JsonPropertyName("description")]
  public string Description { get; set; }

  [JsonProperty("creationDate")]
  [JsonPropertyName("creationDate")]
  public DateTimeOffset CreationDate { get; set; }

  [JsonProperty("lastModifiedDate")]
  [JsonPropertyName("lastModifiedDate")]
  public DateTimeOffset LastModifiedDate { get; set; }

  [JsonProperty("actions")]
  [JsonPropertyName("actions")]
  public List<ActionConfigurationActionView> Actions { get; set; }

  [JsonProperty("createdBy")]
  [JsonPropertyName("createdBy")]
  public string CreatedBy { get; set; }

  [JsonProperty("lastModifiedBy")]
  [JsonPropertyName("lastModifiedBy")]
  public string LastModifiedBy { get; set; }

  /// <summary>
  /// ReadOnly, RelatedRules and RelatedConfigurations are not set by the mapping constructor and
  /// stay null until a caller fills them.
  /// </summary>
  [JsonProperty("readOnly")]
  [JsonPropertyName("readOnly")]
  public bool? ReadOnly { get; set; }

  [JsonProperty("numberOfActions")]
  [JsonPropertyName("numberOfActions")]
  public int? NumberOfActions { get; set; }

  /// <summary>
  /// Holds id and name pairs, serialized as objects with Key and Value members.
  /// </summary>
  [JsonProperty("relatedRules")]
  [JsonPropertyName("relatedRules")]
  public List<KeyValuePair<int, string>> RelatedRules { get; set; }

  [JsonProperty("relatedConfigurations")]
  [JsonPropertyName("relateConfigurations")]
  public List<KeyValuePair<int, string>> RelatedConfigurations { get; set; }
}
