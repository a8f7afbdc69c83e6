/*
 * Two component customizations, one for MQTT and one for MQTT-RPC, parse JSON validation text into
 * their adapter-specific result types with Newtonsoft.Json and return it as the shared base
 * result. Each reports its component type so a caller can match it to an adapter. Only the MQTT
 * version also writes into the service config.
 */
using Newtonsoft.Json;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.Common.Clusterization.ValueObjects;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.Protocol;
using Dratavo.IoT.LoggingService.Models;
using System.Threading.Tasks;

namespace Dratavo.IoT.Installer.Common.Services.Clusterization;

/// <summary>
/// MQTT.
/// </summary>
public class MqttClusterizationCustomization : IComponentClusterizationCustomization
{
    /// <inheritdoc/>
    public ComponentType ComponentType => ComponentType.Mqtt;

    /// <inheritdoc/>
    public MqttProtocolAdapterValidationResult Deserialize(string validationResultText)
        => JsonConvert.DeserializeObject<MqttProtocolAdapterValidationResult>(validationResultText);

    /// <inheritdoc/>
    public ValueTask<ProtocolAdapterValidationResult> DeserializeValidateAndApplyResultsToConfig(string validationResultText, ServiceConfig config)
    {
        var specificResult = Deserialize(validationResultText);
        // Writes lowercase "true" or "false" explicitly, since bool.ToString() would give "True"
        // or "False".
        config.ConfigOverrides["useConnectTenantId"] = specificResult.UseTenantIdPrefix ? "true" : "false";
        // Completes synchronously; the explicit type argument upcasts the specific result so it
        // matches the declared base return type.
        return ValueTask.FromResult<ProtocolAdapterValidationResult>(specificResult);
    }
}

/// <summary>
/// MQTT-RPC.
/// </summary>
public class MqttRpcClusterizationCustomization : IComponentClusterizationCustomization
{
    /// <inheritdoc/>
    public ComponentType ComponentType => ComponentType.MqttRpc;

    /// <inheritdoc/>
    public MqttRpcProtocolAdapterValidationResult Deserialize(string validationResultText)
        => JsonConvert.DeserializeObject<MqttRpcProtocolAdapterValidationResult>(validationResultText);

    /// <inheritdoc/>
    public ValueTask<ProtocolAdapterValidationResult> DeserializeValidateAndApplyResultsToConfig(string validationResultText, ServiceConfig config)
        => ValueTask.FromResult<ProtocolAdapterValidationResult>(Deserialize(validationResultText));
}
