/*
 * Turns prefixed JSON text into typed objects using shared default serializer options. Each method
 * cuts the text after the first OBJECT: or ARRAY: marker, matched case-insensitively, and
 * deserializes the rest. Null or whitespace input gives null or default and writes a debug log.
 * The two generic methods catch any exception, log it and return null or default. The
 * InitializeProtocolMessage reader lets deserialization errors reach the caller.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;

public static class JsonParserUtils
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);

    private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

    public static InitializeProtocolMessage? DeserializeInitializeProtocolMessage(JsonNode? resource)
    {
        // Reads the string property InitializeProtocolMessageContentsJson from the node; a null
        // node gives null.
        var serializedMessage = resource?.GetValueOrDefault<string>("InitializeProtocolMessageContentsJson", JsonSerializerOptions);
        if (string.IsNullOrWhiteSpace(serializedMessage))
        {
            Log.Debug("No JSON object provided to deserialize");
            return null;
        }

        var arrayPrefixIndex = serializedMessage.IndexOf("OBJECT:", StringComparison.OrdinalIgnoreCase);
        // Example: for "OBJECT:{...}" the marker is at 0, so the slice starts at 7 and only the
        // JSON object is parsed.
        return JsonSerializer.Deserialize<InitializeProtocolMessage>(serializedMessage[(arrayPrefixIndex + "OBJECT:".Length)..], JsonSerializerOptions);
    }

    /// <summary>
    /// Deserializes a JSON array string with "ARRAY:" prefix.
    /// </summary>
    /// <param name="prefixedJsonArray">The JSON array string with "ARRAY:" prefix</param>
    /// <param name="arrayElementsAreSerialized">Whether the elements of the array are serialized as JSON strings themselves</param>
    public static List<T>? DeserializePrefixedJsonArrayString<T>(string? prefixedJsonArray, bool arrayElementsAreSerialized)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(prefixedJsonArray))
            {
                Log.Debug("No JSON array provided to deserialize");
                return null;
            }

            var arrayPrefixIndex = prefixedJsonArray.IndexOf("ARRAY:", StringComparison.OrdinalIgnoreCase);
            var serializedArray = prefixedJsonArray[(arrayPrefixIndex + "ARRAY:".Length)..];

            // There are two layouts. With serialized elements, the text is an array of JSON
            // strings and each one is parsed again as T, e.g. ["{\"a\":1}"]. Otherwise it is an
            // array of T directly, e.g. [{"a":1}].
            if (arrayElementsAreSerialized)
            {
                return JsonSerializer.Deserialize<List<string>>(serializedArray, JsonSerializerOptions)?
                    .Select(s => JsonSerializer.Deserialize<T>(s, JsonSerializerOptions)!).ToList();
            }

            return JsonSerializer.Deserialize<List<T>>(serializedArray, JsonSerializerOptions);
        }
        catch (Exception e)
        {
            // Only the exception message is logged; a null return is the caller's only sign that
            // parsing failed.
            Log.Error($"Failed to deserialize JSON array string: {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// Applies the same prefix rule as the array reader to a single object, but unlike
    /// DeserializeInitializeProtocolMessage it catches failures.
    /// </summary>
    public static T? DeserializePrefixedJsonObjectString<T>(string? prefixedJsonObject)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(prefixedJsonObject))
            {
                Log.Debug("No JSON object provided to deserialize");
                return default;
            }

            var arrayPrefixIndex = prefixedJsonObject.IndexOf("OBJECT:", StringComparison.OrdinalIgnoreCase);
            return JsonSerializer.Deserialize<T>(prefixedJsonObject[(arrayPrefixIndex + "OBJECT:".Length)..], JsonSerializerOptions);
        }
        catch (Exception e)
        {
            Log.Error($"Failed to deserialize JSON object string: {e.Message}");
            return default;
        }
    }
}
