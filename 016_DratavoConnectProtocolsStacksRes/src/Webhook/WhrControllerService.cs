/*
 * Checks and routes webhook messages that the controllers hand over as raw text. A message is
 * accepted only if its X-Hook-Signature header matches an HMAC-SHA256 of the body. Notifications
 * and asynchronous responses are keyed with a subscriber's access token, presence registrations
 * with the tenant id. Authorized notifications go to WebhookReceiverHandler, while asynchronous
 * responses and presence registrations are queued on the thread pool for RestMessageHandler. Both
 * handlers are supplied through AddListener and shared by every request, so they must be
 * registered before messages arrive.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Dratavo.Connect.Common.JsonXmlUtilities;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Common.Json;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Webhook
{
    public class WhrControllerService : IConnection, IListenerManager
    {
        /// <summary>
        ///     Name of the header containing message signature code
        /// </summary>
        public const string HMACHEADER = "X-Hook-Signature";

        /// <summary>
        ///     Contains request id for asynchronous responses
        /// </summary>
        public const string RequestIdAsyncResponseHeader = "request_id";

        /// <summary>
        /// Contains subscriber id for asynchronous responses
        /// </summary>
        public const string SubscriberIdAsyncResponseHeader = "subscriber_id";

        private const string SubscriberIdPropertyName = "subscriber_id";

        /// <summary>
        /// Messages whose UTF-8 form fits in this many bytes are encoded on the stack in
        /// TryReadSubscriberId; larger ones use a pooled array.
        /// </summary>
        private const int maxStackAllocSize = 1024;

        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType);

        // Share the same serializer options as the rest of the codebase to ensure consistent serialization/deserialization settings
        private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

        private static readonly ArrayPool<byte> ArrayPool = ArrayPool<byte>.Shared;

        /// <summary>
        /// Both handler properties are set only through AddListener and cleared only through
        /// RemoveListener.
        /// </summary>
        private WebhookReceiverHandler WhrHandler { get; set; }

        private RestMessageHandler RestMessageHandler { get; set; }

        /// <summary>
        /// Handle new incoming message from the PA Server.
        /// If it is a notification it writes it to the messages queue; else we just delete it
        /// </summary>
        /// <param name="jmsg">Serialized json message</param>
        /// <param name="displayUrl">PA end point that received the message</param>
        /// <param name="headers">Message headers</param>
        /// <returns>True is handler processed the message</returns>
        public async Task<HttpStatusCode> HandleMessageAsync(string jmsg, string displayUrl, IHeaderDictionary headers)
        {
            // An empty or whitespace body is rejected before any header is read.
            if (string.IsNullOrWhiteSpace(jmsg))
            {
                Log.Error("Invalid message. Request failed.");
                return HttpStatusCode.BadRequest;
            }

            try
            {
                Log.Debug($"Received notification message on {displayUrl} of length {jmsg.Length}");
                // With null headers or no signature header the try block does nothing and control
                // falls through to the final 400; only the first signature value is used.
                if ((headers != null) && headers.TryGetValue(HMACHEADER, out StringValues receivedHashValue))
                {
                    var hash = receivedHashValue.FirstOrDefault();

                    // Only when both request_id and subscriber_id headers are present is the
                    // message treated as an asynchronous response; with just one of them it takes
                    // the notification path and the subscriber id is read from the body instead.
                    if (headers.TryGetValue(RequestIdAsyncResponseHeader, out StringValues requestIds) &&
                        headers.TryGetValue(SubscriberIdAsyncResponseHeader, out StringValues subscriberIds))
                    {
                        Log.Debug($"Notification message is an asynchronous response");
                        var subscriberId = subscriberIds.FirstOrDefault();
                        // The signature is checked before the request id is parsed, so an unsigned
                        // response with a bad id gets 401, not 400.
                        if (!IsValidHash(jmsg, hash, WhrHandler.GetAccessToken(subscriberId)))
                        {
                            Log.Error($"Asynchronous response on {displayUrl} is unauthorized");
                            return HttpStatusCode.Unauthorized;
                        }

                        // The request id must parse as an unsigned 32-bit number: "42" passes,
                        // while "-1", "abc" or a missing value give 400.
                        if (!uint.TryParse(requestIds.FirstOrDefault(), out var requestId))
                        {
                            Log.Error($"Asynchronous response on {displayUrl} does not contain a valid request ID header");
                            return HttpStatusCode.BadRequest;
                        }

                        var webhookAsyncResponseData = new WebhookAsyncResponseData(requestId, jmsg);

                        // The response goes to RestMessageHandler on the thread pool without being
                        // awaited, so the sender gets 200 as soon as signature and id are checked;
                        // the handler's result and any exception it raises are not observed here.
                        _ = Task.Run(async () =>
                        {
                            return await RestMessageHandler.HandleMessageAsync(webhookAsyncResponseData, this).ConfigureAwait(false);
                        });
                        
                        return HttpStatusCode.OK;
                    }

                    // For notifications the subscriber id is the first string-valued subscriber_id
                    // property found anywhere in the JSON body, and that id's access token keys
                    // the signature check.
                    if (!TryReadSubscriberId(jmsg, out var msgSubscriberId))
                    {
                        Log.Error("missing or invalid 'subscriber_id'");
                        return HttpStatusCode.BadRequest;
                    }

                    if (IsValidHash(jmsg, hash, WhrHandler.GetAccessToken(msgSubscriberId)))
                    {
                        Log.Info($"msg for subscriber {msgSubscriberId} validated, sending to PA");
                        // The handler's own status code is passed back as the HTTP response.
                        return await WhrHandler.NotifyAdapter(jmsg, msgSubscriberId).ConfigureAwait(false);
                    }
                    Log.Info($"msg for subscriber {msgSubscriberId} is not authorized");
                    return HttpStatusCode.Unauthorized;
                }
            }
            catch (Exception e)
            {
                // Any exception in the block is logged and ends in the same 400 response as a
                // missing signature header.
                Log.Error($"Exception when processing received notification message on {displayUrl}", e);
            } 
            Log.Info($"msg on {displayUrl} is a bad request");

            return HttpStatusCode.BadRequest;
        }

        public Task HandleUntrackedSubscriberMessageAsync(string msg, System.Net.IPAddress remoteIpAddress)
        {
            // Empty text or a missing remote address is ignored; every path returns an already
            // completed task, so the controller never waits on the forwarding.
            if (!string.IsNullOrWhiteSpace(msg) && (remoteIpAddress != null))
            {
                try
                {
                    // Hardcoded Alert message type id is a temporary solution to start receiving alerts from DM.
                    const string AlertMessageTypeId = "366D2390-3004-11F0-90A7-0800200C9A66";
                    // Untracked alerts are forwarded only when the API definitions for the fixed
                    // alert message type are loaded; otherwise a warning is logged and the message
                    // dropped.
                    if (RestStateObject.Instance.GetApiDefinitions(AlertMessageTypeId) is null)
                    {
                        Log.Warn($"No matching API definitions found for notification message from {remoteIpAddress} " +
                                 $"of length {msg.Length}");
                        return Task.CompletedTask;
                    }

                    // XML alerts are converted to JSON first, so the handler gets them in the same
                    // form as JSON alerts.
                    if (JsonXmlUtils.IsXml(msg))
                    {
                        msg = JsonXmlUtils.XmlToJson(msg);
                    }

                    var ipAddress = remoteIpAddress.ToString();
                    // On this path no signature is checked; the alert message type id is passed
                    // where notifications pass a subscriber id, along with the caller's IP address
                    // as text.
                    WhrHandler.NotifyAdapter(msg, AlertMessageTypeId, ipAddress);
                }
                catch (Exception e)
                {
                    Log.Error($"Exception when handling notification message from {remoteIpAddress} " +
                              $"of length {msg.Length}", e);
                }
            }

            return Task.CompletedTask;
        }

        public async Task<HttpStatusCode> HandlePresenceMessageAsync(RestAPI apiDefs, string jmsg, string displayUrl, IHeaderDictionary headers)
        {
            if (string.IsNullOrWhiteSpace(jmsg))
            {
                Log.Error("Invalid message. Request failed.");
                return HttpStatusCode.BadRequest;
            }

            try
            {
                Log.Debug($"Received presence message on {displayUrl} of length {jmsg.Length}");
                // As in HandleMessageAsync, a missing signature header skips straight to the final
                // 400.
                if ((headers != null) && headers.TryGetValue(HMACHEADER, out StringValues receivedHashValue))
                {
                    var hash = receivedHashValue.FirstOrDefault();

                    // Presence registrations are signed with the tenant id as the HMAC key rather
                    // than with a subscriber's access token.
                    var tenantId = RestStateObject.Instance.TenantId;

                    if (!IsValidHash(jmsg, hash, tenantId))
                    {
                        Log.Error($"Presence message on {displayUrl} is unauthorized");
                        return HttpStatusCode.Unauthorized;
                    }

                    // JSON that fails to deserialize throws and ends in the 400 below; a body that
                    // parses but lacks PicAgentUrl or SerialNumber in AgentRegistration is
                    // rejected explicitly.
                    var msg = JsonSerializer.Deserialize<PresenceRegistrationMsg>(jmsg, JsonSerializerOptions);

                    if ((msg?.AgentRegistration?.PicAgentUrl == null) || (msg?.AgentRegistration?.SerialNumber == null))
                    {
                        Log.Error("Payload is empty");
                        return HttpStatusCode.BadRequest;
                    }

                    // The guard keeps ToStringSafe from running at all when debug logging is off.
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug($"Payload: {msg.AgentRegistration.ToStringSafe()}");
                    }

                    // Without a discover-devices message definition the registration cannot be
                    // acted on, so the sender gets 503, signalling a receiver-side gap rather than
                    // a bad message.
                    if (!apiDefs.TryGetMessageDef(RequestProcessingFlag.DiscoverDevices, out var discoverDef))
                    {
                        Log.Error($"Failed to register api instance after receiving presence info: Discover Message definition not found");
                        return HttpStatusCode.ServiceUnavailable;
                    }

                    // The definitions travel on the message itself, so RestMessageHandler receives
                    // everything it needs in one object.
                    msg.ApiDefs = apiDefs;
                    msg.DiscoverDef = discoverDef;

                    // Like asynchronous responses, the registration is processed on the thread
                    // pool while 200 is returned at once.
                    _ = Task.Run(async () =>
                    {
                        return await RestMessageHandler.HandleMessageAsync(msg, this);
                    });
                    
                    return HttpStatusCode.OK;
                }
            }
            catch (Exception e)
            {
                Log.Error($"Exception when processing received presence message on {displayUrl}", e);
            }
            Log.Info($"msg on {displayUrl} is a bad request");

            return HttpStatusCode.BadRequest;
        }

        /// <summary>
        ///     Validates whether the received message matches the MAC output created by our code for the same credentials.
        /// </summary>
        /// <param name="msg">Received message</param>
        /// <param name="hash">Received hash</param>
        /// <param name="accessToken">SI access token</param>
        /// <returns>True if HAMS validates, else false.</returns>
        public static bool IsValidHash(string msg, string hash, string accessToken)
        {
            // The three inputs are checked in turn and any null or empty one returns false with
            // its own log message instead of throwing.
            if (string.IsNullOrEmpty(accessToken))
            {
                Log.Error("No token");
                return false;
            }

            if (string.IsNullOrEmpty(hash))
            {
                Log.Error("No access info");
                return false;
            }

            if (string.IsNullOrEmpty(msg))
            {
                Log.Error("Null or empty message");
                return false;
            }

            byte[] encodedBytes = null;

            try
            {
                // The HMAC key is the UTF-8 encoding of the access token.
                using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(accessToken));
                int bytesCount = Encoding.UTF8.GetByteCount(msg);
                // Rent may return a larger array than asked for, for example 128 bytes for a
                // 100-byte message, so only the writtenCount bytes actually filled are hashed.
                encodedBytes = ArrayPool<byte>.Shared.Rent(bytesCount);

                int writtenCount = Encoding.UTF8.GetBytes(msg, 0, msg.Length, encodedBytes, 0);

                // The 32-byte HMAC-SHA256 result encodes to a 44-character Base64 string, which
                // must equal the received header value exactly, case included.
                return Convert.ToBase64String(hmac.ComputeHash(encodedBytes, 0, writtenCount)) == hash;
            }
            catch (Exception e)
            {
                Log.Error("Message validation failed", e);
                return false;
            }
            finally
            {
                // The rented buffer goes back to the shared pool on every path, including when
                // hashing throws.
                if (encodedBytes != null)
                {
                    ArrayPool<byte>.Shared.Return(encodedBytes);
                }
            }
        }

        public void AddListener(IMessageHandler listener, string eventName = null, Func<IListenerManager, EventArgs, Task> callback=null, int listenerPriorityForEvent = 0)
        {
            // Listeners are matched by runtime type; a second registration of the same type
            // replaces the first, and eventName, callback and priority are ignored.
            switch (listener)
            {
                case RestMessageHandler restMessageHandler:
                    RestMessageHandler = restMessageHandler;
                    break;
                case WebhookReceiverHandler webhookReceiverHandler:
                    WhrHandler = webhookReceiverHandler;
                    break;
                default:
                    Log.Error($"Unable to add unrecognized listener of type {listener?.GetType()}");
                    break;
            }
        }

        public void RemoveListener(IMessageHandler listener, string eventName = null)
        {
            // Removal compares references, so only the exact instance that was registered clears
            // its slot.
            if (listener == RestMessageHandler)
            {
                RestMessageHandler = null;
            }
            else if (listener == WhrHandler)
            {
                WhrHandler = null;
            }
            else
            {
                Log.Error($"Unable to remove unrecognized listener of type {listener?.GetType()}");
            }
        }

        private bool TryReadSubscriberId(string json, out string subscriberId)
        {
            subscriberId = null;
            if (string.IsNullOrWhiteSpace(json))
            {
                Log.Error("Json is null or empty");
                return false;
            }

            var byteCount = Encoding.UTF8.GetByteCount(json);
            // For example a 600-byte message is encoded on the stack, while a 5000-byte one goes
            // into a pooled array.
            var useHeap = byteCount > maxStackAllocSize;

            byte[] rented = null;

            try
            {
                // rented is assigned only in the heap branch, which lets the finally block return
                // exactly the array it rented.
                Span<byte> jsonBytes = useHeap
                    ? rented = ArrayPool.Rent(byteCount)
                    : stackalloc byte[byteCount];

                int written = Encoding.UTF8.GetBytes(json.AsSpan(), jsonBytes);
                // Slicing to the written length drops the unused tail of a rented array, which may
                // be longer than byteCount.
                var jsonSpan = jsonBytes[..written];

                var reader = new Utf8JsonReader(jsonSpan, isFinalBlock: true, state: default);

                // The reader walks every token, so a subscriber_id property at any nesting depth
                // matches, and the first one in document order wins.
                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType.PropertyName &&
                        reader.ValueTextEquals(SubscriberIdPropertyName))
                    {
                        // A subscriber_id whose value is a number, null or object ends the search
                        // with false instead of moving on to later properties.
                        if (!reader.Read() || reader.TokenType != JsonTokenType.String)
                        {
                            return false;
                        }

                        subscriberId = reader.GetString();
                        return true;
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                // Malformed JSON makes the reader throw, which is logged here and reported as
                // false.
                Log.Error("Exception reading subscriber ID", e);
                return false;
            }
            finally
            {
                if (useHeap && rented != null)
                {
                    ArrayPool.Return(rented);
                }
            }
        }

        /// <summary>
        /// Init, Start and Close do nothing; the service holds no connection or resources of its
        /// own to set up or release.
        /// </summary>
        public void Init()
        {
        }

        public void Start()
        {
        }

        public void Close()
        {
        }
    }
}
