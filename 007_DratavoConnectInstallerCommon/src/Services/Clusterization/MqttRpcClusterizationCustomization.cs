/*
 * Turns validation result JSON into an MQTT RPC PA validation result; unlike the MQTT variant it
 * writes nothing to the service config.
 */
using Newtonsoft.Json;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Definitions;
using System.Threading.Tasks;

namespace Dratavo.Connect.Installer.Common.Services.Clusterization;

public class MqttRpcClusterizationCustomization : IComponentClusterizationCustomization
{
    public ComponentType ComponentType => ComponentType.MqttRpcPA;

    /// <summary>
    /// Deserializes the validation result
    /// </summary>
    public MqttRpcProtocolAdapterValidationResult? Deserialize(string? validationResultText)
    {
        // JSON text null yields a null result, which is returned as is.
        return JsonConvert.DeserializeObject<MqttRpcProtocolAdapterValidationResult>(validationResultText!);
    }

    /// <summary>
    /// Calls <see cref="Deserialize(string)"/> and returns the result
    /// </summary>
    public ValueTask<ProtocolAdapterValidationResult?> DeserializeValidateAndApplyResultsToConfig(string validationResultText, ServiceConfig config)
    {
        // No null check here: a null result goes to the caller, config is left untouched, and the
        // ValueTask completes synchronously.
        var validationResult = Deserialize(validationResultText);
        return ValueTask.FromResult<ProtocolAdapterValidationResult?>(validationResult);
    }
}
