using JetBrains.Annotations;

namespace Dratavo.Connect.Common.Clusterization;

/// <summary>
/// Adds the MQTT RPC tenant-prefix setting to the shared validation result.
/// </summary>
[PublicAPI]
public class MqttRpcProtocolAdapterValidationResult : ProtocolAdapterValidationResult
{
    /// <summary>
    ///     Indicates whether the topics should be prefixed by the TenantId, which is by default: dratavo/ or watchdog-test/
    /// </summary>
    public bool UseTenantIdPrefix { get; set; }
}
