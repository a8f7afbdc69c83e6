/*
 * Turns validation result JSON into an MQTT PA validation result and records its tenant ID prefix
 * flag in the given service config's overrides.
 */
using Newtonsoft.Json;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Definitions;
using System.Threading.Tasks;

namespace Dratavo.Connect.Installer.Common.Services.Clusterization;

public class MqttClusterizationCustomization : IComponentClusterizationCustomization
{
    public ComponentType ComponentType => ComponentType.MqttPA;

    /// <summary>
    /// Deserializes the validation result
    /// </summary>
    public MqttProtocolAdapterValidationResult? Deserialize(string? validationResultText)
    {
        // JSON text null yields a null result; the null-forgiving operator only silences the
        // compiler and does not guard a null argument.
        return JsonConvert.DeserializeObject<MqttProtocolAdapterValidationResult>(validationResultText!);
    }

    /// <summary>
    /// Calls <see cref="Deserialize(string)"/> and additionally applies the tenant ID prefix setting to the config
    /// </summary>
    public ValueTask<ProtocolAdapterValidationResult?> DeserializeValidateAndApplyResultsToConfig(string validationResultText, ServiceConfig config)
    {
        var validationResult = Deserialize(validationResultText)!;
        // Stored as the lowercase text "true" or "false" under useConnectTenantId; a null
        // deserialized result makes this line throw.
        config.ConfigOverrides["useConnectTenantId"] = validationResult.UseTenantIdPrefix ? "true" : "false";
        return ValueTask.FromResult<ProtocolAdapterValidationResult?>(validationResult);
    }
}
