using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Protocols.Stacks.Base.Statistics;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;

public class InputNG : BaseParserObject
{
    private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;
    /// <summary>
    /// Shared instance with an empty message id; every use of Dummy sees the same mutable object.
    /// </summary>
    public static InputNG Dummy { get; } = new("");

    /// <summary>
    /// Constructs a partial input message with enough information for it to get a unique message id generated, and then be serialized to a queue.
    /// </summary>
    /// <param name="messageId">      The message id.</param>
    [JsonConstructor]
    public InputNG(string messageId)
    {
        MessageId = messageId;
    }

    /// <summary>
    /// Constructs a partial input message with enough information for it to get a unique message id generated, and then be serialized to a queue.
    /// </summary>
    /// <param name="messageId">      The message id.</param>
    /// <param name="connection">     The device's connection information.</param>
    public InputNG(string messageId, IConnectionInfo? connection)
        : this(messageId)
    {
        Connection = connection;
    }

    /// <summary>
    /// Constructs a partial input message with enough information for it to get a unique message id generated, and then be serialized to a queue.
    /// </summary>
    /// <param name="messageId">      The message id.</param>
    /// <param name="connectionStatusEvent"> Indicates a connection status event (CONNECT, DISCONNECT, RECONNECT).</param>
    public InputNG(string messageId, ConnectionStatusEvent? connectionStatusEvent)
        : this(messageId)
    {
        // The status is kept on the message and only copied into the body by
        // PrepareForSerializing.
        SetConnectionStatus(connectionStatusEvent);
    }


    /// <summary>
    /// Constructs a partial input message with enough information for it to get a unique message id generated, and then be serialized to a queue.
    /// </summary>
    /// <param name="messageId">      The message id.</param>
    /// <param name="connection">     The device's connection information.</param>
    /// <param name="connectionStatusEvent"> Indicates a connection status event (CONNECT, DISCONNECT, RECONNECT).</param>
    public InputNG(string messageId, IConnectionInfo? connection, ConnectionStatusEvent? connectionStatusEvent)
        : this(messageId, connection)
    {
        SetConnectionStatus(connectionStatusEvent);
    }

    /// <summary>
    /// Constructs a partial input message with enough information for it to get a unique message id generated, and then be serialized to a queue.
    /// </summary>
    /// <param name="messageId">      The message id.</param>
    /// <param name="paToMsMessageType">The message type</param>
    public InputNG(string messageId, PAToMSMessageType paToMsMessageType)
        : this(messageId)
    {
        PAtoMSMessageMetrics.PAToMSMessageType = paToMsMessageType;
    }
    
    /// <summary>
    /// Constructs a partial input message with enough information for it to get a unique message id generated, and then be serialized to a queue.
    /// </summary>
    /// <param name="messageId">      The message id.</param>
    /// <param name="connection">     The device's connection information.</param>
    /// <param name="paToMsMessageType">The message type</param>
    public InputNG(string messageId, IConnectionInfo? connection, PAToMSMessageType paToMsMessageType)
        : this(messageId, connection)
    {
        PAtoMSMessageMetrics.PAToMSMessageType = paToMsMessageType;
    }

    /// <summary>
    /// Constructs a partial input message with enough information for it to get a unique message id generated, and then be serialized to a queue.
    /// </summary>
    /// <param name="messageId">      The message id.</param>
    /// <param name="connectionStatusEvent"> Indicates a connection status event (CONNECT, DISCONNECT, RECONNECT).</param>
    /// <param name="paToMsMessageType">The message type</param>
    public InputNG(string messageId, ConnectionStatusEvent? connectionStatusEvent, PAToMSMessageType paToMsMessageType)
        : this(messageId, connectionStatusEvent)
    {
        PAtoMSMessageMetrics.PAToMSMessageType = paToMsMessageType;
    }


    /// <summary>
    /// Constructs a partial input message with enough information for it to get a unique message id generated, and then be serialized to a queue.
    /// </summary>
    /// <param name="messageId">      The message id.</param>
    /// <param name="connection">     The device's connection information.</param>
    /// <param name="connectionStatusEvent"> Indicates a connection status event (CONNECT, DISCONNECT, RECONNECT).</param>
    /// <param name="paToMsMessageType">The message type</param>
    public InputNG(string messageId, IConnectionInfo? connection, ConnectionStatusEvent? connectionStatusEvent, PAToMSMessageType paToMsMessageType)
        : this(messageId, connection, connectionStatusEvent)
    {
        PAtoMSMessageMetrics.PAToMSMessageType = paToMsMessageType;
    }

