/*
 * Pairs a device type's id and name with its TypesUpdateResult for JSON output. The parameterless
 * constructor leaves all three properties at their default values.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities;

public class TypesUpdateDiffView
{
    public TypesUpdateDiffView()
    {
    }

    /// <summary>
    /// Stores the arguments as given without any checks, so null values stay null and Newtonsoft
    /// writes them out by default.
    /// </summary>
    public TypesUpdateDiffView(string deviceTypeId, string deviceTypeName, TypesUpdateResult typesUpdateResult)
    {
        DeviceTypeId = deviceTypeId;
        DeviceTypeName = deviceTypeName;
        TypesUpdateResult = typesUpdateResult;
    }

    [JsonProperty("deviceTypeId")]
    [JsonPropertyName("deviceTypeId")]
    public string DeviceTypeId { get; set; }

    [JsonProperty("deviceTypeName")]
    [JsonPropertyName("deviceTypeName")]
    public string DeviceTypeName { get; set; }

    [JsonProperty("typesUpdateResult")]
    [JsonPropertyName("typesUpdateResult")]
    public TypesUpdateResult TypesUpdateResult { get; set; }
}
