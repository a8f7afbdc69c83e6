/*
 * Builds a NotificationMsg from a webhook JSON body using a mapping from message property names to
 * interpreters, each of which either reads a JSONPath from the body or supplies a fixed value.
 * Read parses the body once into a JsonNode, fills every field through GetString or GetNode, then
 * rejects the message if EventId is empty or SubscriberId is empty while required. Each failure
 * inside Read is logged and returns null rather than throwing, so callers must check for null.
 * Writing is not supported.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Reflection;
using System.Text.Json.Nodes;
using BlushingPenguin.JsonPath;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Utilities.Messages;
using JsonException = System.Text.Json.JsonException;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities;

public class WebhookConverter : JsonConverter<NotificationMsg>
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);
    /// <summary>
    /// Keys are NotificationMsg property names, as produced by nameof in Read; a property with no
    /// entry is simply left null.
    /// </summary>
    private readonly Dictionary<string, WhrValueInterpreter> _interpreterMappings;
    public readonly string ConverterName;

    public WebhookConverter(Dictionary<string, WhrValueInterpreter> interpreterMappings, string converterName, bool isSubscriberIdRequired = true)
    {
        _interpreterMappings = interpreterMappings ?? throw new ArgumentNullException(nameof(interpreterMappings));
        ConverterName = converterName ?? throw new ArgumentNullException(nameof(converterName));
        IsSubscriberIdRequired = isSubscriberIdRequired;
    }

    /// <summary>
    /// When false, Read accepts messages without SubscriberId; EventId stays mandatory either way.
    /// </summary>
    private bool IsSubscriberIdRequired { get; }

    public override NotificationMsg? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        JsonNode root;
        try
        {
            root = JsonNode.Parse(ref reader);
        }
        catch (Exception ex)
        {
            Log.Error($"[{ConverterName}] Failed to parse JSON:", ex);
            return null;
        }

        // Parse returns null, without throwing, for a body that is the JSON literal null.
        if (root == null)
        {
            Log.Error($"[{ConverterName}] JSON was empty or invalid for {typeToConvert}");
            return null;
        }

        try
        {
            // A mapped path that is absent throws JsonException from GetString or GetNode, so one
            // missing field discards the whole message.
            var message = new NotificationMsg
            {
                EventUuid = GetString(root, nameof(NotificationMsg.EventUuid)),
                EventId = GetString(root, nameof(NotificationMsg.EventId)),
                EventType = GetString(root, nameof(NotificationMsg.EventType)),
                EventDescription = GetString(root, nameof(NotificationMsg.EventDescription)),
                SubscriberId = GetString(root, nameof(NotificationMsg.SubscriberId)),
                DeviceId = GetString(root, nameof(NotificationMsg.DeviceId)),
                DeviceType = GetString(root, nameof(NotificationMsg.DeviceType)),
                Timestamp = GetString(root, nameof(NotificationMsg.Timestamp)),
                NotificationState = GetString(root, nameof(NotificationMsg.NotificationState)),
                NotificationType = GetString(root, nameof(NotificationMsg.NotificationType)),
                OperationId = GetString(root, nameof(NotificationMsg.OperationId)),
                OperationResult = GetString(root, nameof(NotificationMsg.OperationResult)),
                OperationResource = GetNode(root, nameof(NotificationMsg.OperationResource)),
                OperationMessageId = GetString(root, nameof(NotificationMsg.OperationMessageId)),
            };


            // && binds tighter than ||: EventId "7" with an empty SubscriberId passes when
            // IsSubscriberIdRequired is false and fails when it is true; an empty EventId always
            // fails.
            if (string.IsNullOrEmpty(message.EventId) || IsSubscriberIdRequired && string.IsNullOrEmpty(message.SubscriberId))
            {
                Log.Error($"[{ConverterName}] Required field missing: EventId or SubscriberId");
                return null;
            }

            Log.Debug($"Converter [{ConverterName}] successfully parsed JSON");
            return message;
        }
        catch (JsonException ex)
        {
            Log.Debug($"Converter [{ConverterName}] failed to convert: {ex.Message}");
            return null;
        }
        catch (Exception ex)
        {
            Log.Error($"Converter [{ConverterName}] unexpected error:", ex);
            return null;
        }
    }
    
    /// <summary>
    /// JsonPath entries must resolve to a primitive JSON value; ConstantValue entries return the
    /// literal text unchanged.
    /// </summary>
    private string GetString(JsonNode root, string propertyName)
    {
        if (!_interpreterMappings.TryGetValue(propertyName, out var valueInterpreter))
        {
            return null;
        }

        switch (valueInterpreter.WhrInterpreterType)
        {
            case WhrInterpreterValueType.JsonPath:
                string path = valueInterpreter.InterpreterValue;
                // A missing path, an object, an array or a JSON null all fail this pattern and
                // throw.
                if (root.SelectToken(path) is not JsonValue jsonValue)
                {
                    throw new JsonException($"[{ConverterName}] Path '{path}' for '{propertyName}' not found or not a primitive");
                }
                // Works for string values; if it throws for another value kind, Read's general
                // catch logs the exception and returns null.
                return jsonValue.GetValue<string>();
            case WhrInterpreterValueType.ConstantValue:
            // Any interpreter type other than JsonPath is treated as a constant.
            default:
                return valueInterpreter.InterpreterValue;
        }
    }

    /// <summary>
    /// Returns a matched node of any shape, so OperationResource can hold an object or array.
    /// </summary>
    private JsonNode? GetNode(JsonNode root, string propertyName)
    {
        if (!_interpreterMappings.TryGetValue(propertyName, out var valueInterpreter))
        {
            return null;
        }

        switch (valueInterpreter.WhrInterpreterType)
        {
            case WhrInterpreterValueType.JsonPath:
                string path = valueInterpreter.InterpreterValue;
                var jsonResolved = root.SelectToken(path);
                if (jsonResolved is not JsonNode jsonValue)
                {
                    throw new JsonException($"[{ConverterName}] Path '{path}' for '{propertyName}' not found");
                }
                return jsonValue;
            case WhrInterpreterValueType.ConstantValue:
            default:
                // The constant must be JSON text: "5" gives a number node, "null" gives null, and
                // invalid text throws JsonException, which Read catches.
                return JsonNode.Parse(valueInterpreter.InterpreterValue);
        }
    }
    
    public override void Write(Utf8JsonWriter writer, NotificationMsg value, JsonSerializerOptions options)
    {
        // Serializing a NotificationMsg through this converter always throws.
        throw new NotImplementedException("Serialization not supported by WebhookConverter");
    }
}
