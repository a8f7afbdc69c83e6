/*
 * Combines several chart inputs with a device selection made of device ids, device type ids, group
 * ids and an optional filter query.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.ChartEntities;

public class ChartsQuery
{
    /// <summary>
    /// These keys are PascalCase and match the property names exactly, unlike the camelCase keys of
    /// the other views.
    /// </summary>
    [JsonProperty("ChartInputViews")] [JsonPropertyName("ChartInputViews")]
    public List<ChartInputView>? ChartInputViews { get; set; }

    [JsonProperty("DeviceIds")]
    [JsonPropertyName("DeviceIds")]
    public int[]? DeviceIds { get; set; }

    [JsonProperty("DeviceTypeIds")]
    [JsonPropertyName("DeviceTypeIds")]
    public int[]? DeviceTypeIds { get; set; }

    [JsonProperty("GroupIds")]
    [JsonPropertyName("GroupIds")]
    public int[]? GroupIds { get; set; }

    /// <summary>
    /// Deserializes to false when the key is missing.
    /// </summary>
    [JsonProperty("IncludeSubGroups")]
    [JsonPropertyName("IncludeSubGroups")]
    public bool IncludeSubGroups { get; set; }

    [JsonProperty("Query")]
    [JsonPropertyName("Query")]
    public FilterExBoolBase? Query { get; set; }
}
