/*
 * Pairs a device id with a flag telling whether that device is included in rules, under identical
 * JSON names for both serializers.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.WebEntities;

public class DeviceUsageView
{
    [JsonProperty("id")]
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonProperty("includedInRules")]
    [JsonPropertyName("includedInRules")]
    public bool IncludedInRules { get; set; }
}
