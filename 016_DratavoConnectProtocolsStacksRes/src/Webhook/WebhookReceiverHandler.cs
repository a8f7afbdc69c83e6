/*
 * Receives webhook notifications as raw JSON, turns them into notification messages, and forwards
 * them to the single InputNG connection or to side channels. NotifyAdapter deserializes the
 * payload with the API's converter options, wraps it in an AdapterMessage and runs
 * ProcessMessageAsync in the background. That method sends connection events to the device channel
 * and drops filtered event ids. It hands certificate-deploy operation replies to an orchestrator,
 * deduplicates alerts by EventUuid, and sends everything else to TEConnection as InputNG.
 * Subscribe and Unsubscribe maintain the subscriber, filter and dedup dictionaries that these
 * paths read, and GetHealthState reports the HTTP server certificate with the listener port taken
 * from the callback URL.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Base.Statistics;
using Dratavo.Connect.Protocols.Stacks.Rest.StateMachines;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Webhook;

/// <summary>
/// Every InputNG built here goes to the one connection set through AddConnection; the subscriber,
/// filter and alert dictionaries are shared by all paths that call into this handler.
/// </summary>
public class WebhookReceiverHandler : IMessageHandler<AdapterMessage>
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// These shared default options are the fallback when none of an API's converter options match
    /// a payload.
    /// </summary>
    private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

    /// <summary>
    /// Notifications carrying either of these event ids go to the device channel and never reach
    /// the TE connection.
    /// </summary>
    private const string ConnectedEventId = "Cloud_Connected";
    private const string DisconnectedEventId = "Cloud_Disconnected";
    /// <summary>
    /// Only notifications whose ApiId equals this value are offered to the custom certificate
    /// deploy orchestrator.
    /// </summary>
    private const string CustomCertDeployApiId = "5FB6B63F-5B77-4027-A09D-632ED4215145";
    public const string OK = "ok";
    public const string NotificationRoute = "api/v1/notifications";
    /// <summary>
    /// Upper bound on LastSavedAlerts; AddAlert evicts the entry with the smallest saved time once
    /// this many are stored.
    /// </summary>
    public const int MaxAlertsCount = 20;

    public string ComponentId { get; private set; }
    /// <summary>
    /// Set by each successful Subscribe, so it holds the token of the most recent subscription
    /// rather than that of any particular subscriber.
    /// </summary>
    internal string LastToken { get; private set; }
    /// <summary>
    /// Keyed by subscriber id; the subscriber overload of NotifyAdapter refuses payloads for ids
    /// not present here.
    /// </summary>
    public ConcurrentDictionary<string, SubscriberInfo> Subscribers { get; set; } = new();
    /// <summary>
    /// Maps an alert EventUuid to the Unix seconds at which it was saved; ProcessMessageAsync uses
    /// it to drop repeated alerts.
    /// </summary>
    public ConcurrentDictionary<string, long> LastSavedAlerts { get; set; } = new();
    /// <summary>
    /// Maps a subscriber id to the event ids that ProcessMessageAsync drops instead of forwarding.
    /// </summary>
    public ConcurrentDictionary<string, HashSet<string>> EventIdFilter { get; set; } = new();

    internal string CallbackUrl
    {
        get
        {
            // Read from the shared state object on every access, so the URL follows changes to the
            // webhook address.
            var whrAddress = RestStateObject.Instance.WhrAddress;
            return BuildCallbackUrl(whrAddress);
        }
    }
    protected IConnection<InputNG> TEConnection { get; set; }
    /// <summary>
    /// Static, so every handler instance reads and updates the same health object; GetHealthState
    /// dereferences it without a null check, so it must be assigned before that call.
    /// </summary>
    public static HealthCheckState Health { get; set; }
    private CustomCertificateDeployOrchestrator CustomCertificateDeployOrchestrator { get; set; }

    /// <summary>
    /// AutoReset is false, so once started the timer raises Elapsed a single time and stays stopped
    /// until started again.
    /// </summary>
    public System.Timers.Timer CertActivationTimer = new System.Timers.Timer { AutoReset = false };

    public WebhookReceiverHandler()
    {
    }

    public void Start()
    {

    }

    public void Init()
    {
    }

    /// <summary>
    /// Only logs; the dictionaries, the connection and the timer are left as they are.
    /// </summary>
    public void Close()
    {
        Log.Debug("Dispose");
    }

    public void AddConnection(IConnection connection, ConnectionType type = ConnectionType.None)
    {
        // A single connection is kept whatever the type argument; the cast throws if the
        // connection does not carry InputNG, and a later call replaces the previous connection.
        TEConnection = (IConnection<InputNG>)connection;
    }

    public IConnection GetConnection(ConnectionType type = ConnectionType.None)
    {
        return TEConnection;
    }

    public void RemoveConnection(ConnectionType type = ConnectionType.None)
    {
        // Afterwards, any message that reaches the send step in ProcessMessageAsync throws on the
        // null connection and is logged there.
        TEConnection = null;
    }

    /// <summary>
    /// Periodic update health state and also init in the first access
    /// </summary>
    public HealthCheckState GetHealthState()
    {
        // The timestamp is refreshed on every call, even when the certificate steps below fail.
        Health.Timestamp = DateTime.UtcNow;

        // The Uri constructor throws for a malformed callback URL, and the catch then marks health
        // as failed with that message; the port falls back to the scheme's default when the
        // address gives none.
        try
        {
            // any valid URI can be interpreted as the webhook listener port
            var callbackUri = new Uri(CallbackUrl);

            if (Health.CertificateList == null)
            {
                Health.CertificateList = [];
            }

            // Existing HTTP entries are removed before the current one is added, so repeated calls
            // don't pile up copies, while certificates for other protocols are kept.
            var foundCerts = Health.CertificateList.Where(x => x.Protocol == Common.Certificate.Protocol.Http).ToList();

            if (foundCerts.Any())
            {
                // Except yields distinct elements, so duplicate entries among the remaining
                // certificates are also collapsed here.
                Health.CertificateList = Health.CertificateList.Except(foundCerts).ToList();
            }

            var httpCertificate = RestStateObject.Instance.WhrCertificateStorage.HttpCertificate;

            if (httpCertificate is not null)
            {
                var cert = httpCertificate.MapToCertificateData(
                    ComponentType.RestProtocolInstance,
                    CertificateType.server,
                    Common.Certificate.Protocol.Http,
                    callbackUri.Port,
                    isFromTrustStore: false);

                Health.CertificateList.Add(cert);
            }
            else
            {
                // Without a server certificate the list simply has no HTTP entry; Status and
                // ErrorMessage are not changed on this path.
                Log.Warn("Unable to get server certificate data: Server certificate is null");
            }
        }
        catch (Exception exception)
        {
            Log.Error($"Invalid callback Url {CallbackUrl}", exception);
            Health.ErrorMessage = $"Failed to access http cert; {exception.Message}";
            Health.Status = false;
        }

        return Health;
    }

    public async Task<bool> HandleMessageAsync(AdapterMessage message, IListenerManager sender)
    {
        // Returns true whenever ProcessMessageAsync completes without throwing; that method
        // catches and logs its own failures, so dropped or failed notifications still count as
        // handled here.
        try
        {
            await ProcessMessageAsync(message).ConfigureAwait(false);
            return true;
        }
        catch (Exception exception)
        {
            Log.Error("Command failed with exception", exception);

            if (exception is TaskCanceledException tce)
            {
                // Tells a cancellation requested through its token apart from other task
                // cancellations, for logging only; both cases return false.
                if (tce.CancellationToken.IsCancellationRequested)
                {
                    Log.Error("TaskCanceledException on requested cancellation.");
                }
            }
        }
        return false;
    }

    public async Task ProcessMessageAsync(AdapterMessage msg)
    {
        ExceptionDispatchInfo capturedException = null;

        // A missing message or message id is dropped before any metrics are started.
        if (msg is null || string.IsNullOrWhiteSpace(msg.MessageId))
        {
            Log.Error("Empty messages is ignored.");
            return;
        }

        try
        {
            InputNG input = null;

            Log.Debug($"Processing message {msg.MessageId}");

            // The processing-start time is recorded here and carried inside the InputNG, so it
            // also covers the filtering and conversion that happen before the send.
            var metrics = new PAtoMSMessageMetrics() { PAToMSMessageType = PAToMSMessageType.Alert };
            metrics.SignalResponseOrAlertMessageProcessingStart();

            switch (msg.MessageId)
            {
                case AdapterMessage.NOTIFYMSG:
                    if (msg.Notification == null)
                    {
                        Log.Error($"Empty data object in Notify message {msg.MessageId}");
                        return;
                    }

                    var notification = msg.Notification;

                    if (string.IsNullOrEmpty(notification.DeviceId) || string.IsNullOrEmpty(notification.EventId))
                    {
                        Log.Error($"Notification event data {msg.Notification} is corrupted.");
                        return;
                    }

                    // Checked first, so connection events bypass the subscriber filter and the
                    // duplicate check and are written to the device channel instead of being sent
                    // as InputNG.
                    if (notification.EventId == ConnectedEventId || notification.EventId == DisconnectedEventId)
                    {
                        Log.Debug($"Received connection status event from {notification.DeviceId} : {notification.EventId}");

                        await HandleConnectionEventAsync(notification, msg.ApiId, msg.ApiInstanceAddress).ConfigureAwait(false);
                        return;
                    }
                    else if (!string.IsNullOrWhiteSpace(notification.SubscriberId) && this.EventIdFilter.TryGetValue(notification.SubscriberId, out var eventIdFilter) &&
                               eventIdFilter.Contains(notification.EventId))
                    {
                        // Reached when the notification's subscriber id has a filter set that
                        // contains its event id; nothing is sent.
                        Log.Debug($"Filtered out event {notification.EventId} from device {notification.DeviceId} with subscriber Id {notification.SubscriberId}");
                        return;
                    }
                    else if (!string.IsNullOrWhiteSpace(notification.OperationId))
                    {
                        // If notification is a response to an operation, it may map to a custom certificate deploy operation.
                        // If so, handle using the custom certificate deploy orchestrator instead of passing to TE.
                        string telriviaOperationMessageId = notification.OperationMessageId;
                        // Only replies from the certificate-deploy API are offered to the
                        // orchestrator, and only after AddCertificateDeployOrchestartor has run;
                        // when MoveNextAsync returns false, the reply falls through and is
                        // forwarded as a normal operation response.
                        if (msg.ApiId == CustomCertDeployApiId && CustomCertificateDeployOrchestrator is not null)
                        {
                            var moved = await CustomCertificateDeployOrchestrator.MoveNextAsync(notification.DeviceId, notification.OperationId, notification.OperationResult, notification.OperationResource);
                            if (moved)
                            {
                                // Perform no other action or log, cert reply now handled entirely before Adapter
                                return;
                            }
                        }

                        // Operation replies use the notification's OperationMessageId as the
                        // InputNG message id and carry OperationResource as the resource;
                        // ErrorMessage is filled only when ConvertToNotificationMsg found
                        // OperationResult equal to the definition's error value.
                        input = new InputNG(telriviaOperationMessageId, ConnectionInfo.Default)
                        {
                            OperationId = notification.OperationId,
                            OperationResult = notification.OperationResult,
                            DeviceId = notification.DeviceId,
                            DeviceType = notification.DeviceType,
                            TransactionId = TransactionHelper.GetTransactionId(),
                            ApiId = msg.ApiId,
                            ApiInstanceId = msg.ApiInstanceAddress,
                            Resource = notification.OperationResource,
                            PAtoMSMessageMetrics = metrics,
                            ConnectionStatusEvent = DetermineConnectionStatusEvent(notification),
                            // Set error message, only when the notification is an error
                            ErrorMessage = notification.IsError ? notification.EventDescription : null
                        };
                    }
                    else
                    {
                        // EventUuid can be empty if, for example,
                        // 1. the "Cloud_Connected"/"Cloud_Disconnected" event is received, or
                        // 2. the event is an Operation Response received as an Alert (we will receive alert only if notification UUID is not present in Operation Response).
                        // In this case, we don't need to check for duplicate events.
                        if (string.IsNullOrEmpty(notification.EventUuid) || !LastSavedAlerts.ContainsKey(notification.EventUuid))
                        {
                            // Only save the EventUUID if it is not an empty string (some notification types do not have an EventUUID since its optional)
                            if (!string.IsNullOrEmpty(notification.EventUuid))
                            {
                                // The id is recorded before the InputNG is built and sent, so a
                                // later copy with the same EventUuid takes the duplicate branch;
                                // because at most MaxAlertsCount ids are kept, a very old id can
                                // pass again.
                                AddAlert(notification.EventUuid);
                            }

                            // The message id is the definition's MessageIdOverride when set,
                            // otherwise EventType in upper case (for example "alarm" becomes
                            // "ALARM", or null when EventType is null); the whole notification is
                            // serialized as the resource.
                            input = new InputNG(string.IsNullOrWhiteSpace(notification.MessageIdOverride)
                                    ? notification.EventType?.ToUpperInvariant()
                                    : notification.MessageIdOverride,
                                 ConnectionInfo.Default)
                            {
                                DeviceId = notification.DeviceId,
                                DeviceType = notification.DeviceType,
                                TransactionId = TransactionHelper.GetTransactionId(),
                                ApiId = msg.ApiId,
                                ApiInstanceId = msg.ApiInstanceAddress,
                                Resource = JsonSerializer.SerializeToNode(notification, JsonSerializerOptions),
                                PAtoMSMessageMetrics = metrics,
                                ConnectionStatusEvent = DetermineConnectionStatusEvent(notification)
                            };
                        }
                        else
                        {
                            // A duplicate leaves input null, so nothing is sent.
                            Log.Debug($"Duplicate {notification.EventId} alert {notification.EventUuid}");
                        }
                    }

                    break;
                case AdapterMessage.ERRORMSG:
                    // Errors from the receiver are only logged; nothing is sent.
                    Log.Error($"Error message from Webhook Receiver {msg.Message}.");
                    break;
                default:
                    Log.Warn($"Ignore msg {msg.MessageId}.");
                    break;
            }

            // input stays null for every dropped, duplicate, error or unknown message, so only
            // inputs built above are sent.
            if (input is not null)
            {
                Log.Info($"Sending message {input.MessageId} with trid:{input.TransactionId} to the TE");
                // If no connection was added, TEConnection is null here and the resulting
                // exception is handled by the catch below.
                TEConnection.Send(input, this);
            }
        }
        catch (Exception exception)
        {
            Log.Error("Command failed with exception", exception);

            if (exception is TaskCanceledException tce)
            {
                if (tce.CancellationToken.IsCancellationRequested)
                {
                    Log.Error("TaskCanceledException on requested cancellation.");
                }
            }

            // The exception is captured and logged again as a warning after the try, but it is not
            // rethrown, so callers see normal completion.
            capturedException = ExceptionDispatchInfo.Capture(exception);
        }

        if (capturedException is not null)
        {
            Log.Warn("Notification Ignored", capturedException.SourceException);
        }
    }

    /// <summary>
    /// Subscribe to the Webhook Receiver for notifications from the webhook listener
    /// </summary>
    /// <param name="subscriber">The subscriber to the webhook listener</param>
    /// <param name="apiId">The ApiId for the webhook</param>
    /// <param name="apiInstanceId">The ApiInstance for the webhook</param>
    /// <param name="accessToken">The Access token for the webhook</param>
    /// <param name="eventIdFilter">HashSet of eventIds to filter out from processing in the TE, if matching</param>
    /// <returns>True if subscription is successful, otherwise false.</returns>
    public bool Subscribe(
        string subscriber,
        string apiId,
        string apiInstanceId,
        string accessToken,
        HashSet<string> eventIdFilter)
    {
        // All four strings are required; the filter may be null, in which case any existing filter
        // for the subscriber is left untouched.
        if (string.IsNullOrEmpty(subscriber) || string.IsNullOrEmpty(apiId) ||
            string.IsNullOrEmpty(apiInstanceId) || string.IsNullOrEmpty(accessToken))
        {
            Log.Error("Arguments are null or empty.");
            return false;
        }

        if (string.IsNullOrEmpty(this.CallbackUrl))
        {
            Log.Error("Not initialized");
            return false;
        }

        // For a new subscriber, TryAdd stores the caller's set itself; for an existing one, the
        // new ids are merged into the stored set, so filters only grow until Unsubscribe. Example:
        // stored {A} plus new {B} gives {A, B}.
        if (eventIdFilter is not null && !this.EventIdFilter.TryAdd(subscriber, eventIdFilter))
        {
            this.EventIdFilter[subscriber].UnionWith(eventIdFilter);
        }

        LastToken = accessToken;

        // Indexer assignment replaces any previous entry for the same subscriber, unlike
        // TryAddSubscriberInfo.
        Subscribers[subscriber] = new SubscriberInfo()
        {
            ApiId = apiId,
            ApiInstanceId = apiInstanceId,
            AccessToken = accessToken
        };

        return true;
    }

    public bool TryAddSubscriberInfo(WhrSubscriberInfo whrSubscriberInfo)
    {
        var subscriberInfo = new SubscriberInfo()
        {
            ApiId = whrSubscriberInfo.ApiId,
            ApiInstanceId = whrSubscriberInfo.ApiInstanceId,
            AccessToken = whrSubscriberInfo.AccessToken
        };

        // Returns false and keeps the existing entry when the subscriber id is already present.
        return this.Subscribers.TryAdd(whrSubscriberInfo.SubscriberId, subscriberInfo);
    }

    public List<WhrSubscriberInfo> GetSubscriberInfo(string apiId, string apiInstanceId)
    {
        // Only subscribers of this exact API and instance with a non-blank token are returned,
        // each rebuilt with its dictionary key as the subscriber id.
        return Subscribers
            .Where(s => s.Value.ApiId == apiId && s.Value.ApiInstanceId == apiInstanceId && !string.IsNullOrWhiteSpace(s.Value.AccessToken))
            .Select(s => new WhrSubscriberInfo(s.Key, s.Value.AccessToken, apiId, apiInstanceId))
            .ToList();
    }

    public string GetAccessToken(string subscriberId)
    {
        // Unknown subscriber ids give null.
        return Subscribers.TryGetValue(subscriberId, out var subscriberInfo) ? subscriberInfo.AccessToken : null;
    }

    /// <summary>
    /// Remove the specified subscriber from the list of webhook subscribers
    /// </summary>
    public bool Unsubscribe(string subscriber)
    {
        if (string.IsNullOrEmpty(subscriber))
        {
            Log.Error("subscriber is null or empty.");
            return false;
        }

        if (string.IsNullOrEmpty(this.CallbackUrl))
        {
            Log.Error("Not initialized");
            return false;
        }

        // A subscriber registered without a filter has no entry here, so this warning also appears
        // for such subscribers; the subscriber is removed either way and the result is true.
        if (!this.EventIdFilter.TryRemove(subscriber, out _))
        {
            Log.Warn($"Failed to remove event id filter for subscriber {subscriber}");
        }

        Log.Debug($"Removing subscriber {subscriber}");
        Subscribers.TryRemove(subscriber, out _);
        return true;
    }

    public async Task<HttpStatusCode> NotifyAdapter(string jmsg, string subscriberId)
    {
        AdapterMessage rmsg;

        // An empty payload or id gives BadRequest, while an unknown subscriber below gives
        // InternalServerError.
        if (string.IsNullOrEmpty(jmsg) || string.IsNullOrEmpty(subscriberId))
        {
            Log.Error("Empty notification messages or subscriberId");
            return HttpStatusCode.BadRequest;
        }

        if (string.IsNullOrEmpty(subscriberId))
        {
            Log.Error("Invalid subscriber ID.");
            return HttpStatusCode.BadRequest;
        }

        if (!Subscribers.TryGetValue(subscriberId, out var subscriberInfo))
        {
            Log.Error($"Subscriber {subscriberId} not found.");
            return HttpStatusCode.InternalServerError;
        }

        // Conversion uses the API and instance stored for the subscriber, not values taken from
        // the payload.
        var imsg = ConvertToNotificationMsg(jmsg, subscriberInfo.ApiId, subscriberInfo.ApiInstanceId);
        if (imsg is null)
        {
            Log.Error("Failed to map JSON to NotificationMsg");
            return HttpStatusCode.BadRequest;
        }

        Log.Debug($"Received notification message {imsg.EventUuid}");

        // The SubscriberId and EventId checked here come from the deserialized payload.
        if (string.IsNullOrEmpty(imsg.SubscriberId) || string.IsNullOrEmpty(imsg.EventId))
        {
            Log.Error("Invalid Msg with null or empty EventId or SubscriberId");
            return HttpStatusCode.BadRequest;
        }

        Log.Info($"Received notification message {imsg.EventId} for {imsg.SubscriberId}");

        try
        {
            rmsg = AdapterMessage.CreateNotificationMsg(imsg, subscriberInfo.ApiId, subscriberInfo.ApiInstanceId);
            // Processing runs on the thread pool without being awaited, so OK is returned as soon
            // as the message is built; later failures are only logged inside ProcessMessageAsync.
            _ = Task.Run(async () => await ProcessMessageAsync(rmsg).ConfigureAwait(false));

            return HttpStatusCode.OK;
        }
        catch (Exception e)
        {
            Log.Error($"Can't process notification message {imsg.EventUuid}; {e.Message}");
            return HttpStatusCode.InternalServerError;
        }
    }

    public HttpStatusCode NotifyAdapter(string jmsg, string apiId, string apiInstanceAddress)
    {
        // Unlike the subscriber overload, this path needs no registered subscriber and does not
        // check EventId here; ProcessMessageAsync later drops notifications that lack a DeviceId
        // or EventId.
        var imsg = ConvertToNotificationMsg(jmsg, apiId, apiInstanceAddress);
        if (imsg is null)
        {
            Log.Error("Failed to map JSON to NotificationMsg");
            return HttpStatusCode.BadRequest;
        }

        Log.Info($"Received notification message {imsg.EventId} from {apiInstanceAddress}");

        try
        {
            var rmsg = AdapterMessage.CreateNotificationMsg(imsg, apiId, apiInstanceAddress);
            _ = Task.Run(async () => await ProcessMessageAsync(rmsg).ConfigureAwait(false));

            return HttpStatusCode.OK;
        }
        catch (Exception e)
        {
            Log.Error($"Can't process notification message {imsg.EventUuid}; {e.Message}");
            return HttpStatusCode.InternalServerError;
        }
    }

    private static NotificationMsg ConvertToNotificationMsg(string jmsg, string apiId, string apiInstanceAddress)
    {
        // Null signals failure; both NotifyAdapter overloads answer it with BadRequest.
        if (string.IsNullOrEmpty(jmsg) || string.IsNullOrEmpty(apiId))
        {
            Log.Error("jmsg or apiId is null/empty.");
            return null;
        }

        var apiDefs = RestStateObject.Instance.GetApiDefinitions(apiId);
        if (apiDefs is null)
        {
            Log.Error($"Couldn't find api definitions for {apiId}");
            return null;
        }

        // Determine if we have identified a WHR message
        foreach (var serializerOption in apiDefs.SortedWhrConverterSerializerOptions)
        {
            // Converters are tried in the order given by SortedWhrConverterSerializerOptions; the
            // first one that yields a non-null message wins and the rest are skipped.
            var options = serializerOption.Options;
            var whrMsgDefinition = serializerOption.def;

            try
            {
                var imsg = JsonSerializer.Deserialize<NotificationMsg>(jmsg, options);
                if (imsg is not null)
                {
                    // The matching definition's settings are copied onto the message: IsError is
                    // true only when OperationResult equals its ErrorValue, and the connection
                    // status path and value later drive DetermineConnectionStatusEvent.
                    imsg.MessageIdOverride = whrMsgDefinition.MessageIdOverride;
                    imsg.IsError = imsg.OperationResult == whrMsgDefinition.ErrorValue;
                    imsg.ConnectionStatusPath = whrMsgDefinition.ConnectionStatusPath;
                    imsg.ConnectionStatusValue = whrMsgDefinition.ConnectionStatusValue;
                    return imsg;
                }
            }
            catch (JsonException)
            {
                // A JsonException means this converter does not fit the payload, and the loop
                // moves on; other exceptions are logged as errors but also continue the loop.
                Log.Debug("Converter did not match payload");
            }
            catch (Exception e)
            {
                Log.Error($"Couldn't deserialize notification message for api instance {apiInstanceAddress}", e);
            }
        }

        Log.Debug($"None of the {apiDefs.SortedWhrConverterSerializerOptions.Count} converters were used. Using default serialization");

        try
        {
            // The fallback with default options sets none of the definition fields and can itself
            // yield null for a JSON null literal, which callers treat as a failure.
            return JsonSerializer.Deserialize<NotificationMsg>(jmsg, JsonSerializerOptions);
        }
        catch (Exception e)
        {
            Log.Error($"Couldn't deserialize notification message for api instance {apiInstanceAddress}", e);
            return null;
        }
    }

    /// <summary>
    /// Until this is called, certificate-deploy replies are forwarded as normal operation
    /// responses.
    /// </summary>
    public void AddCertificateDeployOrchestartor(CustomCertificateDeployOrchestrator certificateDeployOrchestrator)
    {
        this.CustomCertificateDeployOrchestrator = certificateDeployOrchestrator;
    }

    internal void AddAlert(string notificationEventUuid)
    {
        lock (this.LastSavedAlerts)
        {
            // Once MaxAlertsCount ids are stored, the one with the smallest saved Unix time is
            // removed before inserting. Example: with saved times 100, 105 and 110 among the
            // entries, the id saved at 100 is dropped. Ties keep the first entry seen because the
            // comparison is strict.
            if (this.LastSavedAlerts.Count >= WebhookReceiverHandler.MaxAlertsCount)
            {
                long minTime = long.MaxValue;
                var idx = string.Empty;

                foreach (var a in this.LastSavedAlerts)
                {
                    if (a.Value < minTime)
                    {
                        idx = a.Key;
                        minTime = a.Value;
                    }
                }

                this.LastSavedAlerts.TryRemove(idx, out _);
            }
        }

        // TryAdd fails when the id is already stored; the existing timestamp is kept and only an
        // error is logged.
        if (!this.LastSavedAlerts.TryAdd(notificationEventUuid, DateTimeOffset.UtcNow.ToUnixTimeSeconds()))
        {
            Log.Error($"failed to save alert {notificationEventUuid} to a list of saved alerts");
        }
    }

    /// <summary>
    /// The route is appended with no separator, so the webhook address must already end with one
    /// for the route to form its own path segment.
    /// </summary>
    internal static string BuildCallbackUrl(string webhookAddress) => webhookAddress + NotificationRoute;

    private async Task HandleConnectionEventAsync(NotificationMsg notification, string apiId, string apiInstanceId)
    {
        var connected = notification.EventId == DisconnectedEventId;
        // A missing or unparsable timestamp only produces a warning; the current UTC time set by
        // the helper is used instead.
        if (!TryGetDateTimeFromNotification(notification, out var timestampDateTime))
        {
            Log.Warn($"Could not extract timestamp for connection alert from {notification.DeviceId}, using current timestamp");
        }

        var discoveredDevice = new DiscoveredDevice(
            notification.DeviceId,
            notification.DeviceType,
            apiId,
            connected,
            apiInstanceId,
            timestampDateTime);

        // The device record goes to the shared new-device channel; nothing is sent to the TE
        // connection for connection events.
        await RestStateObject.Instance.NewDeviceHelper.WriteDeviceToChannelAsync(discoveredDevice).ConfigureAwait(false);
    }

    /// <summary>
    /// Attempt to extract DateTime value from a notification Timestamp input.
    ///
    /// Periphs may send different formats depending on the use case; attempt to parse with a few different helpers.
    ///
    /// If extraction fails for any reason, the current time is returned instead and the method returns false
    /// (This function does not log an error because there is valid reasoning for some APIs to omit timestamps).
    /// </summary>
    private bool TryGetDateTimeFromNotification(NotificationMsg notification, out DateTime resultDateTime)
    {
        // Set before any parsing, so every false return still leaves the current UTC time in the
        // out value.
        resultDateTime = DateTime.UtcNow;

        if (string.IsNullOrEmpty(notification.Timestamp))
        {
            return false;
        }

        // Try to parse from DateTimeOffset values, ISO-formatted timestamps are best handled here
        if (DateTimeOffset.TryParse(notification.Timestamp, out var dateTimeOffset))
        {
            // DateTime keeps the parsed clock time and drops the offset, so a value with a
            // non-zero offset is not shifted to UTC.
            resultDateTime = dateTimeOffset.DateTime;
            return true;
        }

        // Try to parse from Unix epoch seconds
        if (long.TryParse(notification.Timestamp, out var unixTimestamp))
        {
            // Reached only when DateTimeOffset parsing fails; the digits are read as seconds since
            // the Unix epoch, giving UTC clock time, and values outside DateTimeOffset's range
            // make FromUnixTimeSeconds throw ArgumentOutOfRangeException.
            resultDateTime = DateTimeOffset
                .FromUnixTimeSeconds(unixTimestamp)
                .DateTime;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns ConnectedUnknown when the definition supplied no path or value, when the
    /// notification has no OperationResource, or when the path finds nothing; otherwise it compares
    /// the first match's text with the configured value. Example: with value "online", a match of
    /// "online" gives ConnectedMessage and "offline" gives DisconnectedMessage.
    /// </summary>
    internal ConnectionStatusEvent DetermineConnectionStatusEvent(NotificationMsg msg)
    {
        // JSON Path or Value has not been populated by Periph Config
        if (string.IsNullOrEmpty(msg.ConnectionStatusPath) || string.IsNullOrEmpty(msg.ConnectionStatusValue) || (msg.OperationResource == null))
        {
            return ConnectionStatusEvent.ConnectedUnknown;
        }

        // Extract all token matches relative to msg.OperationResource
        var tokenMatches = msg.OperationResource.GetMatchingTokens(msg.ConnectionStatusPath);

        // Use first element; warn if multiple elements were matched
        if (tokenMatches.Count > 1)
        {
            Log.Warn($"Multiple connection status token matches found (expected: 1, received: {tokenMatches.Count}), using the first match");
        }

        // The comparison below is ordinal and case-sensitive, so a match of "Online" against a
        // configured "online" counts as disconnected.
        var extractedComparison = tokenMatches.FirstOrDefault()?.ToString();

        // Could not find value based on supplied Path
        if (string.IsNullOrEmpty(extractedComparison))
        {
            // An empty first match is treated like no match at all.
            return ConnectionStatusEvent.ConnectedUnknown;
        }

        // Compare extracted value with the "connected key"
        return msg.ConnectionStatusValue != extractedComparison
            ? ConnectionStatusEvent.DisconnectedMessage
            : ConnectionStatusEvent.ConnectedMessage;
    }
}
