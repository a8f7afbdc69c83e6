/*
 * Receives webhook notifications from subscribed APIs, turns their JSON into NotificationMsg
 * objects using per-API converter options, and processes each one on a background task. Connection
 * events go to the NewDeviceHelper channel. Operation results and new alerts become InputNG
 * messages sent over TEConnection. Subscribers, EventIdFilter and LastSavedAlerts are shared
 * between the HTTP entry points and the background processing. AddConnection and Start must run
 * before notifications arrive, because processing dereferences TEConnection and NewDeviceHelper.
 */
using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.Connections;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Base.CommunicationParameters;
using Dratavo.IoT.Common.Configuration;
using Dratavo.IoT.Protocols.Stacks.Base.Statistics;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Common.Debug;
using Dratavo.IoT.Common.Utility;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Protocols.Stacks.Rest.Utilities;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Protocols.Stacks.Rest.StateMachines;
using Dratavo.IoT.Common.Json;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Webhook
{
    public class WebhookReceiverHandler : IMessageHandler<AdapterMessage>
    {
        /// <summary>
        /// Shared options used for the fallback deserialization in ConvertToNotificationMsg and for
        /// serializing whole alert notifications into InputNG.Resource.
        /// </summary>
        private static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

        /// <summary>
        /// Logger named after the declaring type, found through reflection on the current method.
        /// </summary>
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        #region Fixed strings
        public const string OK = "ok";
        /// <summary>
        /// Notifications with this EventId or DisconnectedEventId are routed to
        /// HandleConnectionEventAsync and never become an InputNG sent over TEConnection.
        /// </summary>
        private const string ConnectedEventId = "Cloud_Connected";
        private const string DisconnectedEventId = "Cloud_Disconnected";
        /// <summary>
        /// BuildCallbackUrl appends this route to the configured webhook address.
        /// </summary>
        public const string NotificationRoute = "api/v1/notifications";
        /// <summary>
        /// AddAlert evicts the oldest entry once the count reaches this value. For example, with 20
        /// alerts stored, adding a 21st first removes the one with the smallest timestamp, so 20
        /// remain.
        /// </summary>
        public const int MaxAlertsCount = 20; // threshold of 20 notification is chosen arbitrarily.
        #endregion
        #region Data

        public string ComponentId { get; private set; }
        /// <summary>
        /// Holds the access token from the most recent Subscribe call; TryAddSubscriberInfo does
        /// not update it.
        /// </summary>
        internal string LastToken { get; private set; }
        /// <summary>
        /// List of subscriptions keyed by subscriber
        /// </summary>
        public ConcurrentDictionary<string, SubscriberInfo> Subscribers { get; set; } = new ConcurrentDictionary<string, SubscriberInfo>();

        /// <summary>
        /// Maps an alert's EventUuid to the Unix time in seconds when it was first processed, so
        /// repeated deliveries of the same alert are dropped; AddAlert keeps it bounded.
        /// </summary>
        public ConcurrentDictionary<string, long> LastSavedAlerts { get; set; } = new();

        /// <summary>
        /// Maps a subscriber id to the EventIds that must be dropped for that subscriber; repeated
        /// Subscribe calls merge new ids into the existing set rather than replacing it.
        /// </summary>
        public ConcurrentDictionary<string, HashSet<string>> EventIdFilter { get; set; } = new();

        /// <summary>
        /// Recomputed on every read from the shared state's current WhrAddress, so a changed
        /// address takes effect without rebuilding this handler.
        /// </summary>
        internal string CallbackUrl => BuildCallbackUrl(RestStateObject.Instance.WhrAddress);

        /// <summary>
        /// Destination for every InputNG this handler builds, including those sent by
        /// NewDeviceHelper; AddConnection sets it and RemoveConnection clears it.
        /// </summary>
        protected IConnection<InputNG> TEConnection { get; set; }
        /// <summary>
        /// Static, so all instances share and mutate the same health object in GetHealthState.
        /// </summary>
        public static HealthCheckState Health { get; set; }
        internal NewDeviceHelper NewDeviceHelper { get; set; }
        /// <summary>
        /// Optional; when set, it gets first chance to consume operation results for one specific
        /// ApiId in ProcessMessageAsync.
        /// </summary>
        private CustomCertificateDeployOrchestrator CustomCertificateDeployOrchestrator { get; set; }

        /// <summary>
        /// AutoReset is false, so each start of this timer raises Elapsed once.
        /// </summary>
        public System.Timers.Timer CertActivationTimer = new System.Timers.Timer { AutoReset = false };
        #endregion

        #region Construction
        public WebhookReceiverHandler()
        {
        }

        #region IMessageHandler Members
        public void Start()
        {
            // The helper's send callback captures this handler, so it sends through whichever
            // TEConnection is current when a message is sent, not when Start ran.
            NewDeviceHelper = BuildNewDeviceHelper();
        }

        public void Init()
        {
            // Not needed for now
        }

        public void Close()
        {
            Log.Debug("Dispose");
            // Requires Start to have run first; otherwise NewDeviceHelper is null and this throws.
            NewDeviceHelper.Dispose();
        }

        public void AddConnection(IConnection connection, ConnectionType type = ConnectionType.MainConnection)
        {
            // The connection type is ignored and a single connection slot is kept; the cast throws
            // if the connection does not carry InputNG.
            TEConnection = (IConnection<InputNG>)connection;
        }

        public IConnection GetConnection(ConnectionType type = ConnectionType.MainConnection)
        {
            // Returns the single stored connection whatever type is asked for, or null after
            // RemoveConnection.
            return TEConnection;
        }

        public void RemoveConnection(ConnectionType type = ConnectionType.MainConnection)
        {
            TEConnection = null;
        }
        #endregion
        #endregion

        /// <summary>
        /// migrated from rest stack
        /// </summary>
        /// <returns></returns>
        public HealthCheckState GetHealthState()
        {
            Health.Timestamp = DateTime.UtcNow;
            try
            {
                // Throws for a URL that is not absolute, which lands in the catch and marks health
                // as failed.
                Uri uri = new Uri(CallbackUrl);
                if (Health.CertificateList == null)
                {
                    Health.CertificateList = new List<CertificateData>();
                }

                // Decativate stale WHR certificate in Health message.
                List<CertificateData> certData = Health.CertificateList.Where(x => x.Protocol == Dratavo.IoT.Common.Certificate.Protocol.Http).ToList();
                // Drops every Http entry left by earlier calls before the current certificate is
                // added.
                if (certData.Any())
                {
                    Health.CertificateList = Health.CertificateList.Except(certData).ToList();
                }

                var httpCertData = RestStateObject.Instance.WhrCertificateStorage.GetServerCertificateData(ComponentType.WebhookReceiver);
                if (httpCertData != null)
                {
                    httpCertData.Port = uri.Port;
                    Health.CertificateList.Add(httpCertData);
                }
            }
            catch (Exception e)
            {
                Log.Error($"Invalid callback Url {CallbackUrl}", e);
                Health.ErrorMessage = "Failed to access http cert; " + e.Message;
                Health.Status = false;
            }

            return Health;
        }

        /// <summary>
        /// Called by external classes when this class is dequeued by adapters to process this message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="sender"></param>
        /// <returns></returns>
        public async Task<bool> HandleMessageAsync(AdapterMessage message, IListenerManager sender)
        {
            try
            {
                await ProcessMessageAsync(message).ConfigureAwait(false);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Command failed with exception", ex);

                // Separates a cancellation that was actually requested through the token from
                // other task cancellations such as timeouts, for logging only.
                if (ex is TaskCanceledException && ((TaskCanceledException)ex).CancellationToken.IsCancellationRequested)
                {
                    Log.Error("TaskCanceledException on requested cancellation.");
                }
            }

            return false;
        }

        /// <summary>
        /// Dispatches on MessageId. A Notify message is validated, then either routed as a
        /// connection event, dropped by the subscriber's filter, consumed by the certificate
        /// orchestrator, turned into an operation-result InputNG, dropped as a duplicate alert, or
        /// turned into an alert InputNG. Exceptions are logged and swallowed so callers never see
        /// them.
        /// </summary>
        public async Task ProcessMessageAsync(AdapterMessage msg)
        {
            // Only used to log the original exception as a warning after the catch; it is never
            // rethrown.
            ExceptionDispatchInfo capturedException = null;

            if (msg == null || string.IsNullOrWhiteSpace(msg.MessageId))
            {
                Log.Error("Empty messages is ignored.");
                return;
            }

            try
            {
                InputNG outMti = null;
                Log.Debug($"Processing message {msg.MessageId}");

                // Created before dispatch so the recorded processing start covers validation and
                // mapping; the same metrics object travels on the outgoing InputNG.
                var patoMSMessageMetrics = new PAtoMSMessageMetrics { PAToMSMessageType = PAToMSMessageType.ResponseOrAlert };
                patoMSMessageMetrics.SignalResponseOrAlertMessageProcessingStart();

                switch (msg.MessageId)
                {
                    case AdapterMessage.Cmd_Notify:
                        // This is a notification from a subscribed data link. Notifications are based on data link events. Events are configured by the subscriber
                        // controlling the data link (typically CoT Framework).

                        // The notification message is sent by EE to the console. EE processes the message and provides its own interpretation.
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

                        // Connection events bypass the subscriber filter and alert de-duplication
                        // entirely.
                        if (notification.EventId == ConnectedEventId || notification.EventId == DisconnectedEventId)
                        {
                            Log.Debug($"Received connection status event from {notification.DeviceId} : {notification.EventId}");
                            await HandleConnectionEventAsync(notification, msg.ApiId, msg.ApiInstanceAddress).ConfigureAwait(false);
                            return;
                        }

                        // Check if this event is filtered out by consumer
                        if (!string.IsNullOrWhiteSpace(notification.SubscriberId) && EventIdFilter.TryGetValue(notification.SubscriberId, out var eventIdSet) && eventIdSet.Contains(notification.EventId))
                        {
                            Log.Debug($"Filtered out event {notification.EventId} from device {notification.DeviceId} with subscriber Id {notification.SubscriberId}");
                            return;
                        }

                        // A non-blank OperationId marks an operation result. It takes precedence
                        // over the alert path and is not de-duplicated by EventUuid.
                        if (!string.IsNullOrWhiteSpace(notification.OperationId))
                        {
                            string satoOperationMessageId = notification.OperationMessageId;

                            // For this one ApiId the orchestrator may consume the result: true
                            // means nothing is forwarded, and false falls through to the normal
                            // InputNG.
                            if (msg.ApiId == "5FB6B63F-5B77-4027-A09D-632ED4215145" && CustomCertificateDeployOrchestrator != null)
                            {
                                if (await CustomCertificateDeployOrchestrator.MoveNextAsync(notification.DeviceId, notification.OperationId, notification.OperationResult, notification.OperationResource))
                                {
                                    return;
                                }
                            }

                            // The message id comes from OperationMessageId and Resource carries
                            // the raw OperationResource. ErrorMessage is set only when
                            // ConvertToNotificationMsg flagged the result as matching the
                            // definition's error value.
                            outMti = new InputNG(satoOperationMessageId, ConnectionInfo.Default)
                            {
                                OperationId = notification.OperationId,
                                OperationResult = notification.OperationResult,
                                DeviceId = notification.DeviceId,
                                DeviceType = notification.DeviceType,
                                TransactionId = TransactionHelper.GetTransactionId(),
                                ApiId = msg.ApiId,
                                ApiInstanceId = msg.ApiInstanceAddress,
                                Resource = notification.OperationResource,
                                PAtoMSMessageMetrics = patoMSMessageMetrics,
                                ConnectionStatusEvent = DetermineConnectionStatusEvent(notification),
                                ErrorMessage = notification.IsError ? notification.EventDescription : null
                            };
                        }

                        // this is an alert; only process once
                        else if (!string.IsNullOrEmpty(notification.EventUuid) && LastSavedAlerts.ContainsKey(notification.EventUuid))
                        {
                            Log.Debug($"Duplicate {notification.EventId} alert {notification.EventUuid}");
                        }

                        else
                        {
                            if (!string.IsNullOrEmpty(notification.EventUuid))
                            {
                                // Recorded before sending, so a later redelivery of the same
                                // EventUuid is dropped as a duplicate. Alerts without an EventUuid
                                // are never recorded.
                                AddAlert(notification.EventUuid);
                            }

                            // The message id is MessageIdOverride when set, otherwise the
                            // upper-cased EventType; for example, EventType "alarm" gives "ALARM".
                            // Resource carries the whole notification serialized as a JSON node.
                            outMti = new InputNG(string.IsNullOrWhiteSpace(notification.MessageIdOverride) ? notification.EventType?.ToUpperInvariant() : notification.MessageIdOverride, ConnectionInfo.Default)
                            {
                                // cloud metadata
                                DeviceId = notification.DeviceId,
                                DeviceType = notification.DeviceType,
                                TransactionId = TransactionHelper.GetTransactionId(),
                                ApiId = msg.ApiId,
                                ApiInstanceId = msg.ApiInstanceAddress,

                                Resource = JsonSerializer.SerializeToNode(notification, JsonSerializerOptions),
                                PAtoMSMessageMetrics = patoMSMessageMetrics,
                                ConnectionStatusEvent = DetermineConnectionStatusEvent(notification),
                            };
                        }

                        break;

                    // Error messages are only logged; outMti stays null, so nothing is forwarded.
                    case AdapterMessage.Cmd_Error:
                        // Consider notifying the administrator that there has been an error.
                        Log.Error($"Error message from Webhook Receiver {msg.Message}.");
                        break;

                    default:
                        Log.Warn($"Ignore msg {msg.MessageId}.");
                        break;
                }

                // Only the operation-result and alert paths build a message; every other path
                // leaves this null.
                if (outMti != null)
                {
                    Log.Info($"Sending message {outMti.MessageId} with trid:{outMti.TransactionId} to the TE");
                    TEConnection.Send(outMti, this);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Command failed with exception", ex);

                if (ex is TaskCanceledException && ((TaskCanceledException)ex).CancellationToken.IsCancellationRequested)
                {
                    Log.Error("TaskCanceledException on requested cancellation.");
                }

                capturedException = ExceptionDispatchInfo.Capture(ex);
            }

            // The exception is logged again as a warning and then dropped.
            if (capturedException != null)
            {
                Log.Warn("Notification Ignored", capturedException.SourceException);
            }

            // Black hole exceptions, to keep TEMS from self-destructing.  There is no one who will receive a response.
        }

        /// <summary>
        /// Subscribe to event notifications
        /// </summary>
        /// <param name="subscriber"></param>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public bool Subscribe(string subscriber, string apiId, string apiInstanceId, string accessToken, HashSet<string> eventIdFilter)
        {
            // The four string arguments are required and the event filter is optional. A repeated
            // call for the same subscriber replaces its SubscriberInfo and adds the new ids to its
            // existing filter.
            if (string.IsNullOrEmpty(subscriber) || string.IsNullOrEmpty(apiId) || string.IsNullOrEmpty(apiInstanceId) || string.IsNullOrEmpty(accessToken))
            {
                Log.Error("Arguments are null or empty.");
                return false;
            }

            if (string.IsNullOrEmpty(CallbackUrl))
            {
                Log.Error("Not initialized");
                return false;
            }

            // TryAdd fails when the subscriber already has a set; UnionWith then merges, so
            // filters only grow until Unsubscribe. For example, {"A"} followed by {"B"} leaves
            // {"A","B"}.
            if (eventIdFilter != null && !EventIdFilter.TryAdd(subscriber, eventIdFilter))
            {
                EventIdFilter[subscriber].UnionWith(eventIdFilter);
            }

            LastToken = accessToken;
            // Indexer assignment overwrites any existing entry, unlike TryAddSubscriberInfo, which
            // keeps the existing one.
            Subscribers[subscriber] = new SubscriberInfo { AccessToken = accessToken, ApiId = apiId, ApiInstanceId = apiInstanceId };
            return true;
        }

        /// <summary>
        /// Returns false and leaves the existing entry unchanged when the subscriber id is already
        /// registered; no filter is stored and LastToken is not touched.
        /// </summary>
        public bool TryAddSubscriberInfo(WhrSubscriberInfo whrSubscriberInfo)
        {
            SubscriberInfo subscriberInfo = new SubscriberInfo { ApiId = whrSubscriberInfo.ApiId, ApiInstanceId = whrSubscriberInfo.ApiInstanceId, AccessToken = whrSubscriberInfo.AccessToken };
            return Subscribers.TryAdd(whrSubscriberInfo.SubscriberId, subscriberInfo);
        }

        public List<WhrSubscriberInfo> GetSubscriberInfo(string apiId, string apiInstanceId)
        {
            // Returns new WhrSubscriberInfo objects for subscribers matching both the API id and
            // the instance and holding a non-blank token; subscribers with blank tokens are
            // skipped.
            return Subscribers.Where(s => s.Value.ApiId == apiId && s.Value.ApiInstanceId == apiInstanceId && !string.IsNullOrWhiteSpace(s.Value.AccessToken)).Select(s => new WhrSubscriberInfo(s.Key, s.Value.AccessToken, apiId, apiInstanceId)).ToList();
        }

        public string GetAccessToken(string subscriberId)
        {
            // Unknown subscribers yield null; a null subscriberId makes ConcurrentDictionary throw
            // ArgumentNullException.
            if (!Subscribers.TryGetValue(subscriberId, out var subscriber))
            {
                return null;
            }
            return subscriber.AccessToken;
        }

        /// <summary>
        /// Subscriber are saved in a dictionary with the adapter's Data link as the key
        /// Unsubscribe will remove adapter's data link from the dictionary
        /// </summary>
        /// <param name="subscriber"></param>
        /// <returns></returns>
        public bool Unsubscribe(string subscriber)
        {
            if (string.IsNullOrEmpty(subscriber))
            {
                Log.Error("subscriber is null or empty.");
                return false;
            }

            if (string.IsNullOrEmpty(CallbackUrl))
            {
                Log.Error("Not initialized");
                return false;
            }

            if (!EventIdFilter.TryRemove(subscriber, out _))
            {
                Log.Warn($"Failed to remove event id filter for subscriber {subscriber}");
            }

            Log.Debug($"Removing subscriber {subscriber}");
            Subscribers.TryRemove(subscriber, out _);

            return true;
        }

        /// <summary>
        /// This is the API used by console to notify the adapter. External Webhook subscriber will use a URL which is mapped to this method.
        /// </summary>
        /// <param name="jmsg"></param>
        /// <param name="subscriberId"></param>
        /// <returns></returns>
        public async Task<HttpStatusCode> NotifyAdapter(string jmsg, string subscriberId)
        {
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

            if (!Subscribers.TryGetValue(subscriberId, out var subscriber))
            {
                Log.Error($"Subscriber {subscriberId} not found.");
                return HttpStatusCode.InternalServerError;
            }

            var notification = ConvertToNotificationMsg(jmsg, subscriber.ApiId, subscriber.ApiInstanceId);
            if (notification == null)
            {
                Log.Error("Failed to map JSON to NotificationMsg");
                return HttpStatusCode.BadRequest;
            }

            Log.Debug($"Received notification message {notification.EventUuid}");

            // The subscriber id inside the payload, not the one in the route, is what
            // ProcessMessageAsync later checks against EventIdFilter.
            if (string.IsNullOrEmpty(notification.SubscriberId) || string.IsNullOrEmpty(notification.EventId))
            {
                Log.Error("Invalid Msg with null or empty EventId or SubscriberId");
                return HttpStatusCode.BadRequest;
            }

            Log.Info($"Received notification message {notification.EventId} for {notification.SubscriberId}");
            try
            {
                // Message sent to Adapter is always Cmd_Notify
                var msg = AdapterMessage.CreateNotificationMsg(notification, subscriber.ApiId, subscriber.ApiInstanceId);
                // Fire-and-forget; the discarded task is not awaited, and ProcessMessageAsync logs
                // and swallows its own exceptions.
                _ = Task.Run(async () => await ProcessMessageAsync(msg).ConfigureAwait(false));
                return HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                Log.Error($"Can't process notification message {notification.EventUuid}; {ex.Message}");
            }

            // Reached only when building the adapter message throws.
            return HttpStatusCode.InternalServerError;
        }

        /// <summary>
        /// This is the API used by console to notify the adapter. External Webhook subscriber will use a URL which is mapped to this method.
        /// </summary>
        /// <param name="jmsg"></param>
        /// <param name="apiId"></param>
        /// <param name="apiInstanceAddress"></param>
        /// <returns></returns>
        public HttpStatusCode NotifyAdapter(string jmsg, string apiId, string apiInstanceAddress)
        {
            var notification = ConvertToNotificationMsg(jmsg, apiId, apiInstanceAddress);
            if (notification == null)
            {
                Log.Error("Failed to map JSON to NotificationMsg");
                return HttpStatusCode.BadRequest;
            }

            Log.Info($"Received notification message {notification.EventId} from {apiInstanceAddress}");
            try
            {
                var msg = AdapterMessage.CreateNotificationMsg(notification, apiId, apiInstanceAddress);
                _ = Task.Run(async () => await ProcessMessageAsync(msg).ConfigureAwait(false));
                return HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                Log.Error($"Can't process notification message {notification.EventUuid}; {ex.Message}");
            }

            return HttpStatusCode.InternalServerError;
        }

        /// <summary>
        /// Replaces any previously set orchestrator; the one set most recently handles later
        /// operation results.
        /// </summary>
        public void AddCertificateDeployOrchestartor(CustomCertificateDeployOrchestrator certificateDeployOrchestrator)
        {
            CustomCertificateDeployOrchestrator = certificateDeployOrchestrator;
        }

        /// <summary>
        /// Evicts the entry with the smallest timestamp when the cache is full, then records the
        /// new EventUuid with the current Unix time in seconds. Because timestamps have one-second
        /// resolution, entries added in the same second tie; the first one enumerated is evicted.
        /// </summary>
        internal void AddAlert(string notificationEventUuid)
        {
            lock (LastSavedAlerts)
            {
                if (LastSavedAlerts.Count >= MaxAlertsCount)
                {
                    // Starts at the maximum so the first entry examined always becomes the
                    // candidate.
                    long leastTime = long.MaxValue;
                    string leastAlertReference = string.Empty;
                    foreach (var entry in LastSavedAlerts)
                    {
                        if (entry.Value < leastTime)
                        {
                            leastAlertReference = entry.Key;
                            leastTime = entry.Value;
                        }
                    }

                    LastSavedAlerts.TryRemove(leastAlertReference, out _);
                }
            }

            // TryAdd returns false when the EventUuid is already present, which leaves the earlier
            // timestamp in place.
            if (!LastSavedAlerts.TryAdd(notificationEventUuid, DateTimeOffset.UtcNow.ToUnixTimeSeconds()))
            {
                Log.Error($"failed to save alert {notificationEventUuid} to a list of saved alerts");
            }
        }

        internal static string BuildCallbackUrl(string webhookAddress)
        {
            // This callback URL is set as the destination for outgoing webhook notifications
            return webhookAddress + NotificationRoute;
        }

        /// <summary>
        /// Tries the API's converter options in their stored order; the first one that yields a
        /// non-null object wins and stamps that definition's metadata onto the result. A
        /// JsonException moves on to the next converter. If none matches, default options are used
        /// and no definition metadata is applied. Null is returned for empty input, an unknown API,
        /// or a failed fallback.
        /// </summary>
        private static NotificationMsg ConvertToNotificationMsg(string jmsg, string apiId, string apiInstanceAddress)
        {
            if (string.IsNullOrEmpty(jmsg) || string.IsNullOrEmpty(apiId))
            {
                Log.Error($"jmsg or apiId is null/empty.");
                return null;
            }

            var api = RestStateObject.Instance.GetApiDefinitions(apiId);
            if (api == null)
            {
                Log.Error($"Couldn't find api definitions for {apiId}");
                return null;
            }

            foreach ((JsonSerializerOptions jsonOptions, WhrMsgDefinition whrDefinition) in api.SortedWhrConverterSerializerOptions)
            {
                try
                {
                    var notification = JsonSerializer.Deserialize<NotificationMsg>(jmsg, jsonOptions);
                    if (notification is not null)
                    {
                        notification.MessageIdOverride = whrDefinition.MessageIdOverride;
                        // Marks the result as an error when OperationResult equals the
                        // definition's ErrorValue; ProcessMessageAsync then copies
                        // EventDescription into ErrorMessage.
                        notification.IsError = notification.OperationResult == whrDefinition.ErrorValue;
                        notification.ConnectionStatusPath = whrDefinition.ConnectionStatusPath;
                        notification.ConnectionStatusValue = whrDefinition.ConnectionStatusValue;
                        return notification;
                    }
                }
                catch (JsonException)
                {
                    Log.Debug($"Converter did not match payload");
                }
                catch (Exception e)
                {
                    Log.Error($"Couldn't deserialize notification message for api instance {apiInstanceAddress}", e);
                }
            }

            // Results from this fallback carry no connection-status path or value, so
            // DetermineConnectionStatusEvent returns None for them.
            Log.Debug($"None of the {api.SortedWhrConverterSerializerOptions.Count} converters were used. Using default serialization");

            try
            {
                return JsonSerializer.Deserialize<NotificationMsg>(jmsg, JsonSerializerOptions);
            }
            catch (Exception e)
            {
                Log.Error($"Couldn't deserialize notification message for api instance {apiInstanceAddress}", e);
                return null;
            }
        }

        private NewDeviceHelper BuildNewDeviceHelper()
        {
            // Sends through TEConnection at call time, so the connection must be set before the
            // helper emits messages.
            return new NewDeviceHelper(RestStateObject.Instance.NewDeviceSettings, msg => TEConnection.Send(msg, this));
        }

        /// <summary>
        /// Converts a connection notification into a DiscoveredDevice and writes it to the helper's
        /// channel. When no timestamp can be parsed, the current UTC time is used.
        /// </summary>
        private async Task HandleConnectionEventAsync(NotificationMsg notification, string apiId, string apiInstanceId)
        {
            var isDisconnected = notification.EventId == DisconnectedEventId;
            if (!TryGetDateTimeFromNotification(notification, out var notificationDateTime))
            {
                Log.Warn($"Could not extract timestamp for connection alert from {notification.DeviceId}, using current timestamp");
            }

            var discoveredDevice = new DiscoveredDevice(notification.DeviceId, notification.DeviceType, apiId, isDisconnected, apiInstanceId, notificationDateTime);

            await NewDeviceHelper.WriteDeviceToChannelAsync(discoveredDevice).ConfigureAwait(false);
        }

        /// <summary>
        /// Defaults the output to the current UTC time so callers get a usable value even on
        /// failure. It tries a date-time string parse first, then whole Unix seconds. For a parsed
        /// date-time string, DateTime keeps the parsed clock time and drops the offset.
        /// </summary>
        private bool TryGetDateTimeFromNotification(NotificationMsg notification, out DateTime resultDateTime)
        {
            resultDateTime = DateTime.UtcNow;
            if (string.IsNullOrEmpty(notification.Timestamp))
            {
                return false;
            }

            if (DateTimeOffset.TryParse(notification.Timestamp, out var dateTimeOffset))
            {
                resultDateTime = dateTimeOffset.DateTime;
                return true;
            }

            if (long.TryParse(notification.Timestamp, out var unixTimestamp))
            {
                // Values outside the supported Unix-second range make FromUnixTimeSeconds throw
                // ArgumentOutOfRangeException.
                resultDateTime = DateTimeOffset.FromUnixTimeSeconds(unixTimestamp).DateTime;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns None unless the definition supplied both a status path and an expected value and
        /// the notification has an operation resource. Otherwise the path is evaluated against the
        /// resource and the first match is compared to the expected value. For example, with an
        /// expected value of "online", a first match of "online" gives Connected, "offline" gives
        /// Disconnected, and no match gives None.
        /// </summary>
        internal ConnectionStatusEvent DetermineConnectionStatusEvent(NotificationMsg msg)
        {
            if (string.IsNullOrEmpty(msg.ConnectionStatusPath) || string.IsNullOrEmpty(msg.ConnectionStatusValue) || msg.OperationResource is null)
            {
                return ConnectionStatusEvent.None;
            }

            var tokenMatches = msg.OperationResource.GetMatchingTokens(msg.ConnectionStatusPath);

            // Extra matches are only warned about; just the first match decides the result.
            if (tokenMatches.Count > 1)
            {
                Log.Warn($"Multiple connection status token matches found (expected: 1, received: {tokenMatches.Count}), using the first match");
            }

            var actualStatusValue = tokenMatches.FirstOrDefault()?.ToString();

            if (string.IsNullOrEmpty(actualStatusValue))
            {
                return ConnectionStatusEvent.None;
            }

            return msg.ConnectionStatusValue == actualStatusValue ? ConnectionStatusEvent.Connected : ConnectionStatusEvent.Disconnected;
        }
    }
}
