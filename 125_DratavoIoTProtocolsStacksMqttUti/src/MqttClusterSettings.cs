/*
 * MQTT cluster settings with no members of their own. The parameterless constructor is marked for
 * JSON deserialization, and the other passes a component ID and role to the base.
 */
using System.Text.Json.Serialization;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;
public class MqttClusterSettings: BaseClusterSettingsNG
{
    [JsonConstructor]
    public MqttClusterSettings()
    {
    }

    public MqttClusterSettings(string clusterPaComponentId, ClusterPaRole clusterRole) : base(clusterPaComponentId, clusterRole)
    {
    }
}
