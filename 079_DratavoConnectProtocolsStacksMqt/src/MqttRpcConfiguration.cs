/*
 * Holds the MQTT-RPC settings bound from configuration; ConfigurationKeyName maps each property to
 * its key, and initializers supply defaults when a key is absent.
 */
using Microsoft.Extensions.Configuration;
using Dratavo.Connect.Protocols.Stacks.Base;

namespace Dratavo.Connect.Protocols.Stacks.MqttRpc
{
    public class MqttRpcConfiguration : BaseConfiguration, IMqttRpcMainEngineParameters
    {
        [ConfigurationKeyName("fallbackTenantId")]
        public string? FallbackTenantId { get; set; }

        [ConfigurationKeyName("newDeviceSettings")]
        public NewDeviceSettings? NewDeviceSettings { get; set; }

        /// <summary>
        /// Read from the key "strict_validation" and passed to the MQTT connection; it is true
        /// unless configuration sets it false.
        /// </summary>
        [ConfigurationKeyName("strict_validation")]
        public bool UseStrictMqttClientRemoteCertValidation { get; set; } = true;

        [ConfigurationKeyName("numRetainedMsgProcessingTasks")]
        public int NumRetainedMsgProcessingTasks { get; set; } = DefaultNumRetainedMsgProcessingTasks;

        [ConfigurationKeyName("clusterPaWeight")]
        public double ClusterPaWeight { get; set; } = 1;

        [ConfigurationKeyName("maxPrintEventRawDataSizeKb")]
        public int MaxPrintEventRawDataSizeKb { get; set; } = 4;

        public const int DefaultNumRetainedMsgProcessingTasks = 1;
    }
}
