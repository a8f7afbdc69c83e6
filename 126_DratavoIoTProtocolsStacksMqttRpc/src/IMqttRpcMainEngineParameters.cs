/*
 * Extends the base engine parameters with MQTT RPC options: strict client certificate checking, a
 * fallback tenant, new-device settings, a retained-message task count and a cluster weight.
 */
using Dratavo.IoT.Protocols.Stacks.Base;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc
{
    public interface IMqttRpcMainEngineParameters : IMainEngineParameters
    {
        bool UseStrictMqttClientRemoteCertValidation { get; }
        string? FallbackTenantId { get; }

        NewDeviceSettings NewDeviceSettings { get; }

        int NumRetainedMsgProcessingTasks { get; }

        double ClusterPaWeight { get; }
    }
}
