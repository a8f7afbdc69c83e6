/*
 * Bridges webhook traffic and a WebhookReceiverHandler. Control messages to subscribe, unsubscribe
 * or deploy a WHR certificate are executed and answered with a control message, and incoming
 * notifications are forwarded only for known subscriber ids. Subscriber ids map to access tokens
 * in a concurrent dictionary that the constructor reloads from WhrMessageHubStore and that is
 * written back after each Subscribe or Unsubscribe control message. SetMessageHandler must be
 * called before any method that replies, forwards or reports health, since they all go through the
 * handler.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Webhook
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using Common;
    using Common.Certificate;
    using Common.HealthCheck;
    using Common.LocalSettings;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Utilities.Messages;
    using ILog = log4net.ILog;
    using LogManager = log4net.LogManager;

    public class MessageHub : IMessageHub
    {
        /// <summary>
        /// Success marker returned by Subscribe and Unsubscribe; ProcessMessage compares results
        /// against it to choose a Success or Error reply.
        /// </summary>
        public const string OK = "ok";

        private WebhookReceiverHandler handler;

        private WhrMessageHubStore whrMessageHubStore;

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Below Log: static fields initialize in textual order, and the constructor logs.
        /// </summary>
        public static MessageHub Instance { get; } = new MessageHub();

        private JsonSerializerSettings JsonSerSettings { get; set; } = new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>
        /// Maps a subscriber id to its access token, so subscribing again overwrites the token.
        /// LoadStoredData may replace this whole dictionary with the stored one.
        /// </summary>
        private ConcurrentDictionary<string, string> Subscribers { get; set; } = new ConcurrentDictionary<string, string>();

        private MessageHub()
        {
            whrMessageHubStore = new WhrMessageHubStore();

            LoadStoredData();
        }

        public void SetMessageHandler(WebhookReceiverHandler handler)
        {
            this.handler = handler;
        }

        public string GetHealthState()
        {
            return handler.GetHealthState();
        }

        /// <summary>
        /// Returns OK or a readable error text instead of throwing; ProcessMessage uses that text
        /// as the body of its Error reply.
        /// </summary>
        public string Subscribe(string subscriberId, string token)
        {
            if (string.IsNullOrEmpty(subscriberId))
            {
                return "value of subscriberId can't be null or empty";
            }

            if (string.IsNullOrEmpty(token))
            {
                return "Token can't be null";
            }

            Subscribers[subscriberId] = token;

            return OK;
        }

        public string GetAccessToken(string subscriberId)
        {
            if (string.IsNullOrEmpty(subscriberId))
            {
                Log.Debug(subscriberId + " is null or empty");

                return null;
            }

            return Subscribers.TryGetValue(subscriberId, out var token) ? token : null;
        }

        /// <summary>
        /// Every path ends in exactly one reply to the handler: an Error for a null message or
        /// blank MessageId, otherwise the reply built by the matching case, or an Error carrying
        /// the exception text if a case throws outside its own catch.
        /// </summary>
        public async Task ProcessMessage(AdapterMessage msg)
        {
            if ((msg == null) || string.IsNullOrWhiteSpace(msg.MessageId))
            {
                Log.Error("Invalid message");

                await handler.ProcessMessage(AdapterMessage.CreateControlMsg("Error", null, "Invalid message")).ConfigureAwait(false);

                return;
            }

            Log.Info("Processing " + msg.MessageId);

            try
            {
                switch (msg.MessageId)
                {
                    case "Subscribe":
                        // The JSONPath '$..' form finds subscriber_id and access_token at any
                        // depth of Data; a missing field gives null, so Subscribe returns an error
                        // text.
                        var subscriberId = msg.Data?.SelectToken("$..subscriber_id")?.ToString();
                        var token = msg.Data?.SelectToken("$..access_token")?.ToString();
                        var result = Subscribe(subscriberId, token);
                        var replyType = result != OK ? "Error" : "Success";
                        msg = AdapterMessage.CreateControlMsg(replyType, null, result);
                        // The map is persisted whatever the result, so the file matches memory
                        // after each Subscribe or Unsubscribe control message.
                        StoreSubscribers();
                        break;

                    case "Unsubscribe":
                        subscriberId = msg.Data?.SelectToken("$..subscriber_id")?.ToString();
                        result = Unsubscribe(subscriberId);
                        replyType = result != OK ? "Error" : "Success";
                        msg = AdapterMessage.CreateControlMsg(replyType, null, result);
                        StoreSubscribers();
                        break;

                    case "DeployCertificate":
                        try
                        {
                            // status starts false and responseMessage holds the failure text, so
                            // any branch that does not set status true reports failure with Status
                            // left at Failure.
                            bool status = false;

                            var componentType = ComponentType.WHR.ToString();
                            var controlMessage = msg.Data.ToObject<WhrCertificateData>();
                            controlMessage.Status = CertActionStatus.Failure;
                            var responseMessage = $"WHR certificate {controlMessage.CertInfo.Thumbprint} deployment failed";
                            // The thumbprint becomes a file name below, so an empty name, a name
                            // with forbidden file-name characters, or '.' or '..' is refused
                            // before any store or file is touched.
                            if (!IsPlainFileName(controlMessage.CertInfo.Thumbprint))
                            {
                                responseMessage = $"Invalid thumbprint for cert {controlMessage.CertInfo.Thumbprint}, ignored";
                                Log.Error(responseMessage);
                            }
                            else if (controlMessage.CertInfo.Protocol == Protocol.BouncyCastle ||
                                controlMessage.CertInfo.Protocol == Protocol.WindowsCryptoFramework)
                            {
                                // BouncyCastle and Windows crypto certificates go to a
                                // CertificateStore keyed by component type and thumbprint.
                                var certStore = new CertificateStore(componentType, controlMessage.CertInfo.Thumbprint);
                                certStore.Save(controlMessage.CertInfo);
                                status = true;
                            }
                            else if (controlMessage.CertInfo.Protocol == Protocol.NativeSChannel)
                            {
                                // For native SChannel the Base64 content is decoded and written to
                                // <thumbprint>.pfx, with a companion <thumbprint>.dat path, in the
                                // WHR certificate directory; the call's boolean result becomes
                                // status.
                                var fileByteArray = new MemoryStream(controlMessage.CertInfo.Certificate.ContentFromBase64ToBytes());
                                status = new CertificateUtilities().TryCopyCertificateByteDataToFile(
                                    Paths.GetCertificateDirectoryPath(componentType),
                                    Paths.GetCertificateFilePath(componentType, controlMessage.CertInfo.Thumbprint + ".pfx"),
                                    Paths.GetCertificateFilePath(componentType, controlMessage.CertInfo.Thumbprint + ".dat"),
                                    fileByteArray,
                                    controlMessage.CertInfo.Password).Result;
                            }
                            else
                            {
                                responseMessage = $"Unknown protocol for cert {controlMessage.CertInfo.Thumbprint}, ignored";
                                Log.Error(responseMessage);
                            }

                            if (status)
                            {
                                responseMessage = $"WHR Certificate {controlMessage.CertInfo.Thumbprint} deployed.";
                                Log.Info(responseMessage);
                                controlMessage.Status = CertActionStatus.Success;
                            }
                            else
                            {
                                Log.Error(responseMessage);
                            }

                            // The reply carries the certificate data with its final Status, along
                            // with the response text.
                            msg = AdapterMessage.CreateControlMsg("DeployCertificate", JObject.FromObject(controlMessage), responseMessage);
                        }
                        catch (Exception e)
                        {
                            Log.Error(e);
                            // msg is still the incoming message here, because it is only
                            // reassigned after the deployment steps, so the error reply echoes the
                            // original Data.
                            msg = AdapterMessage.CreateControlMsg("DeployCertificate", msg.Data, e.Message);
                        }

                        break;
                    default:
                        msg = AdapterMessage.CreateControlMsg("Error", null, "Unknown message " + msg.MessageId);
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);

                msg = AdapterMessage.CreateControlMsg("Error", null, e.Message);
            }
            Log.Info($"Create response message {msg}");

            await handler.ProcessMessage(msg).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns OK when the id was present and removed, otherwise 'Not found'; ProcessMessage
        /// turns anything but OK into an Error reply.
        /// </summary>
        public string Unsubscribe(string subscriberId)
        {
            if (string.IsNullOrEmpty(subscriberId))
            {
                return "value of subscriberId can't be null or empty";
            }

            return Subscribers.TryRemove(subscriberId, out _) ? OK : "Not found";
        }

        /// <summary>
        /// Maps outcomes to HTTP codes: BadRequest for a null message or a missing SubscriberId or
        /// EventId, OK once a known subscriber's notification has been passed to the handler, and
        /// InternalServerError for an unknown subscriber or any exception, including one from the
        /// handler.
        /// </summary>
        public async Task<HttpStatusCode> NotifyAdapter(NotificationMsg message)
        {
            if (message == null)
            {
                Log.Error("Empty notification messages");

                return HttpStatusCode.BadRequest;
            }

            Log.Debug("Received notification message " + message.EventUuid);

            try
            {
                if (string.IsNullOrEmpty(message.SubscriberId) || string.IsNullOrEmpty(message.EventId))
                {
                    Log.Error("Invalid Msg with null or empty EventId SubscriberId");

                    return HttpStatusCode.BadRequest;
                }

                Log.Info("Received notification message " + message.EventId + " for " + message.SubscriberId);

                if (Subscribers.TryGetValue(message.SubscriberId, out _))
                {
                    // The whole NotificationMsg is converted to a JToken and wrapped as a
                    // notification message for the handler.
                    var msg = AdapterMessage.CreateNotificationMsg(JToken.FromObject(message));

                    await handler.ProcessMessage(msg).ConfigureAwait(false);

                    return HttpStatusCode.OK;
                }

                Log.Error("can't find a subscriber for message " + message.EventUuid);
            }
            catch (Exception e)
            {
                Log.Error("Can't process notification message " + message.EventUuid + "; " + e.Message);
            }

            return HttpStatusCode.InternalServerError;
        }

        /// <summary>
        /// Replaces the in-memory map only when the store returns a non-empty subscriber set; a
        /// null result or an empty set keeps the current dictionary and only logs a warning.
        /// </summary>
        public void LoadStoredData()
        {
            var storedData = whrMessageHubStore.Load();

            if (storedData?.Subscribers == null || !storedData.Subscribers.Any())
            {
                Log.Warn("No data loaded from WhrMessageHubStore");

                return;
            }

            Subscribers = storedData.Subscribers;

            Log.Info("Webhook receiver initialization from stored file complete");
        }

        /// <summary>
        /// Writes the whole map each time, not only the entries that changed.
        /// </summary>
        public void StoreSubscribers()
        {
            whrMessageHubStore.Save(new WhrPersistentData { Subscribers = Subscribers });
        }

        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name != "."
                && name != "..";
        }
    }
}
