/*
 * Carries the length of a cluster maintenance window in seconds; the value is not checked here.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.Cluster;

using Newtonsoft.Json;
using System.Text.Json.Serialization;

public class EnableClusterMaintenanceView
{
  [JsonProperty("periodSec")]
  [JsonPropertyName("periodSec")]
  public int PeriodSec { get; set; }
}
