/*
 * Sends signed webhook POSTs from a simulated thermal printer to subscribers, and manages those
 * subscriptions on two channels: channel 0 for error alerts and channel 1 for notifications. Each
 * sender reads callback URLs from one of the two shared subscription stores and looks up a
 * subscriber for each URL and protocol. It then serializes the payload, signs it with an
 * HMAC-SHA256 keyed by that subscriber's access token, and posts it through a single HttpClient.
 * InitHttpClient must run before any send method, because every send goes through that client and
 * it stays null until then. Send failures are logged per URL rather than thrown, except from
 * TryRegisterAsync.
 */
using Microsoft.Extensions.Logging;
using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Simulators.Common;
using Dratavo.Connect.Simulators.Common.BluetoothDevice;
using Dratavo.Connect.Simulators.Common.GenericSim;
using Dratavo.Connect.Simulators.GenericThermal.Helpers;
using Dratavo.Connect.Simulators.GenericThermal.Models.Alerts;
using Dratavo.Connect.Simulators.GenericThermal.Models.Bodies;
using Dratavo.Connect.Simulators.GenericThermal.Models.Epson;
using Dratavo.Connect.Simulators.GenericThermal.Models.Responses;
using Dratavo.Connect.Simulators.GenericThermal.Models.Webhook;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Security;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using ILogger = Serilog.ILogger;
using LocalSettings = Dratavo.Connect.Common.LocalSettings;

namespace Dratavo.Connect.Simulators.GenericThermal.Services
{
    public class ChannelService : IChannelService
    {
        /// <summary>
        /// One logger for the class, tagged with the declaring type so its entries can be told
        /// apart from other services.
        /// </summary>
        private static readonly ILogger Logger = Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The stores are static, so every ChannelService instance shares them, but the constructor
        /// replaces them. Creating a new instance discards all subscriptions held so far, for every
        /// instance.
        /// </summary>
        private static SubscriptionStore errorAlertStore;
        private static SubscriptionStore notificationStore;

        /// <summary>
        /// Loaded only in strict mode. The validation callback reads it during each TLS handshake,
        /// not when the callback is created.
        /// </summary>
        private X509Certificate2 WebhookCertificate { get; set; }
        /// <summary>
        /// Set only by InitHttpClient. Each send method and TryRegisterAsync use it without a null
        /// check.
        /// </summary>
        private HttpClient client { get; set; }

        public ChannelService()
        {
            notificationStore = new SubscriptionStore("NotificationStore");
            errorAlertStore = new SubscriptionStore("ErrorAlertStore");
        }

        /// <summary>
        /// Builds the shared HttpClient. With strictValidation false, the handler accepts any
        /// server certificate. With it true, the handler pins the root of the chain to a
        /// certificate file if that file exists, and otherwise keeps the platform's default
        /// validation.
        /// </summary>
        public void InitHttpClient(bool strictValidation)
        {
            // Connections are recycled after 30 seconds so a long-lived client picks up endpoint
            // changes. Up to 100 concurrent connections per host let many callbacks be sent in
            // parallel.
            var clientHandler = new SocketsHttpHandler()
            {
                PooledConnectionLifetime = TimeSpan.FromSeconds(30),
                MaxConnectionsPerServer = 100
            };
            if (!strictValidation)
            {
                // The callback returns true whatever sslPolicyErrors reports, so the handshake
                // proceeds for self-signed or mismatched certificates.
                var sslOptions = new SslClientAuthenticationOptions
                {
                    RemoteCertificateValidationCallback = (message, cert, chain, sslPolicyErrors) => true
                };
                clientHandler.SslOptions = sslOptions;

            }
            else
            {
                //only use certificate dotnet to validate if the file is actually present
                var pathToWebhookCert = Path.Combine(LocalSettings.Paths.GetPathConnect(), "Simulators.GenericThermal", "Certificates", "whrCert.pem");
                // When the file is missing, SslOptions is left unset, so default chain validation
                // applies and only a warning is logged.
                if (System.IO.File.Exists(pathToWebhookCert))
                {
                    WebhookCertificate = new X509Certificate2(pathToWebhookCert);
                    var sslOptions = new SslClientAuthenticationOptions
                    {
                        RemoteCertificateValidationCallback = (message, cert, chain, sslPolicyErrors) =>
                        {
                            // Accepts only when the built chain has at least one element and its
                            // last element, the root, equals the loaded certificate.
                            // sslPolicyErrors is not consulted, so a chain that ends in that
                            // certificate passes even if the platform would flag it.
                            return chain.ChainElements.Count > 0 && chain.ChainElements[chain.ChainElements.Count - 1].Certificate.Equals(WebhookCertificate);
                        }
                    };
                    clientHandler.SslOptions = sslOptions;
                }
                else
                {
                    Logger.Warning("Can not find certificate for webhook validation");
                }
            }

            // Replaces any earlier client; calling this again rebuilds the handler with the new
            // validation mode.
            client = new HttpClient(clientHandler);
            // Requests keep the connection open so the pooled connections configured above can be
            // reused.
            client.DefaultRequestHeaders.ConnectionClose = false;
        }

