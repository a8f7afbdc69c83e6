/*
 * Holds only the cluster host name, as one JSON field read by either serializer.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Dratavo.IoT.ManagementServer.WebEntities
{
    public class ConfigMsClusterView
	{
		[JsonProperty("clusterHostname")]
		[JsonPropertyName("clusterHostname")]
		public string ClusterHostname { get; set; }
	}
}
