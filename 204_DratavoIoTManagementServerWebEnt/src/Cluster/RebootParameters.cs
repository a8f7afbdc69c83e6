/*
 * Reboot request options whose wire names keep the capitalized DelaySec and LogoffUsers forms; an
 * omitted DelaySec stays null and LogoffUsers stays false.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.Cluster;

public class RebootParameters
{
    [JsonProperty("DelaySec"), JsonPropertyName("DelaySec")]
    public int? DelaySec { get; set; }

    [JsonProperty("LogoffUsers"), JsonPropertyName("LogoffUsers")]
    public bool LogoffUsers { get; set; } = false;
}
