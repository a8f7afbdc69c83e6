/*
 * Cluster settings for the REST stack: the parameterless constructor serves JSON deserialization,
 * and the other registers the given component id in the Coordinator role.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public class RestClusterSettings : BaseClusterSettingsNG
    {
        [JsonConstructor]
        public RestClusterSettings()
        {
        }

        public RestClusterSettings(string clusterPaComponentId) : base(clusterPaComponentId, ClusterPaRole.Coordinator)
        {
        }
    }
}
