/*
 * Extends the base engine parameters with the MQTT RPC options: strict remote certificate checks,
 * fallback tenant, new-device settings, retained-message task count, cluster weight and print size
 * limit.
 */
using Dratavo.Connect.Protocols.Stacks.Base;

namespace Dratavo.Connect.Protocols.Stacks.MqttRpc
{
    public interface IMqttRpcMainEngineParameters : IMainEngineParameters
    {
        public bool UseStrictMqttClientRemoteCertValidation { get; }
        public string FallbackTenantId { get; }
        public NewDeviceSettings NewDeviceSettings { get; }
        public int NumRetainedMsgProcessingTasks { get; }

        public double ClusterPaWeight { get; }

        int MaxPrintEventRawDataSizeKb { get; }
    }
}
