/*
 * Connects one simulated device to an MQTT broker, answers requests sent to it and publishes its
 * connection state, observations and alerts. Start creates the client (TLS only when both
 * certificate paths are set), connects with a retained "Disconnected" last-will, subscribes to the
 * device request topic and publishes a retained "Connected" message; ReconnectOnTimedEvent repeats
 * the connect, subscribe and publish steps after a dropped connection. Each incoming request runs
 * on the thread pool in HandleRequestMessage, which dispatches on the message Id, calls the device
 * and the manager, and replies on a response topic built from the requester and the device. Every
 * outgoing payload is a Message serialized to JSON with null properties left out. The stop flag
 * set by Stop keeps ClientConnClosed from scheduling reconnects.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.IoT.Simulators.Mqtt.Sensors.Helpers;
using Dratavo.IoT.Simulators.Mqtt.Sensors.Model;
using System;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Exceptions;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace Dratavo.IoT.Simulators.Mqtt.Sensors
{
    /// <summary>
    /// Envelope for every payload exchanged on the topics; TransactionId is echoed back in replies
    /// so the requester can match them, and To names the requester.
    /// </summary>
    public class Message
    {
        public string Id { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public JToken Resource { get; set; }
        public string TransactionId { get; set; }
    }

    public class MqttDeviceHandler
    {
        /// <summary>
        /// QoS 1 is used for subscriptions, publishes and the last-will, so the broker acknowledges
        /// each message.
        /// </summary>
        private const byte Qos = 1;
        private const bool CleanSession = true;

        private static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shared by all handler instances; assigning Rand replaces the generator for the whole
        /// process.
        /// </summary>
        private static Random rand = new Random();
        private MqttDevice device;
        private Configuration config;
        private MqttSensorsManager manager;
        private MqttClient client;
        /// <summary>
        /// Set by Stop before disconnecting so the ConnectionClosed event does not start the
        /// reconnect timer.
        /// </summary>
        private bool stop;

        //Topics constants
        private const string ClientStateTopic = "SOTICONNECT/clients/status/json";
        private const string RequestTopic = "SOTICONNECT/clients/request/json";
        private const string ResponseTopic = "SOTICONNECT/clients/response/json";
        private const string NotificationTopic = "SOTICONNECT/clients/notify/json";
        private const string ObservationTopic = "SOTICONNECT/clients/observations/json";
        private const string AlertsTopic = "SOTICONNECT/clients/alerts/json";

        public static Random Rand
        {
            get { return rand; }
            set { rand = value; }
        }

        private const string ConnectedMessageId = "Connected";
        private const string DisconnectedMessageId = "Disconnected";
        /// <summary>
        /// Counts connection closures since the last accepted Connect; past 100 the reconnect timer
        /// is closed and no further retries happen.
        /// </summary>
        private int attempts = 0;
        private Timer reconnectTimer;
        private JToken deviceToken;
        /// <summary>
        /// Empty, or InstanceId followed by "/"; with InstanceId "lab1" and client "dev7" the
        /// request topic becomes "lab1/" + RequestTopic + "/dev7", letting several simulator
        /// instances share one broker.
        /// </summary>
        private string topicPrefix = string.Empty;
        private const int ReconnectWindow = 15;

        public MqttDeviceHandler(MqttDevice device, Configuration config, MqttSensorsManager mqttSensorsManager)
        {
            if (!string.IsNullOrWhiteSpace(config.InstanceId))
            {
                topicPrefix = config.InstanceId + "/";
            }

            this.device = device;
            // The device is initialized before deviceToken is built below, so the ClientId and
            // state it reads are the ones Initialize left in place.
            this.device.Initialize(config, this);

            this.config = config;
            this.manager = mqttSensorsManager;

            reconnectTimer = new Timer();
            reconnectTimer.Elapsed += ReconnectOnTimedEvent;
            // 15 seconds between reconnect attempts; System.Timers.Timer repeats by default, so it
            // keeps firing until Connect succeeds and stops it.
            reconnectTimer.Interval = 1000 * ReconnectWindow;
            manager = mqttSensorsManager;
            deviceToken = JToken.FromObject(new DeviceInfo(
                device.ClientId,
                this.config.DeviceType));
        }

        /// <summary>
        /// Returns false without subscribing if the client cannot be created or the broker refuses
        /// the connection; a Connect that throws has already started the reconnect timer.
        /// </summary>
        public bool Start()
        {
            Log.Info("Starting " + device.ClientId + " ...");

            if (!CreateClient())
            {
                Log.Error(
                    "Can't create MQTT client; startup of " + device.ClientId + " failed");
                return false;
            }

            if (!Connect())
            {
                Log.ErrorFormat(
                    "Can't connect to a server {0}:{1}; startup of {2} failed", config.Addr,
                    config.Port,
                    device.ClientId);
                return false;
            }

            var topic = topicPrefix + RequestTopic + "/" + device.ClientId;
            // subscribe to device request topic
            var id = client.Subscribe(new[] {topic}, new[] {Qos});
            Log.DebugFormat("Subscribed on start to topic {0} with msg {1}.", topic, id);
            // set device in connected state            
            topic = topicPrefix + ClientStateTopic + "/" + device.ClientId;
            // Published with retain set, so any client subscribing later to the state topic still
            // receives the current "Connected" state.
            id = client.Publish(topic, Encoding.UTF8.GetBytes(GetConnectionStateMessage()), Qos, true);
            Log.DebugFormat("Publish device connected message {0} to the topic {1}.", id, topic);
            Log.Info("Startup success " + device.ClientId);

            return true;
        }

        /// <summary>
        /// A clean MQTT disconnect discards the last-will, so the retained "Disconnected" state is
        /// published explicitly before closing the device and the client.
        /// </summary>
        public void Stop()
        {
            Log.Info("Disconnecting client " + device.ClientId);
            stop = true;
            reconnectTimer.Stop();
            try
            {
                var topic = topicPrefix + ClientStateTopic + "/" + device.ClientId;
                var id = client.Publish(topic, Encoding.UTF8.GetBytes(GetConnectionStateMessage(true)), Qos, true);
                Log.DebugFormat("Publish device disconnected message {0} to the topic {1}.", id, topic);

                device.Close();
                client.Disconnect();
            }
            catch (Exception exception)
            {
                // Failures here, such as publishing on a connection that is already down, are only
                // logged so shutdown of the remaining devices in the manager continues.
                Log.Error("Exception " + exception.Message);
            }
        }

        // handle device request message - messages sent into device request topic
        public void HandleRequestMessage(byte[] payload)
        {
            Log.Info("Start processing request message.");
            try
            {
                // Payload is JSON text in UTF-8; a literal "null" deserializes to a null msg, and
                // the resulting exception ends in the catch block as an alert.
                var request = Encoding.UTF8.GetString(payload);
                Log.DebugFormat("Processing message {0}.", request);
                var msg = JsonConvert.DeserializeObject<Message>(request);
                Message responseMessage;
                string topic;

                switch (msg.Id)
                {
                    case "InstallPackageFromFileStore":
                        // The request Resource must look like {"Url": "..."}; a missing Resource
                        // or Url leaves url null and yields an Error reply.
                        var data = msg.Resource?.ToObject<UrlData>();
                        var url = data?.Url;
                        if (string.IsNullOrEmpty(url))
                        {
                            Log.Error("Empty payload for message " + msg.Id + ", from " + msg.From +
                                      " transaction " + msg.TransactionId);
                            responseMessage = Error("Empty url found.");
                            break;
                        }

                        Uri uri;

                        if (!Uri.TryCreate(url, UriKind.Absolute, out uri)
                            || uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                        {
                            Log.Error($"string {url} is not a valid url");
                            responseMessage = Error($"{url} is not valid url.");
                            break;
                        }

                        // Download and install run fire-and-forget, so the "Downloading..." reply
                        // is sent at once and reports nothing about whether the install succeeds.
                        Task.Run(async () => await device.InstallFromUrl(url).ConfigureAwait(false));
                        responseMessage = Success("Downloading...");
                        break;
                    case "FactoryReset":
                        device.ResetToDefaults();
                        // The reset state is persisted through the manager before the reply goes
                        // out.
                        manager.StateUpdated(device);
                        responseMessage = Success("Rebooting...");
                        break;
                    case "SimSensGetDeviceSystemInfo":
                        responseMessage = new Message
                        {
                            Id = "SimSensInfo",
                            From = device.ClientId,
                            Resource = JToken.FromObject(device.SensorState)
                        };
                        break;
                    case "SimSensChangeSettings":
                        int settingsInt;
                        // Resource is read as its string form, so both 5 and "5" parse to 5; a
                        // missing Resource throws here and is reported as an alert instead of a
                        // reply.
                        if (!int.TryParse(msg.Resource.ToString(), out settingsInt))
                        {
                            Log.Error("Empty payload for message " + msg.Id + ", from " + msg.From +
                                      " transaction " + msg.TransactionId);
                            responseMessage =
                                Error("Invalid data.");
                            break;
                        }

                        var settings = new Model.Settings(settingsInt);
                        string error;
                        var result = device.ChangeDeviceSettings(settings, out error);
                        // State is persisted whether or not the settings change succeeded.
                        manager.StateUpdated(device);
                        responseMessage = result
                            ? new Message
                            {
                                Id = "SimSensSettings",
                                From = device.ClientId,
                                Resource = JToken.FromObject(device.SensorState)?.SelectToken("$..Settings"),
                            }
                            : Error(error);
                        break;
                    default:
                        var warn = "Unknown message " + msg.Id;
                        Log.Debug(warn);
                        responseMessage =
                            Error(warn);
                        break;
                }

                // Replies go to a topic ending in requester id then device id, so each requester
                // can subscribe only to answers meant for it.
                topic = topicPrefix + ResponseTopic + "/" + msg.From + "/" + device.ClientId;
                responseMessage.To = msg.From;
                responseMessage.TransactionId = msg.TransactionId;
                PublishMessage(responseMessage, topic);
            }
            catch (Exception exception)
            {
                Log.Error("Can't process message; Internal error " + exception.Message);
                // Processing failures get no reply; instead an alert of type "Error" with priority
                // 3 is published on the alerts topic.
                AlertRaised(new Event("SoftwareFault", "Internal error " + exception.Message + " processing the command",
                    "Error", 3));
            }
        }

        public void SendObservationMessage(JToken observation)
        {
            Log.Info(string.Format("Publish observation message {0}", observation));
            // The manager persists the device state before the observation is published.
            manager.StateUpdated(device);
            var message = new Message
            {
                Id = "SimSensState",
                From = device.ClientId,
                Resource = observation,
                TransactionId = TransactionHelper.GetTransactionId()
            };
            var topic = topicPrefix + ObservationTopic + "/" + device.ClientId;
            PublishMessage(message, topic);
        }

        public void AlertRaised(Model.Event @event)
        {
            Log.Info("Publish @event message " + @event.Id);
            var message = new Message
            {
                Id = "SimSensAlert",
                From = device.ClientId,
                Resource = JToken.FromObject(@event),
                TransactionId = TransactionHelper.GetTransactionId()
            };
            var topic = topicPrefix + AlertsTopic + "/" + device.ClientId;
            PublishMessage(message, topic);
        }

        /// <summary>
        /// With isDummy the client is never created, so the client field stays as it was; any
        /// exception, for example an unreadable certificate file, is logged and gives false.
        /// </summary>
        internal bool CreateClient(bool isDummy = false)
        {
            Log.Info("Creating client " + device.ClientId + " ...");
            if (isDummy) return true;
            var created = false;
            try
            {
                // TLS is used only when both the client and CA certificate paths are set; if
                // either is empty the connection is plain.
                if (string.IsNullOrEmpty(config.CertificatePath) || string.IsNullOrEmpty(config.CaCertificatePath))
                {
                    client = new MqttClient(config.Addr, config.Port, false, null, null,
                        MqttSslProtocols.None);
                    Log.Info("Client " + device.ClientId + " not using TLS connection.");
                }
                else
                {
                    var clientCertificate = string.IsNullOrEmpty(config.CertPassword)
                        ? new X509Certificate2(config.CertificatePath)
                        : new X509Certificate2(config.CertificatePath, config.CertPassword);

                    var caCertificate = string.IsNullOrEmpty(config.CaCertPassword)
                        ? new X509Certificate2(config.CaCertificatePath)
                        : new X509Certificate2(config.CaCertificatePath, config.CaCertPassword);

                    var protocol = MqttSslProtocols.TLSv1_2;

                    // The validation callback is consulted by the TLS handshake and can accept a
                    // certificate the platform would reject, under the rules in
                    // ClientRemoteCertificateValidationCallback.
                    client = new MqttClient(config.Addr, config.Port, true, caCertificate, clientCertificate,
                        protocol,
                        ClientRemoteCertificateValidationCallback);
                    Log.Info("Client " + device.ClientId + " is using TLS connection.");
                }

                client.MqttMsgPublished += ClientMqttMsgPublished;
                client.MqttMsgSubscribed += ClientMqttMsgSubscribed;
                // Incoming publishes are handled in ClientMqttMsgPublishReceived; the subscribe
                // and unsubscribe handlers only log.
                client.MqttMsgPublishReceived += ClientMqttMsgPublishReceived;
                client.MqttMsgUnsubscribed += ClientMqttMsgUnsubscribed;
                // Registered so that a dropped connection triggers the reconnect logic in
                // ClientConnClosed.
                client.ConnectionClosed += ClientConnClosed;
                Log.Info("Client " + device.ClientId + " created");
                created = true;
            }
            catch (Exception ex)
            {
                Log.Error($"{ex}");
            }

            return created;
        }

        internal bool Connect(bool isDummy = false)
        {
            Log.InfoFormat("Connecting client {0} to {1}:{2}", device.ClientId, config.Addr, config.Port);
            var clientStateTopicLwt = topicPrefix + ClientStateTopic + "/" + device.ClientId;

            if (isDummy) return true;
            try
            {
                // Arguments after the credentials are: will-retain true, will QoS 1, will flag
                // true, will topic, will payload "Disconnected", clean-session true and a
                // 60-second keep-alive, so the broker publishes a retained "Disconnected" if the
                // device vanishes without a clean disconnect.
                var returnCode = client.Connect(device.ClientId, config.ApiKey, config.ApiSecret, true, Qos, true,
                    clientStateTopicLwt, GetConnectionStateMessage(true), true, 60);
                // A refused connection returns false without starting the reconnect timer; only an
                // exception starts it.
                if (returnCode != MqttMsgConnack.CONN_ACCEPTED)
                {
                    Log.Error("Can't connect " + MqttHelper.GetConnectErrorMsg(returnCode));
                    return false;
                }

                // Success resets the closure counter and stops the timer, which ends any reconnect
                // loop in progress.
                attempts = 0;
                reconnectTimer.Stop();
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Can't connect to MQTT server at {0}:{1};  {2}", config.Addr, config.Port, ex);
                //try with reconnect
                reconnectTimer.Start();
                return false;
            }

            Log.Info("Client " + device.ClientId + " connected");
            return true;
        }

        private void PublishMessage(Message msg, string topic)
        {
            try
            {
                var jsonSerializerSettings =
                    new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore};
                var payload = JsonConvert.SerializeObject(msg, Formatting.None, jsonSerializerSettings);
                // Regular messages are not retained, unlike the connection state messages.
                var id = client.Publish(topic, Encoding.UTF8.GetBytes(payload), Qos, false);
                Log.DebugFormat("Message {0}, published to {1}.", id, topic);
            }
            catch (Exception exception)
            {
                // Publish errors are swallowed so callers such as the request handler do not turn
                // a lost connection into an alert.
                Log.ErrorFormat("Can't publish message; exception {0}", exception);
            }
        }


        // called when the client is disconnected
        private void ClientConnClosed(object sender, EventArgs e)
        {
            Log.Info("Client " + device.ClientId + " disconnected");
            if (stop) return;
            attempts++;
            // The 101st closure since the last accepted Connect closes the timer, ending all
            // reconnect attempts for this device.
            if (attempts > 100)
            {
                reconnectTimer.Stop();
                reconnectTimer.Close();
                return;
            }

            reconnectTimer.Start();
        }

        private void ClientMqttMsgPublished(object sender, MqttMsgPublishedEventArgs e)
        {
            // IsPublished is false when the QoS 1 acknowledgement was not completed.
            if (!e.IsPublished)
            {
                Log.ErrorFormat("Message {0} publishing failed.", e.MessageId);
                return;
            }

            Log.DebugFormat("Message {0} Published.", e.MessageId);
        }

        // called when a message is received on the subscribed topic - handled only for device request topic
        private void ClientMqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e)
        {
            Log.Debug("Received message on topic " + e.Topic);
            if (e.Message == null || e.Message.Length == 0)
            {
                Log.Error("Empty payload in received message from the topic " + e.Topic);
                return;
            }

            // Handling is moved to the thread pool so the MQTT client's receive thread is not held
            // up by device calls, downloads or persistence.
            Task.Run(() => HandleRequestMessage(e.Message));
        }

        private void ClientMqttMsgSubscribed(object sender, MqttMsgSubscribedEventArgs e)
        {
            Log.DebugFormat("Subscribe success for msg id = {0}", e.MessageId);
        }

        private void ClientMqttMsgUnsubscribed(object sender, MqttMsgUnsubscribedEventArgs e)
        {
            Log.DebugFormat("UnSubscribe success for msg id = {0}", e.MessageId);
        }

        /// <summary>
        /// Runs on a timer thread; a failed Connect just returns, and the repeating timer tries
        /// again 15 seconds later.
        /// </summary>
        private void ReconnectOnTimedEvent(Object source, ElapsedEventArgs e)
        {
            Log.Info("Client " + device.ClientId + " is trying to reconnect.");
            if (!Connect())
            {
                Log.ErrorFormat("Reconnect attempt {0} failed.", attempts);
                return;
            }

            // Subscription and the retained "Connected" state are redone here because the clean
            // session dropped them when the connection closed.
            var topic = topicPrefix + RequestTopic + "/" + device.ClientId;
            // subscribe to device request topic
            var id = client.Subscribe(new[] {topic}, new[] {Qos});
            Log.DebugFormat("Subscribed on reconnect to topic {0} with msg {1}.", topic, id);
            // set device in connected state            
            topic = topicPrefix + ClientStateTopic + "/" + device.ClientId;
            id = client.Publish(topic, Encoding.UTF8.GetBytes(GetConnectionStateMessage()), Qos, true);
            Log.DebugFormat("Publish device connected message {0} to the topic {1}.", id, topic);
            Log.Info("Reconnect success " + device.ClientId);
        }

        /// <summary>
        /// With isLwt true the message is "Disconnected" with no Resource (the null is omitted);
        /// otherwise it is "Connected" carrying the device id and type, each with a fresh
        /// transaction id.
        /// </summary>
        private string GetConnectionStateMessage(bool isLwt = false)
        {
            var jsonSerializerSettings =
                new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore};
            var message = JsonConvert.SerializeObject(new Message
            {
                Id = isLwt ? DisconnectedMessageId : ConnectedMessageId,
                From = device.ClientId,
                TransactionId = TransactionHelper.GetTransactionId(),
                Resource = isLwt ? null : deviceToken
            }, Formatting.None, jsonSerializerSettings);
            return message;
        }

        /// <summary>
        /// Accepts a certificate with no policy errors; otherwise it needs a configured CA file, an
        /// optional name check, and a chain that builds with the configured CA as its root.
        /// </summary>
        private bool ClientRemoteCertificateValidationCallback(object sender,
            X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            Log.Info("Start validating a remote certificate.");
            //If no errors, return true.
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            //If we have get to this point it means we have policy errors. 
            //We will check explicitly if it has chain validation errors
            //to handle self signed certificates so we can connect to local dev broker
            if (string.IsNullOrEmpty(config.CaCertificatePath))
            {
                Log.Error("CA Certificate is not found");
                return false;
            }

            // A name mismatch passes only when the subject CN is the configured address.
            if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch) &&
                Array.IndexOf(certificate.Subject.ToUpper().Split(','), ("CN=" + config.Addr).ToUpper()) < 0)
            {
                Log.Error("Connection failed: remote certificate name mismatch");
                return false;
            }

            // Any other error kind, for example a missing remote certificate alone, skips this
            // block and is rejected below.
            if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch)
                || sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors))
            {
                // Revocation is not checked, and AllowUnknownCertificateAuthority lets the chain
                // end at a CA that is not in the system store.
                var chainValidation = new X509Chain
                {
                    ChainPolicy =
                    {
                        RevocationMode = X509RevocationMode.NoCheck,
                        RevocationFlag = X509RevocationFlag.ExcludeRoot
                    }
                };

                var caCert = string.IsNullOrEmpty(config.CaCertPassword) ? new X509Certificate2(config.CaCertificatePath) : new X509Certificate2(config.CaCertificatePath, config.CaCertPassword);
                chainValidation.ChainPolicy.ExtraStore.Add(caCert);
                chainValidation.ChainPolicy.VerificationFlags =
                    X509VerificationFlags.AllowUnknownCertificateAuthority;
                var isValid = chainValidation.Build(new X509Certificate2(certificate));
                if (isValid)
                {
                    // The last chain element is the root, so the certificate is accepted only when
                    // that root's thumbprint equals the configured CA's thumbprint.
                    return chainValidation.ChainElements[chainValidation.ChainElements.Count - 1].Certificate
                        .Thumbprint == caCert.Thumbprint;
                }
            }

            Log.Info("Validation of a remote certificate failed.");
            return false;
        }

        /// <summary>
        /// The string is stored as a JSON string token in Resource; TransactionId and To are filled
        /// in by HandleRequestMessage.
        /// </summary>
        private Message Error(string description)
        {
            return new Message
            {
                Id = "Error",
                From = device.ClientId,
                Resource = description
            };
        }

        private Message Success(string description)
        {
            return new Message
            {
                Id = "Success",
                From = device.ClientId,
                Resource = description
            };
        }

        /// <summary>
        /// Shape of the Resource for the InstallPackageFromFileStore request.
        /// </summary>
        public class UrlData
        {
            public string Url { get; set; }
        }
    }
}
