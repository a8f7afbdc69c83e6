/*
 * Declares the settings the MQTT engine reads beyond the shared engine parameters: tenant-id
 * handling, processing task counts, certificate checking, new-device and buffered-status options,
 * and a cluster weight.
 */
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt;

public interface IMqttMainEngineParameters : IMainEngineParameters
{
    /// <summary>
    /// Nullable, so an unset value can be told apart from an explicit false.
    /// </summary>
    bool? UseTenantIdLegacy { get; }
    string? FallbackTenantId { get; }
    int NumIncomingMsgProcessingTasks { get; }
    int NumRetainedMsgProcessingTasks { get; }
    bool UseGcMonitor { get; }
    bool UseStrictMqttClientRemoteCertValidation { get; }
    NewDeviceSettings NewDeviceSettings { get; }
    BufferedStatusMessageConfig BufferedStatusMessageConfig { get; }
    double ClusterPaWeight { get; }
}
