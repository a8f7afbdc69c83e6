/*
 * Holds MQTT adapter state as a process-wide singleton: new-device settings, cluster weight, the
 * legacy tenant toggle and a fallback tenant id, layered over the base state object. The
 * validation runner and the validation handler both pass Instance to their bases, so they share
 * this one object.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;
using System.Linq;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt
{
    public class MqttStateObject : BaseStateObject<MqttApi, MqttSettings, MqttClusterSettings>
    {
        /// <summary>
        /// Private, so Instance is the only object of this type.
        /// </summary>
        private MqttStateObject()
        {
        }

        public override ComponentType PaComponentType => ComponentType.MqttPA;

        public NewDeviceSettings NewDeviceSettings { get; set; } = NewDeviceSettings.Default;

        public double ClusterPaWeight { get; set; } = 1.0;
        public bool? UseTenantIdLegacy { get; set; } = null;

        public string FallbackTenantId { get; set; }

        public static MqttStateObject Instance { get; } = new MqttStateObject();

        public override void GetInitialConnectionParameters(CommCommon.ProtocolAdapterInfoMessage protocolAdapterInfoMessage)
        {
            base.GetInitialConnectionParameters(protocolAdapterInfoMessage);

            // Only an explicit true sets the flag; null and false both leave the message's toggle
            // as it was.
            if (UseTenantIdLegacy == true)
            {
                protocolAdapterInfoMessage.MqttPa25HasLegacyTenantIdToggle = true;
            }

            protocolAdapterInfoMessage.ClusterPaWeight = ClusterPaWeight;
        }

        public MqttSettings GetSettings()
        {
            // Returns null when the dictionary is empty or its first value is not MqttSettings;
            // with several entries, the result depends on the dictionary's enumeration order.
            return ApiSettingsDictionary.Values.FirstOrDefault() as MqttSettings;
        }
    }
}
