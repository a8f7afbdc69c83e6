/*
 * Cluster settings for the MQTT RPC component. They add nothing to the base and only choose the
 * constructors used for deserialization and for code.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities
{
    using System.Text.Json.Serialization;
    using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
    using Dratavo.IoT.Protocols.Utilities.PACommon;

    public class MqttRpcClusterSettings : BaseClusterSettingsNG
    {
        /// <summary>
        /// System.Text.Json uses this parameterless constructor when it reads the settings.
        /// </summary>
        [JsonConstructor]
        public MqttRpcClusterSettings()
        {
        }

        /// <summary>
        /// Passes the component id and role to the base.
        /// </summary>
        public MqttRpcClusterSettings(string clusterPaComponentId, ClusterPaRole clusterRole)
            : base(clusterPaComponentId, clusterRole)
        {
        }
    }
}
