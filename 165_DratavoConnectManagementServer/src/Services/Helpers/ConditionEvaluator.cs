/*
 * Evaluates a condition expression for one device or a batch of devices by rewriting it into
 * literal text for the logical expression evaluator. Data-point references are extracted from the
 * expression. The part of each reference before the separator is looked up in the device state
 * through the property service. PrepareExpression then substitutes the device type's internal id
 * for $DeviceType and the found values for the references. The batch path fetches each reference
 * for all devices first, then builds one prepared expression per device by position.
 */
using Dratavo.Connect.Common;

using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Helpers;
using Dratavo.Connect.ManagementServer.Services.Properties;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.Connect.SemanticEngine.Models.Data;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.Definitions;

namespace Dratavo.Connect.ManagementServer.Services.Helpers;

/// <summary>
/// Default implementation of <see cref="IConditionEvaluator"/> that evaluates condition expressions against device property values.
/// </summary>
public class ConditionEvaluator : IConditionEvaluator
{
    private readonly IPropertyService _propertyService;
    private readonly IDeviceTypesInMemoryService _deviceTypesInMemoryService;
    private static readonly char[] _separator = PropertyHelper.GetReferencePathSeperator();

    /// <summary>
    /// Initializes a new instance of the <see cref="ConditionEvaluator"/> class.
    /// </summary>
    /// <param name="propertyService"> Property service </param>
    /// <param name="deviceTypesInMemoryService"> Device types in mem service </param>
    public ConditionEvaluator(IPropertyService propertyService, IDeviceTypesInMemoryService deviceTypesInMemoryService)
    {
        _propertyService = propertyService;
        _deviceTypesInMemoryService = deviceTypesInMemoryService;
    }

    /// <inheritdoc />
    public bool Evaluate(StateLite state, IDevice device, ICondition condition)
    {
        // Distinct keeps ToDictionary from throwing on a reference that appears twice. A reference
        // whose property is not found maps to null and stays unsubstituted.
        var rawValues = LogicalExpressionEvaluator.ExtractDataPointReferences(condition.Expression)
            .Distinct()
            .ToDictionary(reference => reference, reference =>
            {
                // Only the first segment names the property to fetch. A second segment later
                // selects a part of the fetched JSON value in ReplaceReference.
                var backendRef = reference.Split(_separator)[0];
                return _propertyService.TryGetPropertyValue(state, backendRef, out var unwrapped) ? unwrapped : null;
            });

        // The success flag is discarded, and only the out value is returned.
        LogicalExpressionEvaluator.TryEvaluateExpression(PrepareExpression(condition.Expression, device, rawValues), out bool result);

        return result;
    }

    /// <inheritdoc />
    public IReadOnlyList<bool> EvaluateBatch(ICondition condition, IEnumerable<IDevice> devices, Dictionary<int, StateLite> deviceStates)
    {
        var allRefs = LogicalExpressionEvaluator.ExtractDataPointReferences(condition.Expression);

        // Single lookup per unique backendRef for all devices.
        var batchValues = allRefs.Distinct().ToDictionary(
            reference => reference,
            reference =>
            {
                var backendRef = reference.Split(_separator)[0];
                // Values are listed in device order, so entry i of each list belongs to the i-th
                // device. A device missing from deviceStates gets null. devices is enumerated once
                // per reference and again below, so it must yield the same order each time.
                return devices.Select(d =>
                    deviceStates.TryGetValue(d.Id, out var state) && _propertyService.TryGetPropertyValue(state, backendRef, out var v) ? v : null)
                    .ToList();
            });

        // Each device gets its own reference-to-value map, taken from column index of batchValues.
        LogicalExpressionEvaluator.TryEvaluateExpressions(
            devices.Select((device, index) => PrepareExpression(condition.Expression, device, batchValues.ToDictionary(kv => kv.Key, kv => kv.Value[index]))),
            out var results);

        return results;
    }

    /// <summary>
    /// Prepares the expression by substituting the device type and each resolved data point reference value.
    /// </summary>
    private string PrepareExpression(string template, IDevice device, IDictionary<string, string> rawValues)
    {
        // The device must have a device type id; reading Value of a null id throws
        // InvalidOperationException.
        var deviceType = _deviceTypesInMemoryService.FindById(device.DeviceTypeId!.Value);
        string result = template.Replace("$DeviceType", deviceType.InternalId);

        foreach ((var reference, var rawValue) in rawValues)
        {
            // Skipping null leaves the reference text in the expression unchanged.
            if (rawValue is not null)
            {
                result = ReplaceReference(result, reference, rawValue);
            }
        }

        return result;
    }

    private static string ReplaceReference(string expr, string reference, string rawValue)
    {
        var segments = reference.Split(_separator);

        // With a sub-segment, the raw value is parsed as JSON, and the second segment is passed to
        // GetValueOrDefault to get the text that replaces the whole reference. Segments after the
        // second are not used.
        if (segments.Length > 1)
        {
            var valueToReplace = JsonNode.Parse(rawValue);
            return expr.Replace(reference, valueToReplace.GetValueOrDefault<string>(segments[1]));
        }

        // Without a separator, the first segment is the whole reference. string.Replace
        // substitutes every occurrence of that text, including inside longer names that contain
        // it.
        return expr.Replace(segments[0], rawValue);
    }
}
