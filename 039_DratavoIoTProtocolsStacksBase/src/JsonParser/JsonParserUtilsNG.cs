// ReSharper disable disable

using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Unicode;

using BlushingPenguin.JsonPath;

using Serilog;

using Dratavo.IoT.Common.Extensions.JsonExtensions;
using Dratavo.IoT.Common.JsonXmlUtilities;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.String;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser;
using Dratavo.IoT.Protocols.Utilities.PADefinitions;

namespace Dratavo.IoT.Protocols.Stacks.Base.JsonParser;
using PayloadHandlingFlag = Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser.PayloadHandlingFlag;

/// <summary>
/// Fills text templates with values looked up in a list of parser objects, and uses JSON to set
/// object values and to list discovered devices. GetEndpoint and GetPayload find delimited
/// parameter names and map each one through a dictionary to a description. They resolve the
/// description with GetParameterValue and write the result into a char buffer that starts on the
/// stack and moves to pooled arrays as it grows. A description may itself contain {name} variables,
/// a $BASE64 or $XML wrapper, or a JSON path on a node taken from the objects. Depending on the
/// PayloadHandlingFlag, payload output is reparsed to drop null or empty values.
/// </summary>
public class JsonParserUtilsNG
{
    /// <summary>
    /// Endpoint placeholders are written {name} and payload placeholders (name); variables inside a
    /// parameter description use {name} again.
    /// </summary>
    private const char EndpointParamPrefix = '{';
    private const char EndpointParamPostfix = '}';
    private const char PayloadParamPrefix = '(';
    private const char PayloadParamPostfix = ')';
    private const char AssignVariableParamPrefix = '{';
    private const char AssignVariableParamPostfix = '}';
    /// <summary>
    /// Buffers larger than this many chars are never stack-allocated; see UseHeapMemoryAtStart.
    /// </summary>
    private const int MaxStackLimit = 1024;
    /// <summary>
    /// Initial stack buffer sizes; they are also the multiple to which every rented buffer size is
    /// rounded up.
    /// </summary>
    private const int SpanStackSizeEndpointOrPayload = 512;
    private const int SpanStackSizeParameter = 256;
    private const int DefaultResizeMultiplier = 2;

