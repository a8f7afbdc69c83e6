/*
 * Custom System.Text.Json converter that builds a NotificationMsg from an arbitrary webhook
 * payload. It uses a per-property map of interpreters that either select a value by JSON path or
 * supply a constant. Read parses the whole value into a node, fills each mapped property through
 * GetString or GetNode, and checks the required fields. Properties absent from the map stay null.
 * Every failure is logged and turns into a null result rather than an exception, and writing is
 * not supported.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using BlushingPenguin.JsonPath;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Utilities.Messages;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities;

public class WebhookConverter : JsonConverter<NotificationMsg>
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);

    public readonly string ConverterName;
    /// <summary>
    /// Keys are NotificationMsg property names such as "EventId" or "DeviceId".
    /// </summary>
    private readonly Dictionary<string, WhrValueInterpreter> _interpreterMappings;

    public WebhookConverter(Dictionary<string, WhrValueInterpreter> interpreterMappings, string converterName, bool isSubscriberIdRequired = true)
    {
        _interpreterMappings = interpreterMappings ?? throw new ArgumentNullException(nameof(interpreterMappings));
        ConverterName = converterName ?? throw new ArgumentNullException(nameof(converterName));
        IsSubscriberIdRequired = isSubscriberIdRequired;
    }

    private bool IsSubscriberIdRequired { get; }

    public override NotificationMsg? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        JsonNode? root;

        try
        {
            // Reads the complete current JSON value from the reader, so all paths are evaluated
            // against the whole payload.
            root = JsonNode.Parse(ref reader);
        }
        catch (Exception ex)
        {
            Log.Error($"[{ConverterName}] Failed to parse JSON:", ex);
            return null;
        }

        if (root == null)
        {
            Log.Error($"[{ConverterName}] JSON was empty or invalid for {typeToConvert}");
            return null;
        }

        try
        {
            var message = new NotificationMsg
            {
                EventUuid = GetString(root, "EventUuid"),
                EventId = GetString(root, "EventId"),
                EventType = GetString(root, "EventType"),
                EventDescription = GetString(root, "EventDescription"),

                SubscriberId = GetString(root, "SubscriberId"),

                DeviceId = GetString(root, "DeviceId"),
                DeviceType = GetString(root, "DeviceType"),
                Timestamp = GetString(root, "Timestamp"),
                NotificationState = GetString(root, "NotificationState"),
                NotificationType = GetString(root, "NotificationType"),

                OperationId = GetString(root, "OperationId"),
                OperationResult = GetString(root, "OperationResult"),
                OperationResource = GetNode(root, "OperationResource"),
                OperationMessageId = GetString(root, "OperationMessageId"),
            };

            // Validate required fields
            if (string.IsNullOrEmpty(message.EventId) || (IsSubscriberIdRequired && string.IsNullOrEmpty(message.SubscriberId)))
            {
                Log.Error($"[{ConverterName}] Required field missing: EventId or SubscriberId");
                return null;
            }

            Log.Debug($"Converter [{ConverterName}] successfully parsed JSON");
            return message;
        }
        catch (JsonException ex)
        {
            // Raised by GetString or GetNode when a mapped path is missing, so a payload that does
            // not fit the mapping is logged at debug level only.
            Log.Debug($"Converter [{ConverterName}] failed to convert: {ex.Message}");
            return null;
        }
        catch (Exception ex)
        {
            Log.Error($"Converter [{ConverterName}] unexpected error:", ex);
            return null;
        }
    }

    private string? GetString(JsonNode root, string propertyName)
    {
        if (!_interpreterMappings.TryGetValue(propertyName, out var value))
        {
            return null;
        }

        switch (value.WhrInterpreterType)
        {
            case WhrInterpreterValueType.JsonPath:
                var jsonPath = value.InterpreterValue;
                // The path must hit a primitive value. An object, an array or no match throws, and
                // Read turns that into a null result.
                if (root.SelectToken(jsonPath) is not JsonValue jv)
                {
                    throw new JsonException($"[{this.ConverterName}] Path '{jsonPath}' for '{propertyName}' not found or not a primitive");
                }

                return jv.GetValue<string>();

            case WhrInterpreterValueType.ConstantValue:
            default:
                return value.InterpreterValue;
        }
    }

    private JsonNode? GetNode(JsonNode root, string propertyName)
    {
        if (!_interpreterMappings.TryGetValue(propertyName, out var value))
        {
            return null;
        }

        switch (value.WhrInterpreterType)
        {
            case WhrInterpreterValueType.JsonPath:
                var jsonPath = value.InterpreterValue;
                var node = root.SelectToken(jsonPath);
                if (node == null)
                {
                    throw new JsonException($"[{this.ConverterName}] Path '{jsonPath}' for '{propertyName}' not found");
                }

                return node;

            case WhrInterpreterValueType.ConstantValue:
            default:
                // Constants for node properties are parsed as JSON text, so a plain word needs
                // quotes, e.g. "\"done\"", while {"a":1} yields an object.
                return JsonNode.Parse(value.InterpreterValue);
        }
    }

    public override void Write(Utf8JsonWriter writer, NotificationMsg value, JsonSerializerOptions options)
    {
        throw new NotImplementedException("Serialization not supported by WebhookConverter");
    }
}
