using System.Text.Json.Serialization;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Utilities.PACommon;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;

/// <summary>
/// Defines the cluster settings for Mqtt Rpc
/// </summary>
public class MqttRpcClusterSettings : BaseClusterSettingsNG
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MqttRpcClusterSettings"/> class.
    /// </summary>
    [JsonConstructor]
    public MqttRpcClusterSettings(){}

    /// <summary>
    /// Initializes a new instance of the <see cref="MqttRpcClusterSettings"/> class.
    /// </summary>
    /// <param name="clusterPaComponentId">The cluster PA component ID.</param>
    /// <param name="clusterRole">The cluster role.</param>
    public MqttRpcClusterSettings(string clusterPaComponentId, ClusterPaRole clusterRole) : base (clusterPaComponentId, clusterRole)
    { }
}