    /// <summary>
    /// These path values are not passed to the JSON path engine: $.PROPERTY yields the root
    /// object's property names and $.VALUE yields their values as strings.
    /// </summary>
    private const string PropertySpecialPath = "$.PROPERTY";
    private const string ValueSpecialPath = "$.VALUE";

    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodInfo.GetCurrentMethod()!.DeclaringType!);
    /// <summary>
    /// Each array rented from this pool is returned in the finally block of the method that owns
    /// the buffer, after any swap made by a resize.
    /// </summary>
    private static readonly ArrayPool<char> ArrayPool = ArrayPool<char>.Shared;

    private static JsonSerializerOptions EncoderOptions { get; } = new()
    {
        Encoder = JavaScriptEncoder.Create(new TextEncoderSettings(UnicodeRanges.All))
    };

    /// <summary>
    /// Replaces each {name} whose name is a key of endpointParams with the resolved value of its
    /// description. Names not in the dictionary, or whose value resolves to null, stay in the
    /// output with their braces. Example: "devices/{id}/state" with id mapped to "deviceId", where
    /// an object returns 42 for deviceId, gives "devices/42/state". The result is null if the
    /// braces are unbalanced or out of order.
    /// </summary>
    public static string GetEndpoint(IList<BaseParserObject> objects, Dictionary<string, string> endpointParams, string endpointTemplate)
    {
        // A blank template or an empty dictionary returns the template unchanged and allocates no
        // buffer.
        if (string.IsNullOrWhiteSpace(endpointTemplate)
            || (endpointParams == null || endpointParams.Count == 0))
        {
            return endpointTemplate;
        }

        // The cache lives for one call, so a description used by several placeholders is resolved
        // once; the lambda reads everything from its state argument.
        Dictionary<string, string> paramValueCache = new();
        (IList<BaseParserObject>, Dictionary<string, string>, Dictionary<string, string>) state = (objects, endpointParams, paramValueCache);

        return ReplaceValuesInSpan(
            endpointTemplate,
            EndpointParamPrefix,
            EndpointParamPostfix,
            SpanStackSizeEndpointOrPayload,
            state,
            (paramNameSpan, state) =>
            {
                return GetParameterValueDuringReplacement(paramNameSpan, state.Item1, state.Item2, state.Item3);
            });
    }

    /// <summary>
    /// Works like GetEndpoint but with (name) placeholders and an optional JSON cleanup. With
    /// RemoveFields, parameters that resolve to null become a bare null literal, and the reparse
    /// runs only if at least one did. With RemoveEmptyFields, null or empty values become null and
    /// the reparse always runs. Returns null on unbalanced delimiters or on any exception.
    /// </summary>
    public static string? GetPayload(IList<BaseParserObject> objects, Dictionary<string, string> payloadParams, string payloadTemplate,
        PayloadHandlingFlag payloadHandlingFlag)
    {
        if (string.IsNullOrWhiteSpace(payloadTemplate))
        {
            return payloadTemplate;
        }

        var removeNullOrEmptyTokens = payloadHandlingFlag == PayloadHandlingFlag.RemoveEmptyFields;

        // With no parameters there is nothing to substitute, so only RemoveEmptyFields triggers
        // cleanup here; RemoveFields reacts only to parameters that resolved to null.
        if (payloadParams == null || payloadParams.Count == 0)
        {
            return !removeNullOrEmptyTokens
                ? payloadTemplate
                : RemoveNullOrEmptyValueTokensFromJson(payloadTemplate, payloadHandlingFlag);
        }

        // Holds the pooled array behind result, if any; the replacement may swap it for a larger
        // one through the ref, so the finally returns whichever array is current.
        char[]? resultMemory = null;

        try
        {
            // Templates longer than 384 chars start in a rented array sized to twice their length,
            // rounded up to a multiple of 512 (e.g. 400 chars → 800 → 1024); shorter templates use
            // a 512-char stack buffer.
            var useHeapMemoryAtStart = UseHeapMemoryAtStart(payloadTemplate, SpanStackSizeEndpointOrPayload);
            var result = useHeapMemoryAtStart ? null : stackalloc char[SpanStackSizeEndpointOrPayload];

            if (useHeapMemoryAtStart)
            {
                resultMemory = ArrayPool.Rent(GetNextMultipleGreaterThanOrEqualTo(payloadTemplate.Length * DefaultResizeMultiplier,
                    SpanStackSizeEndpointOrPayload));
                result = resultMemory;
            }

            // On return, removeNullOrEmptyTokens has been overwritten with whether cleanup is
            // needed, and result has been sliced to the filled length.
            if (!TryReplaceResultInPlaceForPayload(ref result!, ref resultMemory!, ref removeNullOrEmptyTokens, objects, payloadParams,
                    payloadTemplate, payloadHandlingFlag))
            {
                Log.Error("Error when replacing values in payload");
                return null;
            }

            // Both branches read result before the finally hands the rented array back to the
            // pool.
            return !removeNullOrEmptyTokens
                ? result.ToString()
                : RemoveNullOrEmptyValueTokensFromJson(result, payloadHandlingFlag);
        }
        catch (Exception ex)
        {
            Log.Error("Exception when getting payload string", ex);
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
    /// Follows the same flow as GetPayload but wraps the output in a BytesMemoryWrapper; a null
    /// template gives null, and a whitespace-only template is wrapped unchanged.
    /// </summary>
    public static BytesMemoryWrapper? GetPayloadBytes(IList<BaseParserObject> objects, Dictionary<string, string> payloadParams,
        string payloadTemplate, PayloadHandlingFlag payloadHandlingFlag)
    {
        if (string.IsNullOrWhiteSpace(payloadTemplate))
        {
            return payloadTemplate == null
                ? null
                : new BytesMemoryWrapper(payloadTemplate);
        }

        var removeNullOrEmptyTokens = payloadHandlingFlag == PayloadHandlingFlag.RemoveEmptyFields;
        if (payloadParams == null || payloadParams.Count == 0)
        {
            return !removeNullOrEmptyTokens
                ? new BytesMemoryWrapper(payloadTemplate)
                : new BytesMemoryWrapper(RemoveNullOrEmptyValueTokensFromJson(payloadTemplate, payloadHandlingFlag));
        }

        char[]? resultMemory = null;

        try
        {
            var useHeapMemoryAtStart = UseHeapMemoryAtStart(payloadTemplate, SpanStackSizeEndpointOrPayload);
            var result = useHeapMemoryAtStart ? null : stackalloc char[SpanStackSizeEndpointOrPayload];

            if (useHeapMemoryAtStart)
            {
                resultMemory = ArrayPool.Rent(GetNextMultipleGreaterThanOrEqualTo(payloadTemplate.Length * DefaultResizeMultiplier,
                    SpanStackSizeEndpointOrPayload));
                result = resultMemory;
            }

            if (!TryReplaceResultInPlaceForPayload(ref result!, ref resultMemory!, ref removeNullOrEmptyTokens, objects, payloadParams,
                    payloadTemplate, payloadHandlingFlag))
            {
                Log.Error("Error when replacing values in payload");
                return null;
            }

            return !removeNullOrEmptyTokens
                ? new BytesMemoryWrapper(result)
                : new BytesMemoryWrapper(RemoveNullOrEmptyValueTokensFromJson(result, payloadHandlingFlag));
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

    /// <summary>
    /// Runs the (name) replacement and decides, per parameter, whether its value becomes a JSON
    /// null. When ShouldReplaceNullOrEmptyValueTokens matches, the value becomes the text null and
    /// matching quotes around the placeholder are dropped, so "(x)" yields null rather than "null".
    /// Returns false on template errors or exceptions.
    /// </summary>
    private static bool TryReplaceResultInPlaceForPayload(scoped ref Span<char> result,
        ref char[] resultMemory, ref bool removeNullOrEmptyTokens, IList<BaseParserObject> objects, Dictionary<string, string> payloadParams,
        string payloadTemplate, PayloadHandlingFlag payloadHandlingFlag)
    {
        try
        {
            Dictionary<string, string> paramValueCache = new();
            // This is a reference type, so the flag set inside the lambda, which only receives a
            // copy of the state tuple, is visible here afterwards. Starting from the incoming
            // value keeps RemoveEmptyFields requesting cleanup even when no parameter changed.
            ValueWrapper<bool> hasUpdatedParameter = new(removeNullOrEmptyTokens);
            (
                IList<BaseParserObject> objects,
                Dictionary<string, string> payloadParams,
                Dictionary<string, string> paramValueCache,
                PayloadHandlingFlag payloadHandlingFlag,
                ValueWrapper<bool> hasUpdatedParameter ) state
                = (objects, payloadParams, paramValueCache, payloadHandlingFlag, hasUpdatedParameter);
            var isReplaced = TryReplaceResultInPlace(ref result!, ref resultMemory, payloadTemplate, PayloadParamPrefix, PayloadParamPostfix, SpanStackSizeEndpointOrPayload, state, (
                paramNameSpan, state) =>
            {
                var parameterValue = GetParameterValueDuringReplacement(paramNameSpan, state.objects, state.payloadParams, state.paramValueCache);

                if (parameterValue != null && ShouldReplaceNullOrEmptyValueTokens(parameterValue.ReplacementValue, state.payloadHandlingFlag))
                {
                    parameterValue.ReplacementValue = "null";
                    // Sets both the cleanup flag and the quote-trimming flag to true.
                    state.hasUpdatedParameter.Value = parameterValue.TrimQuotesAroundPayloadParameterBrackets = true;
                }

                return parameterValue;
            });
            
            // Reported back to the caller through the ref parameter.
            removeNullOrEmptyTokens = hasUpdatedParameter.Value;

            return isReplaced;
        }
        catch (Exception ex)
        {
            Log.Error("Exception when replacing values in payload", ex);
        }

        return false;
    }

    /// <summary>
    /// Resolves each description in etlParams against the objects, with node as the default JSON
    /// source for paths, and writes the value to the destination named by the key. A key "Obj.item"
    /// targets the parser object named Obj; a key without a dot is offered to SettingsNG objects in
    /// list order. Null values and invalid destinations are logged at debug level and skipped. An
    /// exception stops processing of the remaining entries.
    /// </summary>
    public static void AssignEtlParameters(JsonNode node, Dictionary<string, string>? etlParams, IList<BaseParserObject> objects)
    {
        if (etlParams == null || etlParams.Count == 0)
        {
            return;
        }

        try
        {
            foreach (var (param, paramLocation) in etlParams)
            {
                var paramValue = GetParameterValue(paramLocation, objects, node);
                if (paramValue == null)
                {
                    Log.Debug($"Failed to get parameter value at path '{paramLocation}' from parser objects");
                    continue;
                }

                // Only the first dot splits the key: "A.b.c" gives object A and item "b.c".
                var dotIndex = param.IndexOf('.');

                if (dotIndex != -1)
                {
                    //Dot(.) is located at the beginning or the end of the variable.
                    if (dotIndex == 0 || dotIndex == param.Length - 1)
                    {
                        Log.Debug($"Invalid destination '{param}'");
                        continue;
                    }

                    var objectDest = param.Substring(0, dotIndex);
                    var itemDest = param.Substring(dotIndex + 1, param.Length - dotIndex - 1);

                    if (!TrySetEtlValueInSpecificParserObject(objects, objectDest, itemDest, paramValue))
                    {
                        Log.Debug($"Invalid object destination '{objectDest}' for item '{itemDest}'");
                    }

                    continue;
                }

                //No dot
                var propertyName = param;
                // FirstOrDefault stops at the first SettingsNG whose TrySetValue returns true, so
                // later objects are not touched; null means no object accepted the value.
                if (objects.FirstOrDefault(o => o is SettingsNG && o.TrySetValue(propertyName, paramValue, false)) == null)
                {
                    Log.Debug($"Invalid destination '{propertyName}'");
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error("Exception when assigning ETL parameters", ex);
        }
    }

    /// <summary>
    /// Reads device ids and device types from the node and pairs them by index into
    /// DiscoveredDevice instances. Returns null when no id is found, when the type list is missing
    /// or differs in length from the id list, or on any exception. A token under ApiDeviceIdPath
    /// that is not a string value makes GetValue&lt;string&gt; throw, which also lands in the
    /// catch.
    /// </summary>
    public static List<DiscoveredDevice>? ExtractDevices(JsonNode node, IExtractDevicesJsonConfig config)
    {
        try
        {
            // The two special paths read the root object's keys or values; any other path is
            // evaluated as a JSON path, and each token is converted to a string.
            var deviceIds = config.DeviceIdPath switch
            {
                PropertySpecialPath => ExtractRootProperties(node),
                ValueSpecialPath => ExtractRootValues(node),
                _ => node.SelectTokens(config.DeviceIdPath).Select(d => d.ToString()).ToList()
            };

            if (deviceIds.Count == 0)
            {
                Log.Error($"Query {config.DeviceIdPath} does not yield any devices");
                return null;
            }

            List<string>? apiDeviceIds = null;
            if (config.ApiDeviceIdPath != null)
            {
                apiDeviceIds = node.SelectTokens(config.ApiDeviceIdPath).Select(x => x.AsValue().GetValue<string>()).ToList();
            }

            List<string>? deviceTypes = null;

            // Type sources are tried in this order: the template, then DeviceTypePath, then
            // FallbackDeviceTypePath if the first path matched nothing, then DefaultDeviceType
            // repeated once per id.
            if (config.DeviceTypeTemplate != null)
            {
                deviceTypes = BuildDeviceTypeFromTemplate(node, config.DeviceTypeTemplate);
            }
            else if (!string.IsNullOrWhiteSpace(config.DeviceTypePath))
            {
                deviceTypes = node.SelectTokens(config.DeviceTypePath).Select(t => t.ToString()).ToList();

                if (deviceTypes.Count == 0 && !string.IsNullOrWhiteSpace(config.FallbackDeviceTypePath))
                {
                    deviceTypes = node.SelectTokens(config.FallbackDeviceTypePath).Select(t => t.ToString()).ToList();
                }
            }

            if (deviceTypes == null || deviceTypes.Count == 0)
            {
                if (!string.IsNullOrWhiteSpace(config.DefaultDeviceType))
                {
                    deviceTypes = deviceIds.Select(_ => config.DefaultDeviceType).ToList();
                }
            }

            // The equal-count check guards the lookup deviceIds[i] below.
            if (deviceTypes == null || deviceIds.Count != deviceTypes.Count)
            {
                Log.Error($"Queries {config.DeviceIdPath} and {config.DeviceTypePath} do not return an equal number of items");
                return null;
            }

            // Example: ids ["a","b"] and types ["t1","t2"] give devices (a,t1) and (b,t2). A
            // shorter apiDeviceIds list leaves the later devices without an ApiDeviceId.
            return deviceTypes.Select((t, i) =>
            {
                var raw = t; // avoid modifying the item in enumeration
                var formatted = config.FormatDeviceType != null ? config.FormatDeviceType(raw) : raw;
                var device = new DiscoveredDevice(deviceIds[i], formatted);
                if (apiDeviceIds != null && i < apiDeviceIds.Count)
                {
                    device.ApiDeviceId = apiDeviceIds[i];
                }

                return device;
            }).ToList();
        }
        catch (Exception ex)
        {
            Log.Error("Exception when extracting device IDs and device types", ex);
        }

        return null;
    }

    private static List<string> BuildDeviceTypeFromTemplate(JsonNode node, DeviceTypeTemplate deviceTypeTemplate)
    {
        var result = new List<string>();

        var deviceModelValues = node.SelectTokens(deviceTypeTemplate.DeviceModelPath)
            .Select(t => t.ToString())
            .ToList();

        var versions = node.SelectTokens(deviceTypeTemplate.ApiVersionPath)
            .Select(t => t.ToString())
            .ToList();

        for (var i = 0; i < deviceModelValues.Count; i++)
        {
            result.Add($"{deviceTypeTemplate.Oem}@@{deviceModelValues[i]}@@{versions[i]}");
        }

        return result;
    }

    /// <summary>
    /// Allocates the working buffer, runs TryReplaceResultInPlace and returns the filled part as a
    /// new string, or null on failure. The buffer starts on the stack unless UseHeapMemoryAtStart
    /// decides otherwise. Any rented array is returned in the finally, after the string has been
    /// created.
    /// </summary>
    private static string? ReplaceValuesInSpan<TState>(scoped ReadOnlySpan<char> origin, char prefix, char postfix, int minBufferSize, TState state,
        ReplacementValueGetter<TState> replacementValueGetter)
    {
        char[]? resultMemory = null;

        try
        {
            var useHeapMemoryAtStart = UseHeapMemoryAtStart(origin, minBufferSize);

            var result = useHeapMemoryAtStart ? null : stackalloc char[minBufferSize];
            if (useHeapMemoryAtStart)
            {
                // Rents twice the input length, rounded up to a multiple of minBufferSize, to
                // leave room for replacements longer than their placeholders.
                resultMemory = ArrayPool.Rent(GetNextMultipleGreaterThanOrEqualTo(origin.Length * DefaultResizeMultiplier, minBufferSize));
                result = resultMemory;
            }

            if (!TryReplaceResultInPlace(ref result!, ref resultMemory!, origin, prefix, postfix, minBufferSize, state,
                    replacementValueGetter))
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
    /// Scans origin from left to right. For each prefix...postfix pair, the getter receives the
    /// name between them, the text before the pair is copied to result, the replacement is
    /// appended, and scanning resumes after the postfix. A null wrapper or a null value keeps the
    /// placeholder text as it is. Delimiters cannot nest. result and resultMemory may be swapped
    /// for larger buffers; on success result is sliced to the written length.
    /// </summary>
    private static bool TryReplaceResultInPlace<TState>(scoped ref Span<char> result, ref char[] resultMemory, scoped ReadOnlySpan<char> origin,
        char prefix, char postfix, int minBufferSize, TState state, ReplacementValueGetter<TState> replacementValueGetter)
    {
        try
        {
            var intermediateSpan = origin;
            var resultLength = 0;

            int prefixIndex, postfixIndex;
            while ((prefixIndex = intermediateSpan.IndexOf(prefix)) != -1)
            {
                // The first postfix in the remaining text is used, so a postfix that appears
                // before the next prefix fails the whole template instead of being skipped.
                postfixIndex = intermediateSpan.IndexOf(postfix);
                if (postfixIndex == -1 || prefixIndex >= postfixIndex)
                {
                    Log.Error("Invalid template: Parameter prefix must come before the parameter postfix");
                    return false;
                }

                var paramNameSpan = GetValueBetweenDelimiters(intermediateSpan, prefixIndex, postfixIndex);

                var replacementValueWrapper = replacementValueGetter(paramNameSpan, state);
                var replacement = replacementValueWrapper?.ReplacementValue;
                // Length of the text to insert; zero when the placeholder is kept.
                var replacementValueLengthPlusOne = (replacement?.Length ?? 0);

                // Moving prefixIndex past the postfix makes the copy below include the whole
                // placeholder, so it passes through unchanged.
                if (replacement == null)
                {
                    prefixIndex = postfixIndex + 1;
                }
                else if (replacementValueWrapper.TrimQuotesAroundPayloadParameterBrackets &&
                         ShouldTrimQuotesAroundParameter(intermediateSpan, prefixIndex, postfixIndex))
                {
                    // Widening the bounds by one char on each side drops the enclosing quotes: the
                    // copy stops before the opening quote, and scanning resumes after the closing
                    // one. Example: in {"a":"(x)"} the prefix moves from 6 to 5 and the postfix
                    // from 8 to 9, giving {"a":null}.
                    prefixIndex--;
                    postfixIndex++;
                }

                // Grows the buffer before writing; the required size counts what is already
                // written, the text to copy and the replacement.
                ResizeSpanIfNeeded(ref result!, ref resultMemory!, resultLength + prefixIndex + replacementValueLengthPlusOne, minBufferSize);

                intermediateSpan[..prefixIndex].CopyTo(result[resultLength..]);
                if (replacement == null)
                {
                    resultLength += prefixIndex;
                }
                else
                {
                    replacement.CopyTo(result[(resultLength + prefixIndex)..]);
                    resultLength += prefixIndex + replacementValueLengthPlusOne;
                }

                // Slicing off the consumed part keeps the IndexOf results relative to the
                // unscanned tail.
                intermediateSpan = intermediateSpan[(postfixIndex + 1)..];
            }

            var finalLength = resultLength + intermediateSpan.Length;
            // The final grow uses the exact required size rounded to the buffer multiple, without
            // doubling, because no further writes follow.
            ResizeSpanIfNeeded(ref result!, ref resultMemory!, finalLength, minBufferSize, useMinSizeOnly: true);

            intermediateSpan.CopyTo(result[resultLength..]);
            result = result[..finalLength];

            return true;
        }
        catch (Exception ex)
        {
            Log.Error("Exception when replacing values in span", ex);
        }

        return false;
    }

    /// <summary>
    /// Chooses a rented array when the input plus a quarter of the buffer would not fit, or when
    /// the buffer exceeds MaxStackLimit. With a 512 buffer this means inputs longer than 384 chars;
    /// with 256, inputs longer than 192.
    /// </summary>
    private static bool UseHeapMemoryAtStart(scoped ReadOnlySpan<char> origin, int minBufferSize)
    {
        return origin.Length + (minBufferSize / 4) /* assumption / educated guess */ > minBufferSize
               || minBufferSize > MaxStackLimit;
    }

    /// <summary>
    /// Does nothing when current already has room. Otherwise it grows to double the current length,
    /// or to minRequiredSize if that is larger, rounded up to a multiple of bufferSize. Example:
    /// length 512 needing 600 becomes 1024; with useMinSizeOnly, a need of 1100 becomes 1536.
    /// </summary>
    private static void ResizeSpanIfNeeded(scoped ref Span<char> current, ref char[] currentMemory, int minRequiredSize, int bufferSize,
        bool useMinSizeOnly = false)
    {
        if (minRequiredSize > current.Length)
        {
            var newSize = GetNextMultipleGreaterThanOrEqualTo(
                useMinSizeOnly ? minRequiredSize : Math.Max(current.Length * DefaultResizeMultiplier, minRequiredSize), bufferSize);
            ResizeSpan(ref current, ref currentMemory, newSize);
        }
    }

    /// <summary>
    /// Rounds value up to a multiple of commonMultiple: 800 with 512 gives 1024, 1024 stays 1024,
    /// and 0 stays 0.
    /// </summary>
    private static int GetNextMultipleGreaterThanOrEqualTo(int value, int commonMultiple)
    {
        var remainder = value % commonMultiple;
        if (remainder == 0)
        {
            return value;
        }

        return value - remainder + commonMultiple;
    }

    /// <summary>
    /// Rents newSize chars, copies the whole old buffer, returns the old array if there was one,
    /// and points both refs at the new array. A stack buffer has no array and is simply left
    /// behind. The new span covers the whole rented array, so its length can exceed newSize.
    /// </summary>
    private static void ResizeSpan(ref Span<char> current, ref char[] currentMemory, int newSize)
    {
        var newResultMemory = ArrayPool.Rent(newSize);
        var newResult = new Span<char>(newResultMemory);

        current.CopyTo(newResult);
        if (currentMemory != null)
        {
            ArrayPool.Return(currentMemory);
        }

        currentMemory = newResultMemory;
        current = newResult;
    }

    /// <summary>
    /// Maps a placeholder name to its description through paramDict; an unknown name returns null,
    /// so the placeholder is kept. Results are cached by description, null ones included, so
    /// repeats within one template are resolved once.
    /// </summary>
    private static ReplacementValueWrapper? GetParameterValueDuringReplacement(ReadOnlySpan<char> paramNameSpan, IList<BaseParserObject> objects,
        Dictionary<string, string> paramDict, Dictionary<string, string> paramValueCache)
    {
        var paramName = paramNameSpan.ToString();
        if (!paramDict.TryGetValue(paramName, out var paramLocation))
        {
            return null;
        }

        if (!paramValueCache.TryGetValue(paramLocation, out var value))
        {
            value = GetParameterValue(paramLocation, objects);
            paramValueCache[paramLocation] = value;
        }

        return new ReplacementValueWrapper(value);
    }

    /// <summary>
    /// Resolves a parameter description to a string. Plain text without braces or $ is an item name
    /// looked up across the objects. {name} variables are substituted first, and if no $ is present
    /// the substituted text is the result. $BASE64(...) and $XML(...) transform the text inside the
    /// parentheses. Otherwise the description is an optional "Obj.item::" or "item::" source
    /// followed by a JSON path, evaluated against that source or against node.
    /// </summary>
    public static string? GetParameterValue(ReadOnlySpan<char> parameterDescription, IList<BaseParserObject> objects, JsonNode? node = null)
    {
        var source = parameterDescription;

        // Only the presence of these characters selects the mode, so a literal { or $ anywhere in
        // the description switches to the templated paths.
        var hasBraces = source.IndexOf('{') != -1;
        var hasDollar = source.IndexOf('$') != -1;

        if (!hasBraces && !hasDollar)
        {
            return GetFirstMatchingObjectFromParserObjects(objects, source.ToString())?.ToString();
        }

        if (hasBraces)
        {
            // A failed substitution returns a null string, which converts to an empty span, so the
            // result further on is empty text.
            source = AssignVariables(source, objects);
        }

        if (!hasDollar)
        {
            return source.ToString();
        }

        // The marker is removed, the text between the first '(' and the first ')' is encoded as
        // UTF-8 Base64, and the parenthesised text is replaced by that encoding; e.g.
        // "$BASE64(ab)" gives "YWI=".
        if (source.IndexOf("$BASE64") != -1)
        {
            var withPostfixRemoved = source.ToString().Replace("$BASE64", string.Empty);
            var prefixIndex = source.IndexOf('(');
            var postfixIndex = source.IndexOf(')');
            var intermediateValue = GetValueBetweenDelimiters(source, prefixIndex, postfixIndex).ToString();
            var base64Value = Convert.ToBase64String(Encoding.UTF8.GetBytes(intermediateValue));
            return withPostfixRemoved.Replace("(" + intermediateValue + ")", base64Value);
        }

        // Same steps as $BASE64, but the parenthesised text is passed to JsonXmlUtils.JsonToXml.
        if (source.IndexOf("$XML") != -1)
        {
            var withPostfixRemoved = source.ToString().Replace("$XML", string.Empty);
            var prefixIndex = source.IndexOf('(');
            var postfixIndex = source.IndexOf(')');
            var intermediateValue = GetValueBetweenDelimiters(source, prefixIndex, postfixIndex).ToString();
            var base64Value = JsonXmlUtils.JsonToXml(intermediateValue);
            return withPostfixRemoved.Replace("(" + intermediateValue + ")", base64Value);
        }

        // A "::" splits off the JSON source. "Obj.item::$.a" reads item from the object named Obj,
        // and "item::$.a" takes the first object exposing item as a JsonNode; the remaining "$.a"
        // is the path. Without "::" the node argument is used.
        var jsonSourceSeparatorIndex = source.IndexOf("::");
        if (jsonSourceSeparatorIndex != -1)
        {
            var jsonSourceSpan = source[..jsonSourceSeparatorIndex];

            var jsonSourceDotIndex = jsonSourceSpan.IndexOf('.');
            if (jsonSourceDotIndex != -1)
            {
                var objName = jsonSourceSpan[..jsonSourceDotIndex].ToString();
                var objItemName = GetValueBetweenDelimiters(jsonSourceSpan, jsonSourceDotIndex, jsonSourceSeparatorIndex).ToString();
                // A value that is not a JsonNode becomes null here and ends in the error below.
                node = GetObjectValueFromParserObjects(objects, objName, objItemName) as JsonNode;
            }
            else
            {
                var objItemName = jsonSourceSpan.ToString();
                node = GetFirstMatchingValueFromParserObjects<JsonNode>(objects, objItemName);
            }

            source = source[(jsonSourceSeparatorIndex + "::".Length)..];
        }

        if (node == null)
        {
            Log.Error("Unable to parse JSON path: failed to find applicable JSON token");
            return null;
        }

        // The special paths are matched only against the whole remaining text.
        var pathStr = source.ToString();
        if (pathStr == PropertySpecialPath)
        {
            return CreateJsonPathResult(ExtractRootProperties(node));
        }

        if (pathStr == ValueSpecialPath)
        {
            return CreateJsonPathResult(ExtractRootValues(node));
        }

        return CreateJsonPathResult(node.SelectTokens(pathStr).Select(t => t.ToString()).ToList());
    }

    /// <summary>
    /// Zero matches give null, one match gives that match as a string, and two or more give a JSON
    /// array of their strings, e.g. ["a","b"].
    /// </summary>
    private static string? CreateJsonPathResult<T>(List<T> list)
    {
        return list.Count <= 1
            ? list.FirstOrDefault()?.ToString()
            : JsonSerializer.SerializeToNode(list)?.ToJsonString();
    }

    /// <summary>
    /// Replaces {name} or {name::path} inside a description, where name is either "Obj.item" for a
    /// specific object or an item looked up across all objects. With ::path and a JSON object or
    /// array value, the path selects the text to insert. Other JSON objects and arrays are inserted
    /// as JSON text, and any other value via ToString. Unresolved names keep their braces.
    /// </summary>
    private static ReadOnlySpan<char> AssignVariables(ReadOnlySpan<char> parameterDescription, IList<BaseParserObject> objects)
    {
        return ReplaceValuesInSpan(
            parameterDescription,
            AssignVariableParamPrefix,
            AssignVariableParamPostfix,
            SpanStackSizeParameter,
            objects,
            (innerParamNameSpan, state) =>
            {
                // Ordinal search; a name without "::" has no restrictor.
                var separatorIndex = innerParamNameSpan.IndexOf("::", StringComparison.Ordinal);
                var itemNameSpan = separatorIndex >= 0
                    ? innerParamNameSpan[..separatorIndex]
                    : innerParamNameSpan;

                var propertyRestrictor = separatorIndex < 0
                    ? null
                    : innerParamNameSpan[(separatorIndex + "::".Length)..].ToString();

                var variableValue = GetRawObjectValue(itemNameSpan, objects, state);

                // The restrictor applies only to JSON objects and arrays; a JsonValue skips both
                // branches and is inserted through ToString.
                if (propertyRestrictor != null &&
                    variableValue is JsonNode nodeValue && nodeValue is not JsonValue)
                {
                    return new ReplacementValueWrapper(nodeValue.SelectToken(propertyRestrictor)
                        ?.ToString());
                }

                if (variableValue is JsonNode json and not JsonValue)
                {
                    return new ReplacementValueWrapper(json.ToJsonString(EncoderOptions));
                }

                return new ReplacementValueWrapper(variableValue?.ToString());
            });
    }

    /// <summary>
    /// With a dot, the first dot separates the object name from the item name, and only the first
    /// object with that ParserObjectName is queried. Without a dot, each object in state is queried
    /// in order and the first non-null value wins.
    /// </summary>
    private static object? GetRawObjectValue(ReadOnlySpan<char> nameSpan, IList<BaseParserObject> objects,
        IList<BaseParserObject> state)
    {
        var dotIndex = nameSpan.IndexOf('.');
        if (dotIndex >= 0)
        {
            var objectName = nameSpan[..dotIndex].ToString();
            var itemName = nameSpan[(dotIndex + 1)..].ToString();
            return objects.FirstOrDefault(o => o.ParserObjectName == objectName)?.GetObjectValue(itemName);
        }

        var itemNameStr = nameSpan.ToString();
        return GetFirstMatchingObjectFromParserObjects(state, itemNameStr);
    }

    private static List<string> ExtractRootProperties(JsonNode node)
    {
        return ExtractFromRoot(node, propertyNameKvp => propertyNameKvp.Key);
    }

    private static List<string> ExtractRootValues(JsonNode node)
    {
        return ExtractFromRoot(node, propertyNameKvp => propertyNameKvp.Value?.ToString());
    }

    /// <summary>
    /// Applies selector to each property of the root when the root is a JSON object; any other root
    /// gives an empty list. Null property values produce null entries in $.VALUE results.
    /// </summary>
    private static List<string> ExtractFromRoot(JsonNode node, Func<KeyValuePair<string, JsonNode?>, string?> selector)
    {
        return node.SelectTokens("$")
            .Where(n => n is JsonObject)
            .SelectMany(o => o.AsObject().Select(selector))
            .ToList()!;
    }

    /// <summary>
    /// Returns the text strictly between the two indexes; e.g. "a(bc)d" with 1 and 4 gives "bc".
    /// </summary>
    private static ReadOnlySpan<char> GetValueBetweenDelimiters(ReadOnlySpan<char> intermediateSpan, int prefixIndex, int postfixIndex)
    {
        return intermediateSpan.Slice(prefixIndex + 1, postfixIndex - prefixIndex - 1);
    }

    /// <summary>
    /// Returns the first non-null GetValue&lt;TValue&gt; result in list order, or default when no
    /// object yields one.
    /// </summary>
    [return: MaybeNull]
    private static TValue GetFirstMatchingValueFromParserObjects<TValue>(IList<BaseParserObject> objects, string itemName)
    {
        foreach (var parserObject in objects)
        {
            var value = parserObject.GetValue<TValue>(itemName);
            if (value != null)
            {
                return value;
            }
        }

        return default;
    }

    private static object? GetFirstMatchingObjectFromParserObjects(IList<BaseParserObject> objects, string itemName)
    {
        foreach (var parserObject in objects)
        {
            var value = parserObject.GetObjectValue(itemName);
            if (value != null)
            {
                return value;
            }
        }

        return null;
    }

    /// <summary>
    /// Null when no object carries that name.
    /// </summary>
    private static object? GetObjectValueFromParserObjects(IList<BaseParserObject> objects, string objName, string itemName)
    {
        return GetSpecificParserObject(objects, objName)?.GetObjectValue(itemName);
    }

    /// <summary>
    /// Looks up the object by name and delegates to its TrySetValue with true, unlike the
    /// SettingsNG path in AssignEtlParameters, which passes false; a missing name or object is
    /// logged as an error and returns false.
    /// </summary>
    private static bool TrySetEtlValueInSpecificParserObject(IList<BaseParserObject> objects, string? objName, string itemName, string value)
    {
        if (objName == null)
        {
            Log.Error("Missing object name");
            return false;
        }

        var specificParserObject = GetSpecificParserObject(objects, objName);
        if (specificParserObject == null)
        {
            Log.Error($"Failed to find ETL parser object with name '{objName}'");
            return false;
        }

        return specificParserObject.TrySetValue(itemName, value, true);
    }

    /// <summary>
    /// Returns the first object whose ParserObjectName equals objName exactly; a null name gives
    /// null.
    /// </summary>
    private static BaseParserObject? GetSpecificParserObject(IList<BaseParserObject> objects, string? objName)
    {
        return objName != null ? objects.FirstOrDefault(o => o.ParserObjectName == objName) : null;
    }

    /// <summary>
    /// True only when the characters just before the prefix and just after the postfix both exist
    /// and are the same double or single quote; mismatched quotes such as "(x)' are left alone.
    /// </summary>
    private static bool ShouldTrimQuotesAroundParameter(ReadOnlySpan<char> currentPayloadSpan, int prefixIndex, int postfixIndex)
    {
        if (prefixIndex - 1 >= 0 && postfixIndex + 1 < currentPayloadSpan.Length)
        {
            char previousChar = currentPayloadSpan[prefixIndex - 1],
                nextChar = currentPayloadSpan[postfixIndex + 1];
            if (previousChar == nextChar)
            {
                if (previousChar is '"' or '\'')
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static bool ShouldReplaceNullOrEmptyValueTokens(string? paramValue, PayloadHandlingFlag payloadHandlingFlag)
    {
        //Ideally errors like empty body would be a better criteria marker, however there are a lot of protocol implementations out there
        //that doesn't throw such errors, so we need this config flag in order to deal with them.
        return ((payloadHandlingFlag == PayloadHandlingFlag.RemoveFields) && paramValue == null)
               || ((payloadHandlingFlag == PayloadHandlingFlag.RemoveEmptyFields) && string.IsNullOrEmpty(paramValue));
    }

    /// <summary>
    /// Parses the text as JSON, removes every value that is JSON null and, with RemoveEmptyFields,
    /// every value whose text is empty, then serializes the rest. If parsing or removal throws, the
    /// input is returned unchanged as a string.
    /// </summary>
    private static string RemoveNullOrEmptyValueTokensFromJson(ReadOnlySpan<char> json, PayloadHandlingFlag payloadHandlingFlag)
    {
        try
        {
            using BytesMemoryWrapper wrapper = new(json);

            var resultNode = JsonNode.Parse(wrapper.DataSegment)!;

            resultNode.GetAllValues()
                .Where(jve => { return jve.Value.IsNull() || payloadHandlingFlag == PayloadHandlingFlag.RemoveEmptyFields && jve.ToString().IsNullOrEmpty(); })
                //We don't iterate and remove the entries at the same time as the result can sometimes be unexpected.
                .OrderByDescending(jve => jve.ArrayIndex)
                .ToList()
                .ForEach(jve =>
                {
                    if (jve.ParentIsObject(out var jsonObject))
                    {
                        jsonObject!.Remove(jve.PropertyName!);
                        return;
                    }

                    // Array entries are removed in the descending index order set above, so
                    // removing index 3 before index 1 keeps index 1 pointing at the intended
                    // element.
                    if (jve.ParentIsArray(out var jsonArray))
                    {
                        jsonArray!.RemoveAt(jve.ArrayIndex!.Value);
                    }
                });

            return resultNode.ToJsonString()!;
        }
        catch (Exception ex)
        {
            Log.Error("Exception when removing null value tokens from JSON", ex);
        }

        return json.ToString();
    }

    /// <summary>
    /// Carries one replacement and whether the quotes around its placeholder should be dropped; the
    /// payload path changes both after the lookup.
    /// </summary>
    private class ReplacementValueWrapper
    {
        public ReplacementValueWrapper(string? result)
        {
            ReplacementValue = result;
        }

        public string? ReplacementValue { get; set; }

        public bool TrimQuotesAroundPayloadParameterBrackets { get; set; }
    }

    /// <summary>
    /// Mutable box that lets a value type be shared by reference between a lambda and its caller;
    /// converting a null wrapper to T gives default(T).
    /// </summary>
    private class
        ValueWrapper<T> where T : struct
    {
        public ValueWrapper()
        {
        }

        public ValueWrapper(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        public static implicit operator T(ValueWrapper<T>? wrapper)
        {
            if (wrapper == null)
            {
                return default;
            }

            return wrapper.Value;
        }
    }

    /// <summary>
    /// Callback for TryReplaceResultInPlace: it receives the text between the delimiters and the
    /// caller's state, and returning null or a null value keeps the placeholder.
    /// </summary>
    private delegate ReplacementValueWrapper? ReplacementValueGetter<in TState>(scoped ReadOnlySpan<char> valueBetweenDelimiters, TState state);
}
