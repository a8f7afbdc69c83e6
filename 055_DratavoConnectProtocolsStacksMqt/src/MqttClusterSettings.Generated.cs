using Dratavo.Connect.Protocols.Definitions.Generator.Annotations.Attributes;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using System.Text.Json.Serialization;
namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities
{
    /// <summary>
    /// Represents the settings of a cluster in MQTT.
    /// </summary>
    [Fact(FactType.Message, "6081512")]
    public class MqttClusterSettings : BaseClusterSettingsNG
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        [JsonConstructor]
        public MqttClusterSettings()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="clusterPaComponentId">The initial value of <see cref = "BaseClusterSettingsNG.ClusterPaComponentId" />.</param>
        /// <param name="clusterRole">The initial value of <see cref = "BaseClusterSettingsNG.ClusterRole" />.</param>
        public MqttClusterSettings(string clusterPaComponentId, ClusterPaRole clusterRole) : base(clusterPaComponentId, clusterRole)
        {
        }
    }
}