    /// <summary>
    /// Copies the batch-level fields only; TransactionId, DeviceId, OperationResult and message
    /// items start empty. AdditionalBatchItems is the same dictionary instance, so batch items
    /// added through either message show in both.
    /// </summary>
    public static InputNG BuildForNewMessage(InputNG batchMsg)
    {
        InputNG newMsg = new(batchMsg.MessageId)
        {
            AdditionalBatchItems = batchMsg.AdditionalBatchItems,
            Connection = batchMsg.Connection,
            DeviceType = batchMsg.DeviceType,
            ApiId = batchMsg.ApiId,
            ApiInstanceId = batchMsg.ApiInstanceId,
            UnixTransactionExpiryTime = batchMsg.UnixTransactionExpiryTime,
            Resource = batchMsg.Resource,
            OperationId = batchMsg.OperationId,
        };
        return newMsg;
    }

    /// <summary>
    /// Sets the connection status event of this message.
    /// </summary>
    /// <param name="connectionStatusEvent"> Indicates a connection status event (CONNECT, DISCONNECT, RECONNECT).</param>
    public void SetConnectionStatus(ConnectionStatusEvent? connectionStatusEvent)
    {
        ConnectionStatusEvent = connectionStatusEvent;
    }

    /// <summary>
    /// Fills in any properties not yet set from the given incoming message.
    /// </summary>
    /// <param name="msg">The incoming message.</param>
    public void AssignMissingPropertiesFromIncomingMessage(InputNG msg)
    {
        AssignMissingProperties(msg.Connection, msg.TransactionId, msg.DeviceId, msg.DeviceType, msg.ApiId, msg.ApiInstanceId);
    }

    /// <summary>
    /// Fills in any properties not yet set from the given values.
    /// </summary>
    public void AssignMissingProperties(IConnectionInfo? connection, uint transactionId, string? deviceId, string? deviceType, string? apiId, string? apiInstanceId)
    {
        // Only null fields are filled; an empty string already set counts as a value and is kept.
        Connection ??= connection;
        DeviceId ??= deviceId;
        ApiId ??= apiId;
        DeviceType ??= deviceType;
        ApiInstanceId ??= apiInstanceId;

        // TransactionId 0 counts as not set, so a real id of 0 can be overwritten by the incoming
        // message's id.
        if (TransactionId == 0)
        {
            TransactionId = transactionId;
        }
    }

    [JsonIgnore]
    public ConcurrentDictionary<string, object> AdditionalBatchItems { get; private set; } = new();

    [JsonIgnore]
    public PAtoMSMessageMetrics PAtoMSMessageMetrics { get; set; } = new();

    [JsonIgnore]
    public override string ParserObjectName => "Input";

    [JsonIgnore]
    public ConcurrentDictionary<string, object> AdditionalMessageItems => AdditionalItems;

    // excluded from parsing directly.
    [JsonIgnore]
    public IConnectionInfo? Connection { get; set; }

    [JsonPropertyName("trid"), JsonInclude]
    public List<uint>? TransactionIdList { get; private set; }

    [JsonPropertyName("did"), JsonInclude]
    public string? DeviceIdListString { get; private set; }

    [JsonIgnore]
    public string[]? DeviceIdList { get; private set; }
    
    /// <summary>
    /// This only has a valid value if TransactionIdList is null.
    /// </summary>
    [JsonIgnore]
    public uint TransactionId { get; set; }

    /// <summary>
    /// This is the only deviceId when DeviceIdList is null.
    /// </summary>
    [JsonIgnore]
    public string? DeviceId { get; set; }

    [JsonPropertyName("muid"), JsonInclude]
    public string? MessageUniqueId { get; set; }

    [JsonPropertyName("mid"), JsonInclude]
    public string MessageId { get; private set; }

    [JsonPropertyName("dpid")]
    public string? DeviceType { get; set; }

