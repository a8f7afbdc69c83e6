/*
 * Holds the process-wide MQTT RPC adapter state as one shared instance. It exposes the first
 * registered API definition and settings, the fallback tenant, the new-device settings and a
 * cluster weight. The cluster weight is written into the adapter info message after the base class
 * fills in its connection parameters.
 */
using System.Linq;
using Dratavo.IoT.Common;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc
{
    public class MqttRpcStateObject : BaseStateObject<MqttRpcApi, MqttRpcSettings, MqttRpcClusterSettings>
    {
        public static MqttRpcStateObject Instance { get; } = new();

        private MqttRpcStateObject() { }

        public string? FallbackTenantId { get; set; }

        public MqttRpcApi? Definitions
        {
            // Only the first dictionary entry is read, so with several registered APIs the others
            // are ignored. If no entry exists or the first is not an MqttRpcApi, the result is
            // null.
            get => ApiDefinitionsDictionary.Values.FirstOrDefault() as MqttRpcApi;
        }

        public override ComponentType PaComponentType => ComponentType.MqttRpcServer;

        public NewDeviceSettings NewDeviceSettings { get; set; } = NewDeviceSettings.Default;

        public double ClusterPaWeight { get; set; } = 1.0;

        public MqttRpcSettings? GetSettings()
        {
            return ApiSettingsDictionary.Values.FirstOrDefault() as MqttRpcSettings;
        }

        public override void GetInitialConnectionParameters(CommCommon.ProtocolAdapterInfoMessage protocolAdapterInfoMessage)
        {
            base.GetInitialConnectionParameters(protocolAdapterInfoMessage);
            protocolAdapterInfoMessage.ClusterPaWeight = ClusterPaWeight;
        }
    }
}