        /// <summary>
        /// Picks the store from the alert's runtime type, then posts the alert once per callback
        /// URL. Before each post it overwrites subscriberId, timestamp and uuid on the same alert
        /// object, so each subscriber gets a fresh uuid and time. After the loop, the object holds
        /// the values of the last subscriber.
        /// </summary>
        public async Task SendAlertAsync(Alert alertToSend, Protocol protocol, CancellationToken cancellationToken = default)
        {
            string eventSerialized = string.Empty;
            SubscriptionStore store;

            // ErrorAlert goes to the channel 0 store and NotificationAlert to the channel 1 store.
            // Any other Alert subtype is logged and dropped without sending.
            if (alertToSend is ErrorAlert)
            {
                store = errorAlertStore;
            }
            else if (alertToSend is NotificationAlert)
            {
                store = notificationStore;
            }
            else
            {
                Logger.Error("Tried to send unknown Alert Type");
                return;
            }

            var urls = store.GetCallbackUrls();
            // An empty list is only logged; the loop below then does nothing.
            if (urls.Count == 0)
            {
                Logger.Warning("no callback urls to send alert to");
            }
            else if (urls.Count >= 2)
            {
                Logger.Debug("sending alert to {CallbacksCount} callback urls", urls.Count);
            }


            foreach (var callbackUrl in urls)
            {
                try
                {
                    // The lookup is keyed by both URL and protocol, so a URL subscribed under a
                    // different protocol yields no usable subscriber and is skipped.
                    var subscriber = store.GetSubscriber(callbackUrl, protocol);
                    if (string.IsNullOrWhiteSpace(subscriber?.SubscriberUuid))
                    {
                        Logger.Error("No subscription information present for callback URL {CallbackUrl} and protocol {Protocol}", callbackUrl, protocol);
                        continue;
                    }

                    alertToSend.subscriberId = subscriber.SubscriberUuid;
                    alertToSend.timestamp = DateTimeOffset.UtcNow;
                    alertToSend.uuid = Guid.NewGuid().ToString();
                    if (alertToSend is ErrorAlert errorAlert)
                    {
                        // Epson subscribers get the _ALERT variants of the event type; every other
                        // protocol gets the plain ERROR or NOTIFICATION value.
                        errorAlert.eventType = protocol != Protocol.epson ? EventType.ERROR : EventType.ERROR_ALERT;
                        eventSerialized = errorAlert.ToJson();
                    }
                    else if (alertToSend is NotificationAlert notificationAlert)
                    {
                        notificationAlert.eventType = protocol != Protocol.epson ? EventType.NOTIFICATION : EventType.NOTIFICATION_ALERT;
                        eventSerialized = notificationAlert.ToJson();
                    }

                    // StringContent encodes as UTF-8 by default, the same encoding ComputeHash
                    // uses. The bytes on the wire therefore match the bytes that were signed.
                    var content = new StringContent(eventSerialized);
                    // The signature must be computed from exactly the serialized string that is
                    // sent. Re-serializing after this point could change the bytes and break
                    // verification on the receiving side.
                    var hash = ComputeHash(subscriber.AccessToken, eventSerialized);
                    var request = new HttpRequestMessage()
                    {
                        Headers =
                        {
                            { "X-Hook-Signature", Convert.ToBase64String(hash) },
                        },
                        Content = content,
                        Method = HttpMethod.Post,
                        RequestUri = callbackUrl
                    };

                    // Network errors and cancellation throw out of SendRequest and land in the
                    // catch below, so one failing URL does not stop the rest.
                    var result = await SendRequest(request, cancellationToken).ConfigureAwait(false);
                    if (result.isSuccessStatus)
                    {
                        // A non-success status code is logged as a warning, not retried.
                        Logger.Information("Successfully sent Event {EventSerialized} to Subscriber {SubscriberSubscriberUuid} with Callback Url: {CallbackUrl}. http code {HttpStatusCode} in {ResultMs}ms",
                        eventSerialized, subscriber.SubscriberUuid, callbackUrl, result.HttpStatusCode, result.ResultMs);
                    }
                    else
                    {
                        Logger
                        .Warning("Was not able to send sent Event {EventSerialized} to Subscriber {SubscriberSubscriberUuid} with Callback Url: {CallbackUrl}. http code {HttpStatusCode} in {ResultMs}ms",
                        eventSerialized, subscriber.SubscriberUuid, callbackUrl, result.HttpStatusCode, result.ResultMs);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Exception in trying to send alerts");
                }
            }
        }

        /// <summary>
        /// Sends a request and returns the response status, status code and time in millis
        /// </summary>
        private async Task<(bool isSuccessStatus, HttpStatusCode HttpStatusCode, long ResultMs)> SendRequest(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The stopwatch covers only the SendAsync call, so ResultMs is the time from sending
            // the request until SendAsync completes. Exceptions from SendAsync propagate to the
            // caller with no timing reported.
            var sw = Stopwatch.StartNew();
            var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            sw.Stop();

            return (response.IsSuccessStatusCode, response.StatusCode, sw.ElapsedMilliseconds);
        }

        /// <summary>
        /// Returns the 32-byte HMAC-SHA256 of the UTF-8 payload, keyed with the UTF-8 bytes of the
        /// token. Base64 turns it into a 44-character X-Hook-Signature value, which a receiver
        /// holding the same token can recompute to check the body.
        /// </summary>
        private byte[] ComputeHash(string accessToken, string serializedEvent)
        {
            var key = Encoding.UTF8.GetBytes(accessToken);
            using var hmac = new HMACSHA256(key);

            return hmac.ComputeHash(Encoding.UTF8.GetBytes(serializedEvent));
        }

        /// <summary>
        /// Fire-and-forget wrapper around SendAlertAsync that returns at once. The one-second delay
        /// gives a freshly subscribed agent time to start listening, as the comment below says.
        /// </summary>
        public void SendAlert(Alert alert, Protocol protocol, CancellationToken cancellationToken = default)
        {
            //waits a second before sending the alert
            //this way, the agent has a chance to start listening for the alert
            //after subscribing to events

            Timer? timer = null;

            // Runs on a thread-pool thread once the timer fires. The timer is disposed only after
            // the async send finishes, which keeps the local timer referenced until then.
            TimerCallback timerDelegate = async (stateInfo) =>
            {
                await SendAlertAsync(alert, protocol, cancellationToken).ConfigureAwait(false);
                timer.Dispose();
            };

            // Due time 1000 ms and period 0 mean the callback fires exactly once, one second from
            // now.
            timer = new Timer(timerDelegate, null, 1000, 0);
        }

        /// <summary>
        /// pushes the device state
        /// </summary>
        public async Task PushDeviceStateAsync(string responseStatus, Device device, Protocol protocol,uint requestId, CancellationToken cancellationToken = default)
        {
            // A single message object is reused for every callback URL; only subscriberId changes
            // between posts, so all subscribers share the same timestamp and uuid.
            var message = new DeviceStateNotification();
            message.responseStatus = responseStatus;
            // When responseStatus is exactly "error", device fields stay unset and device may be
            // anything, since it is never read on that path. Any other status, including a
            // different casing, reads device.generalInfo and needs a non-null device.
            if (responseStatus != "error")
            {
                message.deviceType = device.generalInfo.deviceType;
                message.deviceId = device.deviceId;
                message.device = device;
            }
            message.timestamp = DateTimeOffset.UtcNow;
            message.uuid = Guid.NewGuid().ToString();

            // Device state always goes to notification-channel subscribers, never to the
            // error-alert store.
            var urls = notificationStore.GetCallbackUrls();
            if (urls.Count == 0)
            {
                Logger.Error("Unable to push device state: No callback URLs found in subscription store");
            }

            foreach (var callbackUrl in urls)
            {
                // Unlike SendAlertAsync, only the send below is inside try. An exception from the
                // lookup, serialization or hashing ends the whole method and skips the remaining
                // URLs.
                var subscriber = notificationStore.GetSubscriber(callbackUrl, protocol);
                if (string.IsNullOrWhiteSpace(subscriber?.SubscriberUuid))
                {
                    Logger.Error("Unable to push device state: No subscription information present for callback URL {CallbackUrl}", callbackUrl);
                    continue;
                }

                message.subscriberId = subscriber.SubscriberUuid;
                var messageSerialized = message.ToJson();
                var content = new StringContent(messageSerialized);
                var hash = ComputeHash(subscriber.AccessToken, messageSerialized);
                var request = new HttpRequestMessage()
                {
                    Headers =
                    {
                        { "X-Hook-Signature", Convert.ToBase64String(hash) },
                        { "subscriber_id", subscriber.SubscriberUuid },
                        { "request_id", requestId.ToString() }
                    },
                    Content = content,
                    Method = HttpMethod.Post,
                    RequestUri = callbackUrl
                };

                try
                {
                    var result = await SendRequest(request, cancellationToken).ConfigureAwait(false);
                    if (result.isSuccessStatus)
                    {
                        Logger.Information("Successfully sent Event {MessageSerialized} to Subscriber {SubscriberSubscriberUuid} with Callback Url: {CallbackUrl}. http code {HttpStatusCode} in {ResultMs}ms",
                        messageSerialized, subscriber.SubscriberUuid, callbackUrl, result.HttpStatusCode, result.ResultMs);
                    }
                    else
                    {
                        Logger.Warning("Was not able to send sent Event {MessageSerialized} to Subscriber {SubscriberSubscriberUuid} with Callback Url: {CallbackUrl}. http code {HttpStatusCode} in {ResultMs}ms",
                        messageSerialized, subscriber.SubscriberUuid, callbackUrl, result.HttpStatusCode, result.ResultMs);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed to send device state to webhook");
                }
            }
        }

        /// <summary>
        /// Posts a queued webhook message to every notification subscriber registered for the given
        /// protocol. It sets SubscriberId on the shared message before each serialization, so each
        /// post is signed and addressed for its own subscriber.
        /// </summary>
        public async Task SendWebhookMessageAsync(WebhookQueuebleMessage message, Protocol protocol, CancellationToken cancellationToken = default)
        {
            var urls = notificationStore.GetCallbackUrls();
            if (urls.Count == 0)
            {
                Logger.Error("Unable to send call to webhook: No callback URLs found in subscription store");
            }

            foreach (var callbackUrl in urls)
            {
                var subscriber = notificationStore.GetSubscriber(callbackUrl, protocol);
                if (string.IsNullOrWhiteSpace(subscriber?.SubscriberUuid))
                {
                    Logger.Warning("Unable to send call to webhook: No subscription information present for callback URL {CallbackUrl}", callbackUrl);
                    continue;
                }

                message.SubscriberId = subscriber.SubscriberUuid;
                var messageSerialized = message.ToJson();
                var content = new StringContent(messageSerialized);
                var hash = ComputeHash(subscriber.AccessToken, messageSerialized);
                var request = new HttpRequestMessage()
                {
                    Headers =
                    {
                        { "X-Hook-Signature", Convert.ToBase64String(hash) },
                        { "subscriber_id", subscriber.SubscriberUuid },

                    },
                    Content = content,
                    Method = HttpMethod.Post,
                    RequestUri = callbackUrl
                };

                // Only the send is guarded; failures are logged with the operation token and
                // device id from the message. A null Operation at that point would throw from
                // inside the catch block itself.
                try
                {
                    Logger.Information("Sending event to webhook with callback url {CallbackUrl}", callbackUrl);
                    var result = await SendRequest(request, cancellationToken).ConfigureAwait(false);
                    if (result.isSuccessStatus)
                    {
                        Logger.Information("Successfully sent Event {MessageSerialized} to Subscriber {SubscriberSubscriberUuid} with Callback Url: {CallbackUrl}. http code {HttpStatusCode} in {ResultMs}ms",
                        messageSerialized, subscriber.SubscriberUuid, callbackUrl, result.HttpStatusCode, result.ResultMs);
                    }
                    else
                    {
                        Logger.Error("Was not able to send sent Event {MessageSerialized} to Subscriber {SubscriberSubscriberUuid} with Callback Url: {CallbackUrl}. http code {HttpStatusCode} in {ResultMs}ms",
                        messageSerialized, subscriber.SubscriberUuid, callbackUrl, result.HttpStatusCode, result.ResultMs);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed to send a webhook. Operation: {OperationOperationToken}, DeviceId: {MessageDeviceId}", message.Operation.OperationToken, message.DeviceId);
                }
            }

        }

        /// <summary>
        /// Maps channel 0 to the error-alert store and channel 1 to the notification store, then
        /// lets the store create the subscriber. Every outcome, including exceptions, is returned
        /// as a ChannelResponse with either success and subscriberUuid set, or error set.
        /// </summary>
        public async Task<ChannelResponse> SubscribeAsync(SubscribeBody body, double channelId, CancellationToken cancellationToken = default)
        {
            ChannelResponse subscribeResponse = new ChannelResponse();
            try
            {
                SubscriptionStore store;
                // The range check accepts any double from 0 to 1. A value such as 0.5 passes and,
                // since it is not exactly 0, selects the notification store.
                if (channelId < 0 || channelId > 1)
                {
                    var error = new Error { errorMessage = $"Channel ID {channelId} is invalid", errorId = ErrorId.channelUnknown };
                    subscribeResponse.error = error;
                    return subscribeResponse;
                }

                if (channelId == 0)
                {
                    store = errorAlertStore;
                }
                else // channelId == 1
                {
                    store = notificationStore;
                }

                // The store generates the subscriber UUID; only that UUID is echoed back. The
                // access token used later for signing stays in the store.
                var generatedSubscriber = await store.AddSubscriber(body).ConfigureAwait(false);
                subscribeResponse.subscriberUuid = generatedSubscriber.SubscriberUuid;
                var success = $"Subscription succeeded for {body.callbackUrl} with SubscriberID {generatedSubscriber.SubscriberUuid} for channel {channelId}.";
                subscribeResponse.success = success;
                Logger.Information(success);

                return subscribeResponse;
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, goes into the response's
                // errorMessage.
                var error = new Error { errorMessage = ex.ToString(), errorId = ErrorId.subscribeErrorUnknown };
                subscribeResponse.error = error;
                Logger.Warning(ex, "Subscription failed for {BodyCallbackUrl} for channel {ChannelId}", body.callbackUrl, channelId);
                return subscribeResponse;
            }
        }

        /// <summary>
        /// Uses the same channel mapping and range check as SubscribeAsync. If the store reports
        /// nothing removed, the response carries an error without an errorId. On success it echoes
        /// the UUID back.
        /// </summary>
        public async Task<ChannelResponse> UnSubscribeAsync(double channelId, string subscriberUuid, CancellationToken cancellationToken = default)
        {
            ChannelResponse unsubscribeResponse = new ChannelResponse();
            try
            {
                if (channelId < 0 || channelId > 1)
                {
                    unsubscribeResponse.error = new Error { errorMessage = $"Channel ID {channelId} is invalid", errorId = ErrorId.channelUnknown };
                    return unsubscribeResponse;
                }

                SubscriptionStore store;
                if (channelId == 0)
                {
                    store = errorAlertStore;
                }
                else // channelId == 1
                {
                    store = notificationStore;
                }

                // Removal is by UUID within the chosen store only. A UUID subscribed on the other
                // channel is reported as not removable here.
                if (await store.RemoveSubscriber(subscriberUuid).ConfigureAwait(false) == false)
                {
                    unsubscribeResponse.error = new Error { errorMessage = "Could not remove subscriber" };
                    Logger.Warning("UnSubscription failed for {SubscriberUuid} for channel {ChannelId}", subscriberUuid, channelId);
                    return unsubscribeResponse;
                }
                unsubscribeResponse.subscriberUuid = subscriberUuid;
                Logger.Information("UnSubscription succeded for SubscriberID {SubscriberUuid} for channel {ChannelId}", subscriberUuid, channelId);
                return unsubscribeResponse;
            }
            catch (Exception ex)
            {
                unsubscribeResponse.error = new Error { errorMessage = ex.ToString(), errorId = ErrorId.subscribeErrorUnknown };
                Logger.Warning(ex, "UnSubscription failed for {SubscriberUuid} for channel {ChannelId}", subscriberUuid, channelId);
                return unsubscribeResponse;
            }
        }

        /// <summary>
        /// Posts a cloud connection event to each notification subscriber for the protocol, then
        /// flips device.Cloud.Connected. Because the event reflects the state before the flip,
        /// successive calls alternate between Cloud_Connected and Cloud_Disconnected. The method
        /// always returns true, and the flip happens even when no URL exists or every send fails.
        /// </summary>
        public async Task<bool> SendConnectionStatusUpdate(BluetoothDevice device, Protocol protocol, CancellationToken cancellationToken = default)
        {
            //Grab cloud connection state
            //Send Status update
            //Invert cloud connection state

            var urls = notificationStore.GetCallbackUrls();
            if (urls.Count == 0)
            {
                Logger.Warning("no callback urls to send alert to");
            }

            foreach (var callbackUrl in urls)
            {
                try
                {
                    var subscriber = notificationStore.GetSubscriber(callbackUrl, protocol);
                    if (string.IsNullOrWhiteSpace(subscriber?.SubscriberUuid))
                    {
                        Logger.Warning("No subscriber found for callbackUrl {CallbackUrl} and protocol {Protocol}", callbackUrl, protocol);
                        continue;
                    }

                    // Read inside the loop, but the flag only changes after the loop, so every
                    // subscriber in one call sees the same event id.
                    var eventId = device.Cloud.Connected ? "Cloud_Connected" : "Cloud_Disconnected";
                    var eventType = "Cloud";
                    // Local time formatted as a culture-dependent short date, with no time-of-day
                    // part.
                    var timeStamp = DateTime.Now.ToShortDateString();

                    var message = new ConnectionNotification(
                        subscriber.SubscriberUuid,
                        device.GuidId,
                        device.Model,
                        eventId,
                        eventType,
                        timeStamp);

                    // Serialized with System.Text.Json directly rather than ToJson, and the
                    // signature is computed over this exact string.
                    var eventSerialized = JsonSerializer.Serialize(message);

                    var content = new StringContent(eventSerialized);
                    var hash = ComputeHash(subscriber.AccessToken, eventSerialized);
                    var request = new HttpRequestMessage()
                    {
                        Headers =
                        {
                            { "X-Hook-Signature", Convert.ToBase64String(hash) },
                        },
                        Content = content,
                        Method = HttpMethod.Post,
                        RequestUri = callbackUrl
                    };


                    var result = await SendRequest(request, cancellationToken).ConfigureAwait(false);
                    if (result.isSuccessStatus)
                    {
                        Logger.Information("Successfully sent Event {EventId} to Subscriber {SubscriberSubscriberUuid} with Callback Url: {CallbackUrl}. http code {HttpStatusCode} in {ResultMs}ms",
                        eventId, subscriber.SubscriberUuid, callbackUrl, result.HttpStatusCode, result.ResultMs);
                    }
                    else
                    {
                        Logger.Error("Was not able to send sent Event {EventId} to Subscriber {SubscriberSubscriberUuid} with Callback Url: {CallbackUrl}. http code {HttpStatusCode} in {ResultMs}ms",
                        eventId, subscriber.SubscriberUuid, callbackUrl, result.HttpStatusCode, result.ResultMs);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Exception in trying to send alerts");
                }
            }

            //update local cloud connection
            device.Cloud.Connected = !device.Cloud.Connected;
            return true;
        }

        /// <summary>
        /// Unlike the subscriber sends, the HMAC key here is the tenant id and the target URL is
        /// supplied by the caller rather than read from a store. A 401 response throws
        /// UnauthorizedAccessException; any other non-success returns false, and network errors
        /// propagate. No cancellation token is passed.
        /// </summary>
        public async Task<bool> TryRegisterAsync(Uri url, string tenantId, RegisterRequest payload)
        {
            var payloadSerialized = JsonSerializer.Serialize(payload);
            var hash = ComputeHash(tenantId,payloadSerialized);

            var content = new StringContent(payloadSerialized);
            var request = new HttpRequestMessage()
            {
                Headers =
                {
                    { "X-Hook-Signature", Convert.ToBase64String(hash) },
                },
                Content = content,
                Method = HttpMethod.Post,
                RequestUri = url
            };

            var response = await client.SendAsync(request);

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedAccessException();
            }


            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same flow as SendWebhookMessageAsync, but the subscriber lookup is fixed to
        /// Protocol.epson. The sends use CancellationToken.None, so they cannot be cancelled once
        /// started.
        /// </summary>
        public async Task SendEpsonOperationResult(EpsonOperation operation)
        {
            var urls = notificationStore.GetCallbackUrls();
            if (urls.Count == 0)
            {
                Logger.Error("Unable to send call to webhook: No callback URLs found in subscription store");
            }

            foreach (var callbackUrl in urls)
            {
                var subscriber = notificationStore.GetSubscriber(callbackUrl, Protocol.epson);
                if (string.IsNullOrWhiteSpace(subscriber?.SubscriberUuid))
                {
                    Logger.Warning("Unable to send call to webhook: No subscription information present for callback URL {CallbackUrl} and protocol {Protocol}", callbackUrl, Protocol.epson);
                    continue;
                }

                // SubscriberId on the caller's operation object is overwritten for each URL and
                // keeps the last subscriber's id after the method returns.
                operation.SubscriberId = subscriber.SubscriberUuid;
                var messageSerialized = operation.ToJson();
                var content = new StringContent(messageSerialized);
                var hash = ComputeHash(subscriber.AccessToken, messageSerialized);
                var request = new HttpRequestMessage()
                {
                    Headers =
                {
                    { "X-Hook-Signature", Convert.ToBase64String(hash) },
                    { "subscriber_id", subscriber.SubscriberUuid },

                },
                    Content = content,
                    Method = HttpMethod.Post,
                    RequestUri = callbackUrl
                };

                try
                {
                    Logger.Information("Sending event to webhook with callback url {CallbackUrl}", callbackUrl);
                    var result = await SendRequest(request, CancellationToken.None).ConfigureAwait(false);
                    if (result.isSuccessStatus)
                    {
                        Logger.Information("Successfully sent Event {MessageSerialized} to Subscriber {SubscriberSubscriberUuid} with Callback Url: {CallbackUrl}. http code {HttpStatusCode} in {ResultMs}ms",
                        messageSerialized, subscriber.SubscriberUuid, callbackUrl, result.HttpStatusCode, result.ResultMs);
                    }
                    else
                    {
                        Logger.Error("Was not able to send sent Event {MessageSerialized} to Subscriber {SubscriberSubscriberUuid} with Callback Url: {CallbackUrl}. http code {HttpStatusCode} in {ResultMs}ms",
                        messageSerialized, subscriber.SubscriberUuid, callbackUrl, result.HttpStatusCode, result.ResultMs);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Failed to send a webhook. Operation: {OperationOperationToken}, DeviceId: {OperationDeviceId}", operation.OperationToken, operation.DeviceId);
                }
            }
        }
    }
}