    [JsonPropertyName("pid")]
    public string? ApiId { get; set; }

    [JsonPropertyName("rid")]
    public string? ApiInstanceId { get; set; }

    [JsonPropertyName("opid")]
    public string? OperationId { get; set; }

    [JsonPropertyName("opr")]
    public string? OperationResult { get; set; }

    [JsonIgnore]
    public string? ErrorMessage { get; set; }

    [JsonPropertyName("uet")] public long UnixTransactionExpiryTime { get; set; }

    [JsonPropertyName("t")]
    public long Timestamp { get; set; }

    [JsonPropertyName("body"), JsonInclude]
    public Body Bd { get; private set; } = default!; // Nullable warning suppressed because class is always created using parameterless constructor.

    [JsonIgnore]
    public JsonNode? Resource { get; set; }

    [JsonIgnore]
    public JsonArray? NewDevices { get; set; }

    [JsonIgnore]
    public uint AckId { get; set; }

    public ConnectionStatusEvent? ConnectionStatusEvent { get; set; }

    [JsonIgnore]
    public Action? OnResponseSentCallback { get; set; }
    
    public string Serialize()
    {
        PrepareForSerializing();
        return JsonSerializer.Serialize(this, JsonSerializerOptions);
    }

    public async Task<Stream> SerializeToStreamAsync()
    {
        PrepareForSerializing();
        return await JsonSerializerUtilities.SerializeObjectToJsonStreamAsync(this, JsonSerializerOptions).ConfigureAwait(false);
    }

    /// <summary>
    /// Every serialize rebuilds the wire fields from the working fields, so changes made after
    /// deserializing reach the output and any earlier list or body is replaced.
    /// </summary>
    private void PrepareForSerializing()
    {
        // Populate symmetrical serialized lists for compatibility with later versions of code
        TransactionIdList = [TransactionId];
        DeviceIdListString = DeviceId;

        // AdditionalBatchItems is not put into the new body, so batch extras read in by
        // Deserialize are not written back out.
        Bd = new Body(Resource, NewDevices, ConnectionStatusEvent);
    }

    public static InputNG? Deserialize(string json, IConnectionInfo? connection = default)
        => Deserialize(Encoding.UTF8.GetBytes(json), connection);

    public static InputNG? Deserialize(byte[] jsonBytes, IConnectionInfo? connection = default)
    {
        InputNG? parsedMessage = JsonSerializer.Deserialize<InputNG>(jsonBytes, JsonSerializerOptions);

        if (parsedMessage is null)
        {
            return null;
        }

        // "did" holds a comma-joined list, for example "a,b" gives DeviceIdList ["a","b"]; a null,
        // empty or blank string leaves DeviceIdList null.
        if (!string.IsNullOrWhiteSpace(parsedMessage.DeviceIdListString))
        {
            parsedMessage.DeviceIdList = parsedMessage.DeviceIdListString!.Split(',');
        }

        if (parsedMessage.TransactionIdList is { Count: 1 })
        {
            parsedMessage.TransactionId = parsedMessage.TransactionIdList[0];
        }

        if (parsedMessage.DeviceIdList is { Length: 1 })
        {
            parsedMessage.DeviceId = parsedMessage.DeviceIdList[0];
        }

        // Connection is excluded from serializing to avoid infinite loops.
        parsedMessage.Connection = connection;

        // Body's unknown JSON members land in AdditionalData as extension data, and they become
        // the batch items here; with no body or no extras the items start as an empty dictionary.
        parsedMessage.Resource = parsedMessage.Bd?.Resource;
        parsedMessage.AdditionalBatchItems = parsedMessage.Bd?.AdditionalData ?? new();

        //Attempting to save space by removing this after we've retrieved its components.
        parsedMessage.Bd = null!; // Just set to null because a body object is readonly once created. Nullable warning suppressed in this one case.

        return parsedMessage;
    }

