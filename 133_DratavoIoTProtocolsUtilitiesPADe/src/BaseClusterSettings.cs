/*
 * Abstract base that holds one cluster component id, which JSON can fill in and which otherwise
 * only derived classes can set.
 */
namespace Dratavo.IoT.Protocols.Utilities.PADefinitions
{
    using Common.Logging;
    using Newtonsoft.Json;

    public abstract class BaseClusterSettings
    {
        [JsonProperty("ClusterPaComponentId")]
        public string ClusterPaComponentId { get; protected set; }
    }
}
