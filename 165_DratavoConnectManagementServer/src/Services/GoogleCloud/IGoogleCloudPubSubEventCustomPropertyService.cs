using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services.GoogleCloud;

/// <summary>
/// Fills custom event properties from predefined evaluators.
/// </summary>
public interface IGoogleCloudPubSubEventCustomPropertyService
{
    /// <summary>
    /// Evaluates a child event custom property using the provided evaluator code and device context.
    /// </summary>
    /// <param name="device">The device context.</param>
    /// <param name="propertyEvaluator">Enum value identifying which pre-defined property evaluator to use.</param>
    /// <returns>The evaluated property value, or null if the evaluator is not recognized.</returns>
    Task<string?> EvaluateCustomPropertyOrNullAsync(IDevice? device, GoogleCloudPubSubPropertyEvaluatorCode? propertyEvaluator);
}