    public void WrapResourceNumbersWithQuotes()
    {
        if (Resource == null)
        {
            return;
        }

        // If top-level resource is just a number in string form, wrap it in quotes to make it valid JSON.
        if (Resource is JsonValue jsonValue && jsonValue.TryGetNumber(out double _))
        {
            Resource = JsonValue.Create(jsonValue.ToString());
            return;
        }


        // Inside the resource, check for anywhere a string value is placed where a number should be.
        List<JsonExtensions.JsonValueEntry> numberStrings = Resource
            .GetAllValues()
            .Where(jve => !jve.Value.IsNull() && jve.Value.TryGetNumber(out double _))
            .ToList();

        // Each number is swapped for a string node at the same property name or array index, so
        // {"a":1,"b":[2]} becomes {"a":"1","b":["2"]}.
        numberStrings.ForEach(jve => {
            // Just overwrite the existing JsonValue with another one that has the quotes. Easier to do that than to add them via string manipulation.
            JsonValue quotedNumber = JsonValue.Create(jve.Value.ToString());
            if (jve.ParentIsObject(out JsonObject? parentObject))
            {
                parentObject![jve.PropertyName!] = quotedNumber;
            }
            else if (jve.ParentIsArray(out JsonArray? parentArray))
            {
                parentArray![jve.ArrayIndex!.Value] = quotedNumber;
            }
        });
    }

    /// <summary>
    /// Message-level keys are looked up before batch-level keys, so a key stored in both places
    /// returns the message value. A stored null counts as not found.
    /// </summary>
    public override object? GetObjectValue(string key)
    {
        object? value = GetMessageObjectValue(key);
        if (value != null)
        {
            return value;
        }

        value = GetBatchObjectValue(key);
        if (value != null)
        {
            return value;
        }

        return null;
    }

    public object? GetMessageObjectValue(string key)
    {
        object? objValue = key switch
        {
            "TransactionId" => TransactionId,
            "DeviceId" => DeviceId,
            "OperationId" => OperationId,
            "OperationResult" => OperationResult,
            _ => AdditionalMessageItems.TryGetValue(key, out object? val) ? val : null
        };
        return objValue;
    }

    public object? GetBatchObjectValue(string key)
    {
        object? objValue = key switch
        {
            "MessageId" => MessageId,
            "DeviceType" => DeviceType,
            "ApiId" => ApiId,
            "ApiInstanceId" => ApiInstanceId,
            "UnixTransactionExpiryTime" => UnixTransactionExpiryTime,
            "Resource" => Resource,
            _ => AdditionalBatchItems.TryGetValue(key, out object? val) ? val : null
        };
        return objValue;
    }

    /// <summary>
    /// A value of a different type yields default rather than an exception; for example a
    /// "UnixTransactionExpiryTime" asked for as int gives 0, since the stored value is a long.
    /// </summary>
    public TValue? GetBatchValue<TValue>(string key)
    {
        object? valueObj = GetBatchObjectValue(key);
        return valueObj is TValue val
            ? val
            : default;
    }

    /// <summary>
    /// Message level is tried first; a key it rejects, such as an unparsable TransactionId, then
    /// goes to batch level and can end up as a batch item under the same name.
    /// </summary>
    public override bool TrySetValue(string key, string value, bool canAddNewItem = true)
    {
        // Named batch properties are set before the message-level default branch could take
        // the key; batch items, which all messages of a batch share, are not overwritten.
        return
            TrySetMessageLevelValue(key, value, false) ||
            (!AdditionalBatchItems.ContainsKey(key) && TrySetBatchLevelValue(key, value, false)) ||
            TrySetMessageLevelValue(key, value, canAddNewItem) ||
            TrySetBatchLevelValue(key, value, canAddNewItem);
    }

    public bool TrySetMessageLevelValue(string key, string value, bool canAddNewItem = true)
    {
        switch (key)
        {
            case "TransactionId":
                if (!uint.TryParse(value, out uint transactionIdValue))
                {
                    return false;
                }

                TransactionId = transactionIdValue;
                break;
            case "DeviceId":
                DeviceId = value;
                break;
            case "OperationId":
                OperationId = value;
                break;
            case "OperationResult":
                OperationResult = value;
                break;
            default:
                // With canAddNewItem false only keys already present can be overwritten; unknown
                // keys are rejected.
                if (!canAddNewItem &&
                    !AdditionalMessageItems.ContainsKey(key))
                {
                    return false;
                }

                AdditionalMessageItems[key] = value;
                break;
        }

        return true;
    }

