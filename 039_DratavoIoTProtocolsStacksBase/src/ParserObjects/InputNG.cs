/*
 * Carries one message between the protocol stack and the service, with short JSON names on the
 * wire and plainer properties in memory. Serialize and SerializeToStreamAsync first fold
 * TransactionId, DeviceId, Resource, NewDevices and ConnectionStatusEvent into wire properties and
 * the nested Body, and Deserialize unpacks them again, so the wire-only properties mean something
 * only around those calls. Values can also be read and written by string key in two scopes:
 * message-level (transaction, device, operation, a per-message store) and batch-level (ids,
 * expiry, resource, and a store that BuildForNewMessage shares between messages).
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Protocols.Stacks.Base.Statistics;
using Dratavo.IoT.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.IoT.Protocols.Stacks.Base.ParserObjects
{
    public class InputNG : BaseParserObject
    {
        /// <summary>
        /// One options instance serves both serializing and deserializing, so the "mid", "trid",
        /// "body" and other names are read the same way they are written.
        /// </summary>
        private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

        /// <summary>
        /// A single static instance with an empty message id; every caller of Dummy gets this same
        /// object, so anything set on it is seen by all of them.
        /// </summary>
        public static InputNG Dummy { get; } = new("");

        /// <summary>
        /// Batch-level extras; Deserialize fills it from the unknown members of the JSON body, and
        /// BuildForNewMessage hands the same dictionary to the new message rather than a copy.
        /// </summary>
        [JsonIgnore]
        public ConcurrentDictionary<string, object> AdditionalBatchItems { get; private set; } = new();

        [JsonIgnore]
        public PAtoMSMessageMetrics PAtoMSMessageMetrics { get; set; } = new PAtoMSMessageMetrics();

        /// <summary>
        /// The deserializer passes the "mid" value into this constructor, because the parameter
        /// name matches the MessageId property.
        /// </summary>
        [JsonConstructor]
        public InputNG(string messageId) => MessageId = messageId;

        public InputNG(string messageId, IConnectionInfo connection) : this(messageId) => Connection = connection;

        /// <summary>
        /// Every overload chains to a simpler one, so the connection is assigned first, then the
        /// status event, then the message type on the metrics.
        /// </summary>
        public InputNG(string messageId, ConnectionStatusEvent connectionStatusEvent) : this(messageId) =>
            SetConnectionStatus(connectionStatusEvent);

        public InputNG(string messageId, IConnectionInfo connection, ConnectionStatusEvent connectionStatusEvent)
            : this(messageId, connection) =>
            SetConnectionStatus(connectionStatusEvent);

        public InputNG(string messageId, PAToMSMessageType paToMsMessageType) : this(messageId) =>
            PAtoMSMessageMetrics.PAToMSMessageType = paToMsMessageType;

        public InputNG(string messageId, IConnectionInfo connection, PAToMSMessageType paToMsMessageType) : this(messageId, connection) =>
            PAtoMSMessageMetrics.PAToMSMessageType = paToMsMessageType;

        public InputNG(string messageId, ConnectionStatusEvent connectionStatusEvent, PAToMSMessageType paToMsMessageType) : this(messageId, connectionStatusEvent) =>
            PAtoMSMessageMetrics.PAToMSMessageType = paToMsMessageType;

        public InputNG(string messageId,IConnectionInfo connection, ConnectionStatusEvent connectionStatusEvent, PAToMSMessageType paToMsMessageType) :
            this(messageId, connection, connectionStatusEvent) =>
            PAtoMSMessageMetrics.PAToMSMessageType = paToMsMessageType;            

        /// <summary>
        /// Copies only batch-level values into a message with the same MessageId.
        /// AdditionalBatchItems and the Resource node are the same objects as in batchMsg, so a
        /// change through either message shows in both. TransactionId, DeviceId, OperationResult,
        /// the message-level store, metrics and status start at their defaults.
        /// </summary>
        public static InputNG BuildForNewMessage(InputNG batchMsg)
        {
            var newMsg = new InputNG(batchMsg.MessageId)
            {
                AdditionalBatchItems = batchMsg.AdditionalBatchItems,
                Connection = batchMsg.Connection,
                DeviceType = batchMsg.DeviceType,
                ApiId = batchMsg.ApiId,
                ApiInstanceId = batchMsg.ApiInstanceId,
                UnixTransactionExpiryTime = batchMsg.UnixTransactionExpiryTime,
                Resource = batchMsg.Resource,
                OperationId = batchMsg.OperationId
            };
            return newMsg;
        }

        public void SetConnectionStatus(ConnectionStatusEvent connectionStatusEvent) => ConnectionStatusEvent = connectionStatusEvent;

        /// <summary>
        /// If any of the available properties in this message are unset and have corresponding known properties in 'msg', then assign them.
        /// </summary>
        public void AssignMissingPropertiesFromIncomingMessage(InputNG msg) =>
            AssignMissingProperties(msg.Connection, msg.TransactionId, msg.DeviceId, msg.DeviceType, msg.ApiId, msg.ApiInstanceId);

        /// <summary>
        /// If any of the available properties in this message are unset and have corresponding known non-null/non-zero properties, then assign them.
        /// </summary>
        public void AssignMissingProperties(IConnectionInfo? connection, uint transactionId, string? deviceId, string? deviceType, string? apiId, string? apiInstanceId)
        {
            // ??= only replaces null, so an empty string already held here counts as set and is
            // kept.
            Connection ??= connection;
            DeviceId ??= deviceId;
            ApiId ??= apiId;
            DeviceType ??= deviceType;
            ApiInstanceId ??= apiInstanceId;

            // Zero is taken as unset: a held value of 7 stays 7, while 0 takes the incoming value,
            // which may itself be 0.
            if (TransactionId == 0)
            {
                TransactionId = transactionId;
            }
        }

        [JsonIgnore]
        public override string ParserObjectName => "Input";

        /// <summary>
        /// The base store, exposed as the message-level scope; it is not serialized, so its entries
        /// do not reach the JSON.
        /// </summary>
        [JsonIgnore]
        public ConcurrentDictionary<string, object> AdditionalMessageItems => AdditionalItems;

        [JsonIgnore]
        public IConnectionInfo? Connection { get; set; }

        /// <summary>
        /// Wire form of TransactionId: written as a one-element list by PrepareForSerializing; on
        /// reading, only a list of exactly one entry is copied back into TransactionId.
        /// </summary>
        [JsonPropertyName("trid")]
        [JsonInclude]
        public List<uint>? TransactionIdList { get; private set; }

        /// <summary>
        /// Comma-separated device ids as sent on the wire; on output it is simply DeviceId.
        /// </summary>
        [JsonPropertyName("did")]
        [JsonInclude]
        public string? DeviceIdListString { get; private set; }

        /// <summary>
        /// Set only by Deserialize, from splitting DeviceIdListString on commas.
        /// </summary>
        [JsonIgnore]
        public string[]? DeviceIdList { get; private set; }

        [JsonIgnore]
        public uint TransactionId { get; set; }

        [JsonIgnore]
        public string? DeviceId { get; set; }

        /// <summary>
        /// The setter is private, yet TrySetBatchLevelValue can still replace the value by key.
        /// </summary>
        [JsonPropertyName("mid")]
        [JsonInclude]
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

        [JsonPropertyName("uet")]
        public long UnixTransactionExpiryTime { get; set; }

        /// <summary>
        /// Built afresh from Resource, NewDevices and ConnectionStatusEvent on every serialize, and
        /// set back to null by Deserialize after unpacking, so the in-memory properties are what
        /// callers should use.
        /// </summary>
        [JsonPropertyName("body")]
        [JsonInclude]
        public Body Bd { get; private set; }

        /// <summary>
        /// Travels only inside Bd as "Resource"; it has no top-level JSON property.
        /// </summary>
        [JsonIgnore]
        public JsonNode? Resource { get; set; }

        /// <summary>
        /// Written as the body's "Devices"; Deserialize does not copy Body.Devices back, so a
        /// parsed message has this null.
        /// </summary>
        [JsonIgnore]
        public JsonArray? NewDevices { get; set; }

        [JsonIgnore]
        public uint AckId { get; set; }

        /// <summary>
        /// Having neither JsonIgnore nor a property name, this is written at the top level under
        /// the name the shared options give it, besides the copy in the body's "cse".
        /// </summary>
        public ConnectionStatusEvent ConnectionStatusEvent { get; set; }

        [JsonIgnore]
        public Action? OnResponseSentCallback { get; set; }        

        /// <summary>
        /// Serializes this instance to a JSON string.
        /// </summary>
        public string Serialize()
        {
            // The wire properties are derived, so they are refreshed first; without that the JSON
            // would carry values from an earlier call or none.
            PrepareForSerializing();
            return JsonSerializer.Serialize(this, JsonSerializerOptions);
        }

        public async Task<Stream> SerializeToStreamAsync()
        {
            PrepareForSerializing();
            return await JsonSerializerUtilities.SerializeObjectToJsonStreamAsync(this, JsonSerializerOptions).ConfigureAwait(false);
        }

        private void PrepareForSerializing()
        {
            // For example, TransactionId 42 and DeviceId "d1" give "trid":[42] and "did":"d1"; an
            // unset TransactionId still goes out as [0].
            TransactionIdList = [TransactionId];
            DeviceIdListString = DeviceId;
            Bd = new Body(Resource, NewDevices, ConnectionStatusEvent);
        }

        /// <summary>
        /// Deserializes a JSON string to an instance of <see cref="InputNG"/>.
        /// </summary>
        public static InputNG? Deserialize(string json, IConnectionInfo connection = null)
        {
            // Encodes as UTF-8 and defers to the byte overload, so both paths unpack the same way.
            var bytes = Encoding.UTF8.GetBytes(json);
            return Deserialize(bytes, connection);
        }

        /// <summary>
        /// Deserializes a JSON byte array to an instance of <see cref="InputNG"/>.
        /// </summary>
        public static InputNG? Deserialize(byte[] jsonBytes, IConnectionInfo connection = null)
        {
            var result = JsonSerializer.Deserialize<InputNG>(jsonBytes, JsonSerializerOptions);
            // The deserializer gives null for a JSON null literal; malformed JSON throws instead
            // of reaching here.
            if (result == null)
            {
                return null;
            }

            // "a,b" gives ["a","b"]; Split does not trim, so "a, b" gives "a" and " b".
            if (!string.IsNullOrWhiteSpace(result.DeviceIdListString))
            {
                result.DeviceIdList = result.DeviceIdListString.Split(',');
            }

            // With several transaction ids TransactionId stays 0; only TransactionIdList holds
            // them.
            if (result.TransactionIdList is { Count: 1 })
            {
                result.TransactionId = result.TransactionIdList[0];
            }

            // Likewise DeviceId is filled only when exactly one device id arrived, so "a,b" leaves
            // it null.
            if (result.DeviceIdList is { Length: 1 })
            {
                result.DeviceId = result.DeviceIdList[0];
            }
            // The connection never comes from JSON; it is whatever the caller passed, null by
            // default.
            result.Connection = connection;

            // Unpack the fields from body.
            result.Resource = result.Bd?.Resource;
            // With no body, or a body with no unknown members, the batch store becomes an empty
            // dictionary rather than null.
            result.AdditionalBatchItems = result.Bd?.AdditionalData ?? [];

            result.Bd = null;
            return result;
        }

        /// <summary>
        /// Turns every numeric JSON value in Resource into a string holding the same text, in
        /// place. For example {"t":21.5,"a":[1,"x"]} becomes {"t":"21.5","a":["1","x"]}; a null
        /// Resource is left alone.
        /// </summary>
        public void WrapResourceNumbersWithQuotes()
        {
            if (Resource == null)
            {
                return;
            }

            // Special case for when the Resource is a number - we'll wrap it in quotes simply.
            if (Resource is JsonValue broadResource && broadResource.TryGetNumber(out _))
            {
                Resource = JsonValue.Create(broadResource.ToString());
                return;
            }

            // Wrap all JSON values necessary to digits-as-numbers so that they are read as strings by the service.
            Resource.GetAllValues()
                .Where(jve => !jve.Value.IsNull() && jve.Value.TryGetNumber(out _))
                .ToList()
                .ForEach(jve =>
                {
                    var newVal = JsonValue.Create(jve.Value.ToString());
                    // The new value is written through the parent object by property name or
                    // through the parent array by index.
                    if (jve.ParentIsObject(out var jo))
                    {
                        jo[jve.PropertyName!] = newVal;
                    }
                    else if (jve.ParentIsArray(out var ja))
                    {
                        ja[jve.ArrayIndex!.Value] = newVal;
                    }
                });
        }

        #region Keys / Values

        /// <summary>
        /// Message scope is looked up before batch scope, so a key held in both returns the message
        /// value. A null value stored under a key in the message store falls through to the batch
        /// lookup.
        /// </summary>
        public override object? GetObjectValue(string key)
        {
            return GetMessageObjectValue(key) ?? GetBatchObjectValue(key) ?? null;
        }

        public object? GetMessageObjectValue(string key)
        {
            // TransactionId is a uint, so this key never yields null and never reaches the batch
            // scope; 0 is returned when unset.
            return key switch
            {
                null => null,
                nameof(TransactionId) => TransactionId,
                nameof(DeviceId) => DeviceId,
                nameof(OperationId) => OperationId,
                nameof(OperationResult) => OperationResult,
                _ => AdditionalMessageItems.TryGetValue(key, out var value) ? value : null,
            };
        }

        public object? GetBatchObjectValue(string key)
        {
            // Named batch properties shadow same-named entries in AdditionalBatchItems;
            // UnixTransactionExpiryTime comes back as a boxed long.
            return key switch
            {
                null => null,
                nameof(MessageId) => MessageId,
                nameof(DeviceType) => DeviceType,
                nameof(ApiId) => ApiId,
                nameof(ApiInstanceId) => ApiInstanceId,
                nameof(UnixTransactionExpiryTime) => UnixTransactionExpiryTime,
                nameof(Resource) => Resource,
                _ => AdditionalBatchItems.TryGetValue(key, out var value) ? value : null,
            };
        }

        /// <summary>
        /// Only an exact type match is returned, with no conversion: UnixTransactionExpiryTime read
        /// as long gives its value, read as int gives 0, and a stored string "5" read as int gives
        /// 0.
        /// </summary>
        public TValue? GetBatchValue<TValue>(string key)
        {
            var objVal = GetBatchObjectValue(key);
            if (objVal is not TValue typedVal)
            {
                return default;
            }
            return typedVal;
        }

        public override bool TrySetValue(string key, string value, bool canAddNewItem = true)
        {
            // Known message keys and named batch properties are set first; batch items, which all
            // messages of a batch share, are not overwritten, and a new unknown key ends up in the
            // message store when canAddNewItem is true.
            return TrySetMessageLevelValue(key, value, false) || (!AdditionalBatchItems.ContainsKey(key) && TrySetBatchLevelValue(key, value, false)) || TrySetMessageLevelValue(key, value, canAddNewItem) || TrySetBatchLevelValue(key, value, canAddNewItem);
        }

        /// <summary>
        /// Like the default branch below, named keys here ignore canAddNewItem: TransactionId,
        /// DeviceId, OperationId and OperationResult are always settable, TransactionId only from
        /// text that parses as a uint.
        /// </summary>
        public bool TrySetMessageLevelValue(string key, string value, bool canAddNewItem = true)
        {
            switch (key)
            {
                case null:
                    return false;
                case nameof(TransactionId):
                    // Text such as "abc" or "-1" fails the parse, returns false and leaves
                    // TransactionId unchanged.
                    if (!uint.TryParse(value, out var trid))
                    {
                        return false;
                    }
                    TransactionId = trid;
                    break;
                case nameof(DeviceId):
                    DeviceId = value;
                    break;
                case nameof(OperationId):
                    OperationId = value;
                    break;
                case nameof(OperationResult):
                    OperationResult = value;
                    break;
                default:
                    // An unknown key is added only when allowed; an existing one is always
                    // overwritten, and the stored value is the raw string.
                    if (!canAddNewItem && !AdditionalMessageItems.ContainsKey(key))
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
                case null:
                    return false;
                case nameof(MessageId):
                    MessageId = value;
                    break;
                case nameof(DeviceType):
                    DeviceType = value;
                    break;
                case nameof(ApiId):
                    ApiId = value;
                    break;
                case nameof(ApiInstanceId):
                    ApiInstanceId = value;
                    break;
                case nameof(UnixTransactionExpiryTime):
                    // Values that do not parse as long are rejected and the previous expiry is
                    // kept.
                    if (!long.TryParse(value, out var uet))
                    {
                        return false;
                    }
                    UnixTransactionExpiryTime = uet;
                    break;
                case nameof(Resource):
                    // Blank text is rejected, while malformed JSON makes JsonNode.Parse throw to
                    // the caller.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        return false;
                    }

                    Resource = JsonNode.Parse(value);
                    break;
                default:
                    // Same rule as in message scope: new keys need canAddNewItem, existing ones
                    // are overwritten with the raw string.
                    if (!canAddNewItem && !AdditionalBatchItems.ContainsKey(key))
                    {
                        return false;
                    }
                    AdditionalBatchItems[key] = value;
                    break;
            }
            return true;
        }

        #endregion

        /// <inheritdoc/>
        public override string ToString() =>
            $"{nameof(InputNG)}" +
            $" trid:{SummarizeTransactionIds()}" +
            $" mid:{MessageId}" +
            $" did:{SummarizeDeviceIds()}" +
            $" pid:{ApiId}" +
            $" rid:{ApiInstanceId}";

        /// <summary>
        /// A non-empty list wins over TransactionId, so after a serialize the summary shows the
        /// list as it was then; [5,6,7] prints as "&lt;3 ids&gt; (5, ...)".
        /// </summary>
        private string SummarizeTransactionIds()
        {
            if (TransactionIdList == null || TransactionIdList.Count == 0)
            {
                return TransactionId.ToString();
            }
            return TransactionIdList.Count == 1 ? TransactionIdList[0].ToString() : $"<{TransactionIdList.Count} ids> ({TransactionIdList[0]}, ...)";
        }

        private string SummarizeDeviceIds()
        {
            if (!string.IsNullOrWhiteSpace(DeviceId))
            {
                return DeviceId;
            }

            if (!string.IsNullOrWhiteSpace(DeviceIdListString))
            {
                var commaCount = DeviceIdListString.Count(c => c == ',');
                if (commaCount > 0)
                {
                    return $"<{commaCount + 1} devices>";
                }
                return DeviceIdListString;
            }

            return "<none>";
        }

        // Helper class strictly for serialization - please refrain from adding properties to this class that don't serve serialization purposes.
        public class Body
        {
            /// <summary>
            /// The parameterless constructor is the one the deserializer uses; the other one is
            /// used only by PrepareForSerializing.
            /// </summary>
            [JsonConstructor]
            public Body() { }

            public Body(JsonNode? resource, JsonArray? newDevices, ConnectionStatusEvent connectionStatusEvent)
            {
                Resource = resource;
                Devices = newDevices;
                ConnectionStatusEvent = connectionStatusEvent;
            }

            [JsonPropertyName("Devices")]
            public JsonArray? Devices { get; set; }

            [JsonPropertyName("Resource")]
            public JsonNode? Resource { get; set; }

            [JsonPropertyName("cse")]
            public ConnectionStatusEvent ConnectionStatusEvent { get; private set; }

            /// <summary>
            /// On reading, body members with no matching property land here and become
            /// AdditionalBatchItems; PrepareForSerializing builds the body without it, so
            /// serializing does not write the batch store back.
            /// </summary>
            [JsonExtensionData]
            public ConcurrentDictionary<string, object>? AdditionalData { get; set; }
        }
    }    
}
