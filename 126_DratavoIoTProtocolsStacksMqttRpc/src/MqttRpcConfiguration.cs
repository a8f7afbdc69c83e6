/*
 * Holds the MQTT RPC settings read from configuration, mapping each property to its configuration
 * key and giving defaults, and exposes them to the engine runner through the engine-parameter
 * interface.
 */
using Dratavo.IoT.Protocols.Stacks.Base;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc
{
    using Microsoft.Extensions.Configuration;

    public class MqttRpcConfiguration : BaseConfiguration, IMqttRpcMainEngineParameters
    {
        public const int DefaultNumRetainedMsgProcessingTasks = 1;

        // fallback tenant Id
        [ConfigurationKeyName("fallbackTenantId")]
        public string FallbackTenantId { get; set; }

        // new device settings
        [ConfigurationKeyName("newDeviceSettings")]
        public NewDeviceSettings NewDeviceSettings { get; set; }

        // strict CA chain validation
        [ConfigurationKeyName("strict_validation")]
        public bool UseStrictMqttClientRemoteCertValidation { get; set; } = true;

        /// <summary>
        /// Defaults to one processing task when the key is absent; the runner passes this value to
        /// the message handler's constructor.
        /// </summary>
        [ConfigurationKeyName("numRetainedMsgProcessingTasks")]
        public int NumRetainedMsgProcessingTasks { get; set; } = DefaultNumRetainedMsgProcessingTasks;

        [ConfigurationKeyName("clusterPaWeight")]
        public double ClusterPaWeight { get; set; } = 1d;
    }
}
