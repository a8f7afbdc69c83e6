/*
 * Request body with one integer maintenance period in seconds; an omitted periodSec deserializes
 * as 0.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities.Cluster;

public class EnableClusterMaintenanceView
{
    [JsonProperty("periodSec"), JsonPropertyName("periodSec")]
    public int PeriodSec { get; set; }
}
