using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Unicode;
using BlushingPenguin.JsonPath;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.JsonXmlUtilities;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.Protocols.Utilities.PADefinitions;
using PayloadParser = Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.Connect.Protocols.Stacks.Base.JsonParser;

/// <summary>
/// A utility class for parsing JSON strings.
/// </summary>
/// <remarks>
/// This new implementation uses spans to avoid allocations of new strings.
/// </remarks>
public class JsonParserUtilsNG
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
    private static readonly ArrayPool<char> ArrayPool = ArrayPool<char>.Shared;
    private const char EndpointParamPrefix = '{';
    private const char EndpointParamPostfix = '}';
    private const char PayloadParamPrefix = '(';
    private const char PayloadParamPostfix = ')';
    private const char AssignVariableParamPrefix = '{';
    private const char AssignVariableParamPostfix = '}';
    private const int MaxStackLimit = 1024; // Default .Net Stack Limit is 1 MB. However, 1024 chars at a time is is a more suitable limit here.

    private const int SpanStackSizeEndpointOrPayload = 512;
    private const int SpanStackSizeParameter = 256;
    private const int DefaultResizeMultiplier = 2;
    private const string PropertySpecialPath = "$.PROPERTY";
    private const string ValueSpecialPath = "$.VALUE";

    /// <summary>
    /// Gets the endpoint from a provided endpoint template
    /// and a dictionary of endpoint params.
    /// </summary>
    /// <param name="objects">
    /// A list of <see cref="BaseParserObject"/>s.
    /// </param>
    /// <param name="endpointParams">
    /// Parameters extracted from the XML.
    /// </param>
    /// <param name="endpointTemplate">
    /// The endpoint template for which the parameters need replacing.
    /// </param>
    /// <returns>
    /// When successful, the endpoint with parameters 
    /// replaced according to the provided dictionary.
    /// When unsuccessful, <see langword="null"/> is returned.
    /// </returns>
    /// <remarks>
    /// This implementation works with spans instead of strings to preserve memory.
    /// </remarks>
    public static string? GetEndpoint(IList<BaseParserObject> objects, Dictionary<string, string>? endpointParams, string? endpointTemplate)
    {
        // With no parameters the template is returned untouched, so any "{...}" placeholders
        // remain literally in the endpoint.
        if (string.IsNullOrWhiteSpace(endpointTemplate) || endpointParams == null || endpointParams.Count == 0)
        {
            return endpointTemplate;
        }

        // The cache is keyed by parameter description, so a value repeated in the template is
        // resolved from the parser objects only once per call.
        Dictionary<string, string> paramValueCache = [];
        (IList<BaseParserObject> objects, Dictionary<string, string> endpointParams, Dictionary<string, string> paramValueCache) state = (objects, endpointParams, paramValueCache);
        return ReplaceValuesInSpan(
            origin: endpointTemplate.AsSpan(),
            prefix: EndpointParamPrefix,
            postfix: EndpointParamPostfix,
            minBufferSize: SpanStackSizeEndpointOrPayload,
            state: state,
            replacementValueGetter: static (paramNameSpan, state) => GetParameterValueDuringReplacement(paramNameSpan, state.objects, state.endpointParams, state.paramValueCache));
    }

    /// <summary>
    /// Gets the payload from a provided payload template
    /// and a dictionary of payload params.
    /// </summary>
    /// <param name="objects">
    /// A list of <see cref="BaseParserObject"/>s.
    /// </param>
    /// <param name="payloadParams">
    /// Parameters extracted from the XML.
    /// </param>
    /// <param name="payloadTemplate">
    /// The payload template for which the parameters need replacing.
    /// </param>
    /// <param name="payloadHandlingFlag">
    /// Optional flag to specify special payload handling behavior.
    /// </param>
    /// <returns>
    /// When successful, the payload with parameters
    /// replaced according to the provided dictionary.
    /// When unsuccessful, <see langword="null"/> is returned.
    /// </returns>
    public static string? GetPayload(IList<BaseParserObject> objects, Dictionary<string, string>? payloadParams, string? payloadTemplate, PayloadParser.PayloadHandlingFlag payloadHandlingFlag)
    {
        if (string.IsNullOrWhiteSpace(payloadTemplate))
        {
            return payloadTemplate;
        }

        bool removeNullOrEmptyTokens = payloadHandlingFlag == PayloadParser.PayloadHandlingFlag.IgnoreMissingNullAndEmptyFields;
        if (payloadParams == null || payloadParams.Count == 0)
        {
            return removeNullOrEmptyTokens ? RemoveNullOrEmptyValueTokensFromJson(payloadTemplate.AsSpan(), payloadHandlingFlag) : payloadTemplate;
        }

        // Initialize space for next replacement in pooled heap memory if needed, else use stack
        char[]? resultMemory = null;
        try
        {
            bool shouldUseHeapMemory = UseHeapMemoryAtStart(payloadTemplate.AsSpan(), SpanStackSizeEndpointOrPayload);
            // The stackalloc must stay in this method's frame: the span outlives the helper calls,
            // and a buffer allocated inside a callee would be invalid once that callee returned.
            Span<char> result = shouldUseHeapMemory ? null : stackalloc char[SpanStackSizeEndpointOrPayload];
            if (shouldUseHeapMemory)
            {
                // The rented size is twice the template length rounded up to a multiple of 512.
                // Example: 300 chars gives 600, rounded to 1024.
                resultMemory = ArrayPool.Rent(GetNextMultipleGreaterThanOrEqualTo(payloadTemplate.Length * DefaultResizeMultiplier, SpanStackSizeEndpointOrPayload));
                result = resultMemory;
            }

            // Replacement can switch removeNullOrEmptyTokens on when a value was replaced with
            // null, so the flag is read again after this call.
            if (!TryReplaceResultInPlaceForPayload(ref result, resultMemory: ref resultMemory, ref removeNullOrEmptyTokens, objects, payloadParams, payloadTemplate, payloadHandlingFlag))
            {
                Log.Error("Error when replacing values in payload");
                return null;
            }

            return removeNullOrEmptyTokens ? RemoveNullOrEmptyValueTokensFromJson(result, payloadHandlingFlag) : result.ToString();
        }
        catch (Exception ex)
        {
            Log.Error("Exception when getting payload string", ex);
        }
        finally
        {
            // The array rented here, or a larger one swapped in by ResizeSpan, goes back to the
            // pool only after result has been turned into a string or bytes.
            if (resultMemory != null)
            {
                ArrayPool.Return(resultMemory);
            }
        }

        return null;
    }

    /// <summary>
    /// Gets the payload bytes from a provided payload template
    /// and a dictionary of payload params.
    /// </summary>
    /// <param name="objects">
    /// A list of <see cref="BaseParserObject"/>s.
    /// </param>
    /// <param name="payloadParams">
    /// Parameters extracted from the XML.
    /// </param>
    /// <param name="payloadTemplate">
    /// The payload template for which the parameters need replacing.
    /// </param>
    /// <param name="payloadHandlingFlag">
    /// Optional flag to specify special payload handling behavior.
    /// </param>
    /// <returns>
    /// When successful, the payload with parameters
    /// replaced according to the provided dictionary.
    /// When unsuccessful, <see langword="null"/> is returned.
    /// </returns>
    public static BytesMemoryWrapper? GetPayloadBytes(IList<BaseParserObject> objects, Dictionary<string, string>? payloadParams, string? payloadTemplate, PayloadParser.PayloadHandlingFlag payloadHandlingFlag)
    {
        if (string.IsNullOrWhiteSpace(payloadTemplate))
        {
            // A whitespace-only template is wrapped as-is. Only a null template yields null.
            return payloadTemplate != null ? new BytesMemoryWrapper(payloadTemplate.AsSpan()) : null;
        }

        bool removeNullOrEmptyTokens = payloadHandlingFlag == PayloadParser.PayloadHandlingFlag.IgnoreMissingNullAndEmptyFields;
        if (payloadParams == null || payloadParams.Count == 0)
        {
            return removeNullOrEmptyTokens ? new BytesMemoryWrapper(RemoveNullOrEmptyValueTokensFromJson(payloadTemplate.AsSpan(), payloadHandlingFlag).AsSpan()) : new BytesMemoryWrapper(payloadTemplate.AsSpan());
        }

        // Initialize space for next replacement in pooled heap memory if needed, else use stack
        char[]? resultMemory = null;
        try
        {
            bool shouldUseHeapMemory = UseHeapMemoryAtStart(payloadTemplate.AsSpan(), SpanStackSizeEndpointOrPayload);
            Span<char> result = shouldUseHeapMemory ? null : stackalloc char[SpanStackSizeEndpointOrPayload];
            if (shouldUseHeapMemory)
            {
                resultMemory = ArrayPool.Rent(GetNextMultipleGreaterThanOrEqualTo(payloadTemplate.Length * DefaultResizeMultiplier, SpanStackSizeEndpointOrPayload));
                result = resultMemory;
            }

            if (!TryReplaceResultInPlaceForPayload(ref result, resultMemory: ref resultMemory, ref removeNullOrEmptyTokens, objects, payloadParams, payloadTemplate, payloadHandlingFlag))
            {
                Log.Error("Error when replacing values in payload");
                return null;
            }

            // The BytesMemoryWrapper is built from result before the finally block returns the
            // pooled array, which assumes it does not keep a reference to that span.
            return removeNullOrEmptyTokens ? new BytesMemoryWrapper(RemoveNullOrEmptyValueTokensFromJson(result, payloadHandlingFlag).AsSpan()) : new BytesMemoryWrapper(result);
        }
        catch (Exception ex)
        {
            Log.Error("Exception when getting payload bytes", ex);
        }
        finally
        {
            if (resultMemory != null)
            {
                ArrayPool.Return(resultMemory);
            }
        }

        return null;
    }

    private static bool TryReplaceResultInPlaceForPayload(ref Span<char> result, ref char[] resultMemory, ref bool removeNullOrEmptyTokens, IList<BaseParserObject> objects, Dictionary<string, string> payloadParams, string payloadTemplate, PayloadParser.PayloadHandlingFlag payloadHandlingFlag)
    {
        try
        {
            Dictionary<string, string> parameterValueCache = [];

            (IList<BaseParserObject> objects, Dictionary<string, string> payloadParams, Dictionary<string, string> parameterValueCache, PayloadParser.PayloadHandlingFlag payloadHandlingFlag, ValueWrapper<bool> removeNullOrEmptyTokens) state = (objects, payloadParams, parameterValueCache, payloadHandlingFlag, new ValueWrapper<bool>(removeNullOrEmptyTokens));
            bool copiedIntoPlace = TryReplaceResultInPlace(
                                        ref result,
                                        ref resultMemory,
                                        origin: payloadTemplate.AsSpan(),
                                        prefix: PayloadParamPrefix,
                                        postfix: PayloadParamPostfix,
                                        minBufferSize: SpanStackSizeEndpointOrPayload,
                                        state: state,
                                        replacementValueGetter: static (paramNameSpan, state) =>
                                        {
                                            ReplacementValueWrapper? replacementValueWrapper = GetParameterValueDuringReplacement(paramNameSpan, state.objects, state.payloadParams, state.parameterValueCache);
                                            // Null or empty values, depending on the flag, are
                                            // written as the JSON literal null. This marks the
                                            // output for the removal pass that runs after all
                                            // replacements.
                                            if (replacementValueWrapper != null && ShouldReplaceNullOrEmptyValueTokens(replacementValueWrapper.ReplacementValue, state.payloadHandlingFlag))
                                            {
                                                replacementValueWrapper.ReplacementValue = "null";
                                                // The flag is stored in a reference wrapper because
                                                // the static lambda cannot write the caller's local.
                                                state.removeNullOrEmptyTokens.Value = replacementValueWrapper.TrimQuotesAroundPayloadParameterBrackets = true;
                                            }

                                            return replacementValueWrapper;
                                        });
            // The result is copied back through the ref parameter so the caller knows whether the
            // removal pass is needed.
            removeNullOrEmptyTokens = state.removeNullOrEmptyTokens.Value;
            return copiedIntoPlace;
        }
        catch (Exception ex)
        {
            Log.Error("Exception when replacing values in payload", ex);
        }

        return false;
    }

    /// <summary>
    /// Assigns the provided ETL parameters to setting values.
    /// </summary>
    /// <param name="node">
    /// The JSON node to extract values from.
    /// </param>
    /// <param name="etlParams">
    /// ETL rules taken from the base mapping XML.
    /// </param>
    /// <param name="objects">
    /// Parsed parser objects, whose settings are changed
    /// to hold the parsed extracted values.
    /// </param>
    public static void AssignEtlParameters(JsonNode node, Dictionary<string, string>? etlParams, IList<BaseParserObject> objects)
    {
        if (etlParams == null || etlParams.Count == 0)
        {
            return;
        }

        // One failing rule aborts the remaining rules. Values already assigned stay assigned.
        try // Catch if GetParameterValue throws an unexpected exception
        {
            // The value is the source description and the key is the destination. A null value is
            // skipped, so an existing setting is never cleared.
            foreach ((string destination, string sourcePathSpan) in etlParams)
            {
                string? paramValue = GetParameterValue(sourcePathSpan.AsSpan(), objects, node);
                if (paramValue == null)
                {
                    Log.Debug($"Failed to get parameter value at path '{sourcePathSpan}' from parser objects");
                    continue;
                }

                int dotIndex = destination.IndexOf('.');
                if (dotIndex != -1) // The destination is that of packages or pools
                {
                    // Only the first dot splits the destination, so "Pool.a.b" sets item "a.b" on
                    // the object named Pool.
                    if (dotIndex == 0 || dotIndex == destination.Length - 1) // Meaning the . is at start or end
                    {
                        Log.Debug($"Invalid destination '{destination}'");
                        continue;
                    }

                    string objName = destination.Substring(startIndex: 0, length: dotIndex);
                    string itemName = destination.Substring(startIndex: dotIndex + 1, destination.Length - dotIndex - 1);

                    if (!TrySetEtlValueInSpecificParserObject(objects, objName, itemName, paramValue))
                    {
                        Log.Debug($"Invalid object destination '{objName}' for item '{itemName}'");
                    }
                }
                else // The destination is a setting, which we grab from the first applicable match
                {
                    string propertyName = destination;
                    // The first SettingsNG object that accepts the value takes it. Later
                    // SettingsNG objects are not tried once one succeeds.
                    if (objects.FirstOrDefault(o => o is SettingsNG && o.TrySetValue(propertyName, paramValue, false)) == null)
                    {
                        Log.Debug($"Invalid destination '{propertyName}'");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("Exception when assigning ETL parameters", ex);
        }
    }

    /// <summary>
    /// Extracts the device type.
    /// </summary>
    /// <param name="node">
    /// The JSON node to extract values from.
    /// </param>
    /// <param name="config">
    /// Specific configuration for extracting devices.
    /// </param>
    /// <returns>
    /// A list of  <see cref="DiscoveredDevice"/> on success,
    /// <see langword="null"/> otherwise.
    /// </returns>
    public static List<DiscoveredDevice>? ExtractDevices(JsonNode node, IExtractDevicesJsonConfig config)
    {
        try
        {
            // Two special paths list the root object's property names or values instead of running
            // a JSON path query.
            List<string> deviceIds = config.DeviceIdPath switch
            {
                PropertySpecialPath => ExtractRootProperties(node),
                ValueSpecialPath => ExtractRootValues(node),
                _ => node.SelectTokens(config.DeviceIdPath).Select(static d => d.ToString()).ToList()
            };

            if (deviceIds.Count == 0)
            {
                Log.Error($"Query {config.DeviceIdPath} does not yield any devices");
                return null;
            }

            List<string>? apiDeviceIds = null;
            if (config.ApiDeviceIdPath != null)
            {
                // This throws when a match is not a string value. The catch below turns that into
                // a null result for the whole extraction.
                apiDeviceIds = node.SelectTokens(config.ApiDeviceIdPath).Select(static x => x.AsValue().GetValue<string>()).ToList();
            }

            List<string>? deviceTypes = null;
            if (config.DeviceTypeTemplate != null)
            {
                // This is for bypassing the cost of the T4 file
                // It bypasses the cost because it avoids deserializing the model into objects
                deviceTypes = BuildDeviceTypeFromTemplate(node, config.DeviceTypeTemplate);
            }
            else if (!string.IsNullOrWhiteSpace(config.DeviceTypePath))
            {
                deviceTypes = node.SelectTokens(config.DeviceTypePath).Select(static t => t.ToString()).ToList();
                if (deviceTypes.Count == 0 && !string.IsNullOrWhiteSpace(config.FallbackDeviceTypePath))
                {
                    deviceTypes = [.. node.SelectTokens(config.FallbackDeviceTypePath).Select(static t => t.ToString())];
                }
            }

            // Device type path takes precedence over the default device type
            if (deviceTypes == null || deviceTypes.Count == 0)
            {
                if (!string.IsNullOrWhiteSpace(config.DefaultDeviceType)) // Default device type is taken from the base mapping XML if exists
                {
                    deviceTypes = [.. deviceIds.Select(_ => config.DefaultDeviceType)];
                }
            }

            // Null can come from the deviceTypes initialization, or reassignment above 
            if (deviceTypes == null || deviceIds.Count != deviceTypes.Count)
            {
                Log.Error($"Queries {config.DeviceIdPath} and {config.DeviceTypePath} do not return an equal number of items");
                return null;
            }

            return deviceTypes
                .Select((t, i) =>
                {
                    string deviceType = t;
                    if (config.FormatDeviceType != null)
                    {
                        deviceType = config.FormatDeviceType(deviceType); // Our own formatters as applicable
                    }

                    var d = new DiscoveredDevice(deviceIds[i], deviceType);
                    // API IDs are optional per position. Missing trailing entries leave
                    // ApiDeviceId unset instead of failing.
                    if (apiDeviceIds != null && i < apiDeviceIds.Count)
                    {
                        d.ApiDeviceId = apiDeviceIds[i];
                    }

                    return d;
                })
                .ToList();
        }
        catch (Exception ex)
        {
            Log.Error("Exception when extracting device IDs and device types", ex);
        }

        return null;
    }

    private static List<string> BuildDeviceTypeFromTemplate(JsonNode node, DeviceTypeTemplate deviceTypeTemplate)
    {
        List<string> deviceTypes = [];
        List<string> deviceModels = [.. node.SelectTokens(deviceTypeTemplate.DeviceModelPath).Select(t => t.ToString())];
        List<string> apiVersions = [.. node.SelectTokens(deviceTypeTemplate.ApiVersionPath).Select(t=>t.ToString())];

        // Models and API versions are paired by index. If there are fewer versions than models,
        // indexing throws and ExtractDevices returns null.
        for (int i = 0; i < deviceModels.Count; i++)
        {
            // For example, Oem "X", model "M1" and version "2" give "X@@M1@@2".
            deviceTypes.Add($"{deviceTypeTemplate.Oem}@@{deviceModels[i]}@@{apiVersions[i]}");
        }

        return deviceTypes;
    }

    /// <summary>
    /// Replaces values from a given string source according to the provided prefix and postfix, 
    /// and a replacement getter delegate.
    /// </summary>
    /// <typeparam name="TState">
    /// The type of the state object to pass to the delegate.
    /// </typeparam>
    /// <param name="origin">
    /// The string from which to extract values, provided as a span.
    /// </param>
    /// <param name="prefix">
    /// The prefix that determines a value to be extracted.
    /// </param>
    /// <param name="postfix">
    /// The postfix that determines a value to be extracted.
    /// </param>
    /// <param name="minBufferSize">
    /// Estimated maximum expected size of the buffer, based on the origin in relation to the replacements.
    /// </param>
    /// <param name="state">
    /// State parameter that is passed to the <paramref name="replacementValueGetter"/> delegate.
    /// Should be a <see langword="struct"/> to minimize GC impact.
    /// </param>
    /// <param name="replacementValueGetter">
    /// A delegate that gets values from the origin, returning a <see cref="ReplacementValueWrapper"/> instance containing replacement parameters info. 
    /// A <see langword="null"/> <see cref="ReplacementValueWrapper.ReplacementValue"/>
    /// will lead to no replacement.
    /// </param>
    /// <returns>
    /// The string with replaced values.
    /// </returns>
    /// <remarks>
    /// On failure, returns <see langword="null"/>.
    /// </remarks>
    private static string? ReplaceValuesInSpan<TState>(ReadOnlySpan<char> origin, char prefix, char postfix, int minBufferSize, TState state, ReplacementValueGetter<TState> replacementValueGetter)
    {
        // Initialize space for next replacement in pooled heap memory if needed, else use stack
        char[]? resultMemory = null;
        try
        {
            bool shouldUseHeapMemory = UseHeapMemoryAtStart(origin, minBufferSize);
            Span<char> result = shouldUseHeapMemory ? null : stackalloc char[minBufferSize];
            if (shouldUseHeapMemory)
            {
                resultMemory = ArrayPool.Rent(GetNextMultipleGreaterThanOrEqualTo(origin.Length * DefaultResizeMultiplier, minBufferSize));
                result = resultMemory;
            }

            if (!TryReplaceResultInPlace<TState>(ref result, resultMemory: ref resultMemory, origin: origin, prefix: prefix, postfix: postfix, minBufferSize: minBufferSize, state: state, replacementValueGetter: replacementValueGetter))
            {
                Log.Error("Failed to replace values in span");
                return null;
            }

            return result.ToString();
        }
        catch (Exception ex)
        {
            Log.Error("Exception when replacing values in span", ex);
        }
        finally
        {
            if (resultMemory != null)
            {
                ArrayPool.Return(resultMemory);
            }
        }

        return null;
    }

    /// <summary>
    /// Walks the template once, copying the text before each delimited parameter and then its
    /// replacement into result, and growing result as needed. On success result is sliced to the
    /// exact final length. It returns false on an unmatched or misordered delimiter, and on any
    /// exception.
    /// </summary>
    private static bool TryReplaceResultInPlace<TState>(ref Span<char> result, ref char[] resultMemory, ReadOnlySpan<char> origin, char prefix, char postfix, int minBufferSize, TState state, ReplacementValueGetter<TState> replacementValueGetter)
    {
        try
        {
            ReadOnlySpan<char> intermediateSpan = origin;
            int prefixIndex;
            int postfixIndex;
            int currentPayloadLength = 0;

            // Returns a -1 if not found
            while ((prefixIndex = intermediateSpan.IndexOf(prefix)) != -1)
            {
                // The first postfix in the remaining span is used, so a nested or stray postfix
                // before the prefix makes the template invalid rather than being skipped.
                postfixIndex = intermediateSpan.IndexOf(postfix);
                if (postfixIndex == -1 || prefixIndex >= postfixIndex)
                {
                    Log.Error($"Invalid template: Parameter prefix must come before the parameter postfix");
                    return false;
                }

                ReadOnlySpan<char> valueBetweenDelimiters = GetValueBetweenDelimiters(intermediateSpan, prefixIndex, postfixIndex);
                ReplacementValueWrapper? replacementValueWrapper = replacementValueGetter.Invoke(valueBetweenDelimiters, state);
                string? replacementValue = replacementValueWrapper?.ReplacementValue;
                int replacementValueLength = replacementValue?.Length ?? 0;
                if (replacementValue == null)
                {
                    // With no replacement value, the prefix index is moved past the postfix, so
                    // the original "{name}" text, delimiters included, is copied through unchanged
                    // and parsing continues after it.
                    prefixIndex = postfixIndex + 1; // Skip to avoid recursion on failed replacement
                }
                else if (replacementValueWrapper!.TrimQuotesAroundPayloadParameterBrackets && ShouldTrimQuotesAroundParameter(intermediateSpan, prefixIndex, postfixIndex))
                {
                    // Widening the range by one on each side drops the surrounding quotes too, so
                    // "(p)" becomes a bare null instead of the string "null".
                    prefixIndex--; // Move before the first quote mark
                    postfixIndex++; // Move after the second quote mark
                }

                // The required size counts only the text copied so far, the text before the
                // parameter and the replacement. The remaining tail is sized separately after the
                // loop.
                ResizeSpanIfNeeded(ref result, ref resultMemory, minRequiredSize: currentPayloadLength + prefixIndex + replacementValueLength, bufferSize: minBufferSize);

                // Copy before parameter
                ReadOnlySpan<char> prependingSpan = intermediateSpan.Slice(0, prefixIndex);
                prependingSpan.CopyTo(result.Slice(currentPayloadLength, result.Length - currentPayloadLength));
                if (replacementValue != null)
                {
                    // Copy parameter replaced value
                    replacementValue.CopyTo(result.Slice(currentPayloadLength + prefixIndex, result.Length - (currentPayloadLength + prefixIndex)));
                }

                currentPayloadLength += prefixIndex + replacementValueLength;

                // Keep parsing after postfix
                intermediateSpan = intermediateSpan.Slice(postfixIndex + 1, intermediateSpan.Length - postfixIndex - 1);
            }

            // Copy remaining
            int requiredResultSize = currentPayloadLength + intermediateSpan.Length;
            // Sizing to the exact need with useMinSizeOnly avoids growing by the doubling factor
            // on the last copy.
            ResizeSpanIfNeeded(ref result, ref resultMemory, minRequiredSize: requiredResultSize, bufferSize: minBufferSize, useMinSizeOnly: true); // So the result is exactly the native array length, preventing unneeded copying
            intermediateSpan.CopyTo(result.Slice(currentPayloadLength, result.Length - currentPayloadLength));
            // Callers read result's length as the output length, so this slice must stay even when
            // the buffer is larger.
            result = result.Slice(0, requiredResultSize); // Caller should now know the final size
            return true;
        }
        catch (Exception ex)
        {
            Log.Error("Exception when replacing values in span", ex);
        }

        return false;
    }

    /// <summary>
    /// With native lists, items are not copied to new arrays until 
    /// after it reaches a certain size.
    /// As a heuristic to optimize speed, we will immediately use
    /// heap memory for large amounts of text or when the initial memory size will need to be too big.
    /// </summary>
    /// <param name="origin">The origin string.</param>
    /// <param name="minBufferSize">The minimum buffer size.</param>
    private static bool UseHeapMemoryAtStart(ReadOnlySpan<char> origin, int minBufferSize)
    {
        // Starts on the heap when the text plus a quarter of the buffer exceeds the buffer, or the
        // buffer exceeds MaxStackLimit. Example with 512: a template of 385 chars gives 385 + 128
        // = 513 > 512, so heap; 384 chars stays on the stack.
        return origin.Length + (minBufferSize / 4) > minBufferSize || minBufferSize > MaxStackLimit;
    }

    private static void ResizeSpanIfNeeded(ref Span<char> current, ref char[] currentMemory, int minRequiredSize, int bufferSize, bool useMinSizeOnly = false)
    {
        if (minRequiredSize > current.Length)
        {
            // Normal growth at least doubles the current length so repeated replacements don't
            // resize each time. With useMinSizeOnly the size is the exact requirement rounded to
            // the buffer multiple, used for the final copy.
            int newSize = GetNextMultipleGreaterThanOrEqualTo(useMinSizeOnly ? minRequiredSize : Math.Max(current.Length * DefaultResizeMultiplier, minRequiredSize), bufferSize);
            ResizeSpan(ref current, ref currentMemory, newSize);
        }
    }

    /// <summary>
    /// Rounds up to a multiple of commonMultiple, returning value unchanged when it already is one.
    /// Example: value 770, multiple 512 gives 770 - 258 + 512 = 1024. The multiple must be
    /// non-zero.
    /// </summary>
    private static int GetNextMultipleGreaterThanOrEqualTo(int value, int commonMultiple)
    {
        int modulus = value % commonMultiple;
        if (modulus == 0)
        {
            return value;
        }

        return value - modulus + commonMultiple;
    }

    /// <summary>
    /// Copies the whole current span into a newly rented array before returning the old array to
    /// the pool, so no data is read from a returned array. The old memory is returned only when it
    /// was rented, never when it was stack memory.
    /// </summary>
    private static void ResizeSpan(ref Span<char> current, ref char[] currentMemory, int newSize)
    {
        // ArrayPool.Rent may hand back an array longer than newSize, so current becomes at least
        // newSize long.
        char[] newMemory = ArrayPool.Rent(newSize);
        Span<char> resizedResult = newMemory;
        current.CopyTo(resizedResult);
        if (currentMemory != null)
        {
            ArrayPool.Return(currentMemory);
        }

        currentMemory = newMemory;
        current = resizedResult;
    }

    private static ReplacementValueWrapper? GetParameterValueDuringReplacement(ReadOnlySpan<char> paramNameSpan, IList<BaseParserObject> objects, Dictionary<string, string> paramDict, Dictionary<string, string> paramValueCache)
    {
        // Check for the parameter in the replacement dictionary
        string paramName = paramNameSpan.ToString();
        // A name that is not in the dictionary returns null, which leaves the placeholder text in
        // place.
        if (!paramDict.TryGetValue(paramName, out string? paramDescription))
        {
            return null;
        }

        // Get the value for the mapped parameter
        if (!paramValueCache.TryGetValue(paramDescription, out string? paramValue))
        {
            // A null result is cached as well, so a description that failed once is not looked up
            // again within the same template.
            paramValue = GetParameterValue(paramDescription.AsSpan(), objects);
            paramValueCache[paramDescription] = paramValue;
        }

        return new ReplacementValueWrapper(paramValue);
    }

    /// <summary>
    /// Gets the value of the provided parameter. Supports template parsing
    /// and variables, as well as JSON paths.
    /// </summary>
    /// <param name="parameterDescription">
    /// The parameter description from which the value is extracted.
    /// </param>
    /// <param name="objects">
    /// A list of <see cref="BaseParserObject"/>s.
    /// </param>
    /// <param name="node">
    /// The <see cref="JsonNode"/> to parse (if applicable), 
    /// or leave null to use the value from the parser objects.
    /// </param>
    /// <returns>
    /// A string.
    /// </returns>
    public static string? GetParameterValue(ReadOnlySpan<char> parameterDescription, IList<BaseParserObject> objects, JsonNode? node = null)
    {
        // The resolution order is: plain item name lookup, then variable assignment, then $BASE64
        // or $XML encoding, then JSON path selection, optionally on a node named before "::".
        ReadOnlySpan<char> resultSpan = parameterDescription;

        bool assignVariablesRequired = resultSpan.IndexOf(AssignVariableParamPrefix) != -1;    // Whether we go ahead and assign variables
        bool parseJsonPathRequired = resultSpan.IndexOf('$') != -1; // Going ahead and invoke this even if no JSON node is passed in, as we want the first matching parser object value when available
        if (!assignVariablesRequired && !parseJsonPathRequired)
        {
            // With no braces and no '$', the description is treated as a plain item name, resolved
            // from the first parser object that holds a non-null value.
            return GetFirstMatchingObjectFromParserObjects(objects, resultSpan.ToString())?.ToString();
        }

        if (assignVariablesRequired)
        {
            resultSpan = AssignVariables(resultSpan, objects); // Return early if nothing else is parsable
        }

        if (!parseJsonPathRequired)
        {
            return resultSpan.ToString();
        }

        // The check runs on the already-assigned text. Only the first parenthesised part is
        // encoded as UTF-8 Base64, and it replaces that part including the parentheses.
        if (resultSpan.IndexOf("$BASE64".AsSpan()) != -1)
        {
            string result = resultSpan.ToString().Replace(oldValue: "$BASE64", string.Empty);
            // If there are no parentheses, the indexes are -1 and the slice throws. Callers such
            // as GetParameterValueDuringReplacement do not catch here, so the exception reaches
            // their outer try.
            int prefix = resultSpan.IndexOf(PayloadParamPrefix);
            int postfix = resultSpan.IndexOf(PayloadParamPostfix);
            string valueToEncode = GetValueBetweenDelimiters(resultSpan, prefix, postfix).ToString(); // Get a param string between parentheses
            string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(valueToEncode));            // Split the param string, then encode all characters
            result = result.Replace($"{PayloadParamPrefix}{valueToEncode}{PayloadParamPostfix}", encoded); // Include parentheses
            return result;
        }

        if (resultSpan.IndexOf("$XML".AsSpan()) != -1)
        {
            string result = resultSpan.ToString().Replace(oldValue: "$XML", string.Empty);
            int prefix = resultSpan.IndexOf(PayloadParamPrefix);
            int postfix = resultSpan.IndexOf(PayloadParamPostfix);
            string valueToEncode = GetValueBetweenDelimiters(resultSpan, prefix, postfix).ToString();    // Get a param string between parentheses
            string xmlEncoded = JsonXmlUtils.JsonToXml(valueToEncode);                                  // Split the param string, then encode all characters
            result = result.Replace($"{PayloadParamPrefix}{valueToEncode}{PayloadParamPostfix}", xmlEncoded); // Include parentheses
            return result;
        }

        JsonNode? nodeToParseFrom = null;

        // Token names are expected to utilize a 2-colon delimiter -> "MyToken1::$.myJson.query.path.Blah[*].Keyword"
        int tokenDelimiterIndex = resultSpan.IndexOf("::".AsSpan());
        if (tokenDelimiterIndex != -1)
        {
            // Find the delimiters -> MyToken1::$.myJson.query.path.Blah[*].Keyword
            ReadOnlySpan<char> tokenNameSpan = resultSpan.Slice(0, tokenDelimiterIndex); // -> "MyToken1"

            // If there is a dot delimiter, search inside an object for corresponding value (MyObject.MyMagicNumber)
            int dotDelimiterIndex = tokenNameSpan.IndexOf('.');
            if (dotDelimiterIndex != -1)
            {
                string objName = tokenNameSpan.Slice(0, dotDelimiterIndex).ToString();
                string itemName = GetValueBetweenDelimiters(tokenNameSpan, dotDelimiterIndex, tokenDelimiterIndex).ToString();
                // When the stored value is not a JsonNode, the as-cast gives null, and the method
                // logs and returns null.
                nodeToParseFrom = GetObjectValueFromParserObjects(objects, objName, itemName) as JsonNode;
            }
            else // No dot delimiter means looking for a token where the item name is given (First("MyMagicNumber"))
            {
                // Get the token's value based on the name, provided it is in the list,
                // else leave as is
                string itemName = tokenNameSpan.ToString();
                nodeToParseFrom = GetFirstMatchingValueFromParserObjects<JsonNode>(objects, itemName);
            }

            // Replace the span to the remaining JSON query
            resultSpan = resultSpan.Slice(tokenDelimiterIndex + "::".Length, resultSpan.Length - tokenDelimiterIndex - "::".Length);
        }
        else if (node != null) // If we're going to use an "imported" node
        {
            nodeToParseFrom = node;
        }

        if (nodeToParseFrom == null)
        {
            Log.Error("Unable to parse JSON path: failed to find applicable JSON token");
            return null;
        }

        string query = resultSpan.ToString();

        // Custom functions that deal with the node level
        if (query == PropertySpecialPath)
        {
            return CreateJsonPathResult(ExtractRootProperties(nodeToParseFrom));
        }
        else if (query == ValueSpecialPath)
        {
            return CreateJsonPathResult(ExtractRootValues(nodeToParseFrom));
        }

        // Match all objects at the specified path
        return CreateJsonPathResult(nodeToParseFrom.SelectTokens(query).Select(t => t.ToString()).ToList());

        // Zero matches give null and one match gives its string. Several matches are serialized as
        // a JSON array string, for example ["a","b"].
        static string? CreateJsonPathResult<T>(List<T> list) where T : class => list.Count <= 1
                                                                    ? list.FirstOrDefault()?.ToString()
                                                                    : JsonSerializer.SerializeToNode(list)?.ToJsonString();
    }

    private static ReadOnlySpan<char> AssignVariables(ReadOnlySpan<char> parameterDescription, IList<BaseParserObject> objects)
    {
        // Braces inside a description are resolved before any JSON path, so "{Settings.Port}" text
        // can build the path or value. The parser object list is passed as the state.
        return ReplaceValuesInSpan(parameterDescription, prefix: AssignVariableParamPrefix, postfix: AssignVariableParamPostfix, minBufferSize: SpanStackSizeParameter, objects, (innerParamNameSpan, state) =>
        {
            // Determine if the query has JSON components
            int tokenDelimiterIndex = innerParamNameSpan.IndexOf("::".AsSpan(), StringComparison.Ordinal);
            ReadOnlySpan<char> actualParamNameSpan = tokenDelimiterIndex >= 0 ? innerParamNameSpan.Slice(0, tokenDelimiterIndex) : innerParamNameSpan;

            // Split only when the query exists, to save on memory
            string? queryValue = tokenDelimiterIndex >= 0 ? innerParamNameSpan.Slice(tokenDelimiterIndex + "::".Length, innerParamNameSpan.Length - tokenDelimiterIndex - "::".Length).ToString() : null;

            // Get the raw value from the parser object at the mapped variable name. Format would normally be in "{MAPNAME.CHILDMAPNAME}".
            // MAPNAME is equivalent to the parser object name (such as "Settings"),
            // while CHILDMAPNAME is equivalent to the parser object property (such as "Port").
            object? rawValue = GetRawObjectValue(actualParamNameSpan, objects, state);
            // A query after "::" applies only to JSON objects and arrays. For a JsonValue or a
            // non-JSON value the query is ignored and the raw value is returned whole.
            if (queryValue != null && // Use this if there's a JSON path detected
                rawValue is JsonNode node && node is not JsonValue) // When the raw value is a JSON object or array, select the token at the JSON query
            {
                // Ex: {Metadata::$.custom_data.power-state}, where the value of the matching DiscoveredDevice.Metadata is:
                //      {
                //          "custom_data": {
                //              "POST_hook_failed_Sources_Count": "2",
                //              "power-state": "2"
                //          }
                //      }
                // Will parse the query $.custom_data.power-state to the result -> 2
                return new ReplacementValueWrapper(node.SelectToken(queryValue)?.ToString());
            }

            // Otherwise, just return the object value as is
            return new ReplacementValueWrapper(rawValue is JsonNode jsonNode and not JsonValue ? jsonNode.ToJsonString(EncoderOptions) : rawValue?.ToString());
        });
    }

    /// <summary>
    /// A dotted name picks the first parser object with that exact name, where the text after the
    /// first dot is the item. An undotted name takes the first non-null value across all objects.
    /// </summary>
    private static object? GetRawObjectValue(ReadOnlySpan<char> nameSpan, IList<BaseParserObject> objects, IList<BaseParserObject> state)
    {
        object? rawValue = null;
        int objResolverDotIndex = nameSpan.IndexOf('.');
        if (objResolverDotIndex >= 0) // Dot extraction means we should use a specific parser object
        {
            // Match up the parser object with the first instance in the list
            string objectName = nameSpan.Slice(0, objResolverDotIndex).ToString();
            string itemName = nameSpan.Slice(objResolverDotIndex + 1).ToString();
            BaseParserObject? match = objects.FirstOrDefault(o => o.ParserObjectName == objectName);
            rawValue = match?.GetObjectValue(itemName);
        }
        else // Otherwise look for the closest match
        {
            string itemName = nameSpan.ToString();
            rawValue = GetFirstMatchingObjectFromParserObjects(state, itemName);
        }

        return rawValue;
    }

    /// <summary>
    /// Extracts all propery names.
    /// </summary>
    /// <param name="node">
    /// The JSON node to extract from.
    /// </param>
    /// <returns>
    /// The list of property names.
    /// </returns>
    private static List<string> ExtractRootProperties(JsonNode node) => ExtractFromRoot(node, static propertyNameKvp => propertyNameKvp.Key);

    /// <summary>
    /// Extracts all values.
    /// </summary>
    /// <param name="node">
    /// The token to extract from.
    /// </param>
    /// <returns>
    /// The list of values.
    /// </returns>
    private static List<string> ExtractRootValues(JsonNode node) => ExtractFromRoot(node, static propertyNameKvp => propertyNameKvp.Value?.ToString());

    /// <summary>
    /// Only a root that is a JSON object contributes. For an array or scalar root the list is
    /// empty.
    /// </summary>
    private static List<string> ExtractFromRoot(JsonNode node, Func<KeyValuePair<string, JsonNode?>, string?> selector) =>
        [..node.SelectTokens("$").Where(n => n is JsonObject).SelectMany(o => ((JsonObject)o).Select(selector))];

    private static ReadOnlySpan<char> GetValueBetweenDelimiters(ReadOnlySpan<char> intermediateSpan, int prefixIndex, int postfixIndex) =>
        intermediateSpan.Slice(prefixIndex + 1, postfixIndex - prefixIndex - 1);

    private static TValue? GetFirstMatchingValueFromParserObjects<TValue>(IList<BaseParserObject> objects, string itemName)
    {
        foreach (BaseParserObject parserObject in objects)
        {
            TValue? value = parserObject.GetValue<TValue>(itemName);
            if (value != null)
            {
                return value;
            }
        }

        return default(TValue);
    }

    private static object? GetFirstMatchingObjectFromParserObjects(IList<BaseParserObject> objects, string itemName)
    {
        foreach (BaseParserObject parserObject in objects)
        {
            object? value = parserObject.GetObjectValue(itemName);
            if (value != null)
            {
                return value;
            }
        }

        return null;
    }

    /// <summary>
    /// Gets the matching object, and then gets the value from it based on the item name.
    /// </summary>
    /// <param name="objects">
    /// A list of <see cref="BaseParserObject"/>s.
    /// </param>
    /// <param name="objName">
    /// The object name to look for.
    /// </param>
    /// <param name="itemName">
    /// The item name to look for.
    /// </param>
    private static object? GetObjectValueFromParserObjects(IList<BaseParserObject> objects, string objName, string itemName)
    {
        return GetSpecificParserObject(objects, objName)?.GetObjectValue(itemName);
    }

    private static bool TrySetEtlValueInSpecificParserObject(IList<BaseParserObject> objects, string objName, string itemName, string value)
    {
        if (objName == null)
        {
            Log.Error("Missing object name");
            return false;
        }

        BaseParserObject? matchingObj = GetSpecificParserObject(objects, objName);
        if (matchingObj == null)
        {
            Log.Error($"Failed to find ETL parser object with name '{objName}'");
            return false;
        }

        return matchingObj.TrySetValue(itemName, value, true);
    }

    private static BaseParserObject? GetSpecificParserObject(IList<BaseParserObject> objects, string objName)
    {
        if (objName != null)
        {
            return objects.FirstOrDefault(o => o.ParserObjectName == objName);
        }

        return null;
    }

    /// <summary>
    /// Quotes are trimmed only when the same quote character, double or single, sits right before
    /// the prefix and right after the postfix.
    /// </summary>
    private static bool ShouldTrimQuotesAroundParameter(ReadOnlySpan<char> currentPayloadSpan, int prefixIndex, int postfixIndex)
    {
        if (prefixIndex - 1 >= 0 && postfixIndex + 1 < currentPayloadSpan.Length)
        {
            char firstQuote = currentPayloadSpan[prefixIndex - 1];
            char secondQuote = currentPayloadSpan[postfixIndex + 1];
            if (firstQuote == secondQuote)
            {
                if (firstQuote == '"' || firstQuote == '\'')
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// RemoveNullValueTokens reacts only to null. RemoveEmptyValueTokens reacts to null or empty.
    /// </summary>
    private static bool ShouldReplaceNullOrEmptyValueTokens(string paramValue, PayloadParser.PayloadHandlingFlag payloadHandlingFlag) =>
                payloadHandlingFlag == PayloadParser.PayloadHandlingFlag.IgnoreMissingFields && paramValue == null
                || payloadHandlingFlag == PayloadParser.PayloadHandlingFlag.IgnoreMissingNullAndEmptyFields && string.IsNullOrEmpty(paramValue);

    private static string RemoveNullOrEmptyValueTokensFromJson(ReadOnlySpan<char> json, PayloadParser.PayloadHandlingFlag payloadHandlingFlag)
    {
        try
        {
            // The text is converted to bytes for parsing. If it is not valid JSON, the input is
            // returned unchanged.
            using var payloadMemoryWrapper = new BytesMemoryWrapper(json); // This function is meant to run before truncation
            JsonNode tokenToCheck = JsonNode.Parse(payloadMemoryWrapper.DataSegment)!;
            (from jve in tokenToCheck.GetAllValues()
             where jve.Value.IsNull() || (payloadHandlingFlag == PayloadParser.PayloadHandlingFlag.IgnoreMissingNullAndEmptyFields && string.IsNullOrEmpty(jve.ToString()))
             orderby jve.ArrayIndex descending
             select jve).ToList().ForEach(jve =>
             {
                 if (jve.ParentIsObject(out JsonObject? containingObject))
                 {
                     containingObject!.Remove(jve.PropertyName!);
                 }
                 else if (jve.ParentIsArray(out JsonArray? containingArray))
                 {
                     containingArray!.RemoveAt(jve.ArrayIndex!.Value);
                 }
             });

            return tokenToCheck.ToJsonString();
        }
        catch (Exception ex)
        {
            Log.Error($"Exception when removing null value tokens from JSON", ex);
        }

        return json.ToString();
    }

    /// <summary>
    /// Keeps track of a replacement value for parsing,
    /// as well as a specific directive for trimming quotes around parameter.
    /// </summary>
    private class ReplacementValueWrapper
    {
        public ReplacementValueWrapper(string result)
        {
            ReplacementValue = result;
        }

        public string ReplacementValue { get; set; }
        public bool TrimQuotesAroundPayloadParameterBrackets { get; set; }
    }

    /// <summary>
    /// A value wrapper for certain behaviors.
    /// </summary>
    /// <typeparam name="T">
    /// The primitive type to wrap. Should be a value type.
    /// </typeparam>
    private class ValueWrapper<T> where T : struct
    {
        public ValueWrapper()
        {
        }

        public ValueWrapper(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        /// <summary>
        /// A null wrapper converts to default(T) instead of throwing.
        /// </summary>
        public static implicit operator T(ValueWrapper<T> wrapper)
        {
            if (wrapper == null)
            {
                return default;
            }

            return wrapper.Value;
        }
    }

    private delegate ReplacementValueWrapper? ReplacementValueGetter<in TState>(ReadOnlySpan<char> valueBetweenDelimiters, TState state);

    private static JsonSerializerOptions EncoderOptions { get; } = new JsonSerializerOptions { Encoder = JavaScriptEncoder.Create(new TextEncoderSettings(UnicodeRanges.All)) };
}
