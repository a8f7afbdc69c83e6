/*
 * Holds adapter state in one shared instance: component type, new-device settings, cluster weight,
 * print size limit and fallback tenant. It also gives typed access to the registered API
 * definitions and settings. The validation runner and validation handler both pass Instance to
 * their bases.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;
using System.Linq;

namespace Dratavo.Connect.Protocols.Stacks.MqttRpc
{
    public class MqttRpcStateObject : BaseStateObject<MqttRpcApi, MqttRpcSettings, MqttRpcClusterSettings>
    {
        public override ComponentType PaComponentType => ComponentType.MqttRpcPA;

        public NewDeviceSettings NewDeviceSettings { get; set; } = NewDeviceSettings.Default;
        public double ClusterPaWeight { get; set; } = 1.0;

        public int MaxPrintEventRawDataSizeKb { get; set; } = 4;

        /// <summary>
        /// The constructor is private, so the static Instance is the only object.
        /// </summary>
        private MqttRpcStateObject()
        {
        }

        public string FallbackTenantId { get; set; }

        /// <summary>
        /// Takes the first registered definition, or null if none is registered or it is not an
        /// MqttRpcApi.
        /// </summary>
        public MqttRpcApi Definitions => ApiDefinitionsDictionary.Values.FirstOrDefault() as MqttRpcApi;

        public static MqttRpcStateObject Instance { get; } = new MqttRpcStateObject();

        public MqttRpcSettings GetSettings()
        {
            return ApiSettingsDictionary.Values.FirstOrDefault() as MqttRpcSettings;
        }

        public override void GetInitialConnectionParameters(CommCommon.ProtocolAdapterInfoMessage protocolAdapterInfoMessage)
        {
            base.GetInitialConnectionParameters(protocolAdapterInfoMessage);
            // Adds the cluster weight after the base fills the message; the default is 1.0.
            protocolAdapterInfoMessage.ClusterPaWeight = ClusterPaWeight;
        }
    }
}