    public bool TrySetBatchLevelValue(string key, string value, bool canAddNewItem = true)
    {
        switch (key)
        {
            case "MessageId":
                MessageId = value;
                break;
            case "DeviceType":
                DeviceType = value;
                break;
            case "ApiId":
                ApiId = value;
                break;
            case "ApiInstanceId":
                ApiInstanceId = value;
                break;
            case "UnixTransactionExpiryTime":
                if (!long.TryParse(value, out long unixTransactionExpiryTimeValue))
                {
                    return false;
                }

                UnixTransactionExpiryTime = unixTransactionExpiryTimeValue;
                break;
            case "Resource":
                // Blank text is rejected; other text is parsed as JSON, and JsonNode.Parse throws
                // on invalid JSON instead of returning false.
                if (string.IsNullOrWhiteSpace(value))
                {
                    return false;
                }

                Resource = JsonNode.Parse(value)!;
                break;
            default:
                if (!canAddNewItem &&
                    !AdditionalBatchItems.ContainsKey(key))
                {
                    return false;
                }

                AdditionalBatchItems[key] = value;
                break;
        }

        return true;
    }

    public override string ToString()
    {
        return $"{nameof(InputNG)} trid:{SummarizeTransactionIds()} mid:{MessageId} did:{SummarizeDeviceIds()} pid:{ApiId} rid:{ApiInstanceId}";
    }

    private string SummarizeTransactionIds()
    {
        if (TransactionIdList is null or { Count: 0 })
        {
            return TransactionId.ToString();
        }

        // For three ids the summary reads "<3 ids> (first, ...)".
        return TransactionIdList.Count == 1
            ? TransactionIdList[0].ToString()
            : $"<{TransactionIdList.Count} ids> ({TransactionIdList[0]}, ...)";
    }

    private string SummarizeDeviceIds()
    {
        if (!string.IsNullOrWhiteSpace(DeviceId))
        {
            return DeviceId;
        }

        if (string.IsNullOrWhiteSpace(DeviceIdListString))
        {
            return "<none>";
        }

        // The device count is the number of commas plus one, so "a,b,c" shows "<3 devices>".
        int numberOfSeperators = DeviceIdListString.Count(c => c == ',');
        return numberOfSeperators > 0
            ? $"<{numberOfSeperators + 1} devices>"
            : DeviceIdListString;
    }

    /// <summary>
    /// Class to hold the piece of an incoming message that has a body and/or resource as well as additional data
    /// </summary>
    public class Body
    {
        /// <summary>
        /// Construct an empty message body.
        /// </summary>
        [JsonConstructor]
        public Body() { }

        /// <summary>
        /// Construct a message body with a resource and/or new devices specified.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="newDevices">The new devices.</param>
        /// <param name="connectionStatusEvent"> Indicates a connection status event (CONNECT, DISCONNECT, RECONNECT).</param>
        public Body(JsonNode? resource, JsonArray? newDevices, ConnectionStatusEvent? connectionStatusEvent)
        {
            Resource = resource;
            Devices = newDevices;
            ConnectionStatusEvent = connectionStatusEvent;
        }

        /// <summary>
        /// Holds a Device or array of Devices, for the common message types such as AddDevices and EditDevices.
        /// Note, most databuilders currently assume all message bodies have a top-level attribute within them, so adding Devices to a message will cause that message to need a databuilder that explicity expects an array of devices.
        /// This should be avoided if the message type can use "Resource" instead.
        /// </summary>
        [JsonPropertyName("Devices")]
        public JsonArray? Devices { get; set; }

        /// <summary>
        /// Holds a resource, for the common message types such as RepudToDevice and CommandResponse.
        /// Note, most databuilders currently assume all message bodies have a top-level attribute within them, so adding a resource to a message that doesn't have a top-level attribute will require a custom databuilder that explicity expects a resource.
        /// </summary>
        [JsonPropertyName("Resource")]
        public JsonNode? Resource { get; set; }

        [JsonPropertyName("cse")]
        public ConnectionStatusEvent? ConnectionStatusEvent { get; private set; }

        /// <summary>
        /// The extension data.
        /// </summary>
        [JsonExtensionData]
        public ConcurrentDictionary<string, object>? AdditionalData { get; set; }
    }
}
