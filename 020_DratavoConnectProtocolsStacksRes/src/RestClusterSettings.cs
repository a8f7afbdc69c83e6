/*
 * Cluster settings for the REST stack. The id constructor always assigns the Boss role, and
 * System.Text.Json deserializes through the parameterless constructor.
 */
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities;

public class RestClusterSettings : BaseClusterSettingsNG
{
    [JsonConstructor]
    public RestClusterSettings()
    {
    }

    public RestClusterSettings(string clusterPaComponentId) : base(clusterPaComponentId, ClusterPaRole.Boss)
    {
    }
}
