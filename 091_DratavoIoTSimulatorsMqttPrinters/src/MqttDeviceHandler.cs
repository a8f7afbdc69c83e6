/*
 * Runs one simulated printer as an MQTT client: it builds a plain or TLS client, connects with a
 * retained Disconnected will message, subscribes to the device's request topic and publishes a
 * retained Connected state. Each received request payload is handed to a pool task, parsed into a
 * Message, dispatched on its Id to the device, and answered on a response topic addressed to the
 * sender, carrying the sender's transaction id. Observations and alerts passed to the public
 * methods leave through the same PublishMessage path. When the connection closes without Stop, a
 * 15-second periodic timer keeps calling Connect and, on success, subscribes again and republishes
 * the Connected state. Device changes are persisted through the manager's StateUpdated.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.IoT.Simulators.Mqtt.Printers.Helpers;
using Dratavo.IoT.Simulators.Mqtt.Printers.Model;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using Alert = Dratavo.IoT.Simulators.Mqtt.Printers.Model.Alert;


namespace Dratavo.IoT.Simulators.Mqtt.Printers
{
    public class MqttDeviceHandler
    {
        private MqttDevice device;
        private Configuration config;
        private MqttPrintersManager manager;
        private MqttClient client;
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// At-least-once delivery, so a receiver can get the same request or notification more than
        /// once.
        /// </summary>
        private const byte Qos = MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE;
        /// <summary>
        /// With a clean session the broker keeps no subscriptions across connections, which is why
        /// the request topic is subscribed again after each reconnect.
        /// </summary>
        private const bool CleanSession = true;
        private const string ClientStateTopic = "SOTICONNECT/clients/status/json";
        private const string RequestTopic = "SOTICONNECT/clients/request/json";
        private const string ResponseTopic = "SOTICONNECT/clients/response/json";
        private const string NotificationTopic = "SOTICONNECT/clients/notify/json";
        private const string AlertsTopic = "SOTICONNECT/clients/alerts/json";
        /// <summary>
        /// Set by Stop so the connection-closed handler schedules no reconnect; nothing clears it,
        /// so a stopped handler stays down.
        /// </summary>
        private bool stop;
        /// <summary>
        /// Counts connection-closed events since the last successful Connect; once it passes 100,
        /// the reconnect timer is closed.
        /// </summary>
        private int attempts;
        private const string ConnectedMessageId = "Connected";
        private const string DisconnectedMessageId = "Disconnected";
        /// <summary>
        /// Observer-list key shared by the battery observe and cancel requests; an Observation with
        /// this Id reaches the same list.
        /// </summary>
        private const string BatteryCharge = "SimBatteryChargeNotification";
        private const int ReconnectWindow = 15;
        /// <summary>
        /// System.Timers.Timer repeats by default, so once started it calls Connect every 15
        /// seconds until a successful Connect stops it.
        /// </summary>
        private Timer reconnectTimer;
        /// <summary>
        /// Serialized DeviceInfo built once in the constructor and reused as the Resource of every
        /// Connected message.
        /// </summary>
        private JToken deviceToken;
        private static Random rand = new Random();
        public static Random Rand { get => rand; set => rand = value; }
        /// <summary>
        /// Either empty or the instance id plus a slash; it is prepended to every topic, which
        /// keeps apart the topics of instances with different ids.
        /// </summary>
        private string topicPrefix = string.Empty;
        /// <summary>
        /// Serialized as the Resource of a Notification message; its Id also selects which observer
        /// list receives it.
        /// </summary>
        public class Observation<T>
        {
            public T Value { get; set; }
            public string Id { get; set; }
        }
        /// <summary>
        /// Resource shape expected by InstallPackageFromFileStore: a JSON object with a Url field.
        /// </summary>
        public class UrlData
        {
            public string Url { get; set; }
        }

        public MqttDeviceHandler(MqttDevice device, Configuration config, MqttPrintersManager mqttPrintersManager)
        {
            // With InstanceId "lab", every topic becomes "lab/" + base topic, e.g. "lab/" +
            // RequestTopic + "/" + ClientId; a blank or whitespace id leaves topics unprefixed.
            if (!string.IsNullOrWhiteSpace(config.InstanceId))
            {
                topicPrefix = config.InstanceId + "/";
            }
            this.device = device;
            this.device.Initialize(config, this);
            this.config = config;
            this.manager = mqttPrintersManager;
            reconnectTimer = new Timer();
            reconnectTimer.Elapsed += ReconnectOnTimedEvent;
            // ReconnectWindow is in seconds and Interval takes milliseconds, so the timer fires
            // every 15000 ms.
            reconnectTimer.Interval = ReconnectWindow * 1000;
            this.manager = mqttPrintersManager;
            deviceToken = JToken.FromObject(new DeviceInfo(this.device.ClientId, this.config.DeviceType));
        }

        /// <summary>
        /// Order matters: the client must exist before Connect, and the subscription and the
        /// Connected publish need a live connection. Returns false at the first failed step; a
        /// Connect that threw has already started the reconnect timer.
        /// </summary>
        public bool Start()
        {
            Log.Info("Starting " + device.ClientId + " ...");
            if (!CreateClient())
            {
                Log.Error("Can't create MQTT client; startup of " + device.ClientId + " failed");
                return false;
            }
            if (!Connect())
            {
                Log.Error(string.Format("Can't connect to a server {0}:{1}; startup of {2} failed",
                    config.Addr, config.Port, device.ClientId));
                return false;
            }

            // Requests arrive only on this device-specific topic; ClientMqttMsgPublishReceived
            // passes them to HandleRequestMessage.
            string topic = topicPrefix + RequestTopic + "/" + device.ClientId;
            var msgId = client.Subscribe(new string[] { topic }, new byte[] { Qos });
            Log.Debug(string.Format("Subscribed on start to topic {0} with msg {1}.", topic, msgId));
            topic = topicPrefix + ClientStateTopic + "/" + device.ClientId;
            // Retained, so a late subscriber to the state topic still sees Connected, and it
            // replaces any retained Disconnected will left by an earlier broken connection.
            msgId = client.Publish(topic, Encoding.UTF8.GetBytes(GetConnectionStateMessage()), MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, true);
            Log.Debug(string.Format("Publish device connected message {0} to the topic {1}.", msgId, topic));
            Log.Info("Startup success " + device.ClientId);
            return true;
        }

        /// <summary>
        /// stop is set before disconnecting so the ConnectionClosed event that the disconnect
        /// raises does not start the reconnect timer.
        /// </summary>
        public void Stop()
        {
            Log.Info("Disconnecting client " + device.ClientId);
            stop = true;
            try
            {
                string topic = topicPrefix + ClientStateTopic + "/" + device.ClientId;
                // The Disconnected state is published here because a normal MQTT disconnect makes
                // the broker discard the will; retaining it overwrites the retained Connected
                // state.
                var msgId = client.Publish(topic, Encoding.UTF8.GetBytes(GetConnectionStateMessage(isLwt: true)), MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, true);
                Log.Debug(string.Format("Publish device disconnected message {0} to the topic {1}.", msgId, topic));
                device.Close();
                client.Disconnect();
            }
            catch (Exception ex)
            {
                // Any failure here, e.g. when Start never created the client, is only logged.
                Log.Error("Exception " + ex.Message);
            }
        }

        /// <summary>
        /// Runs on its own pool task for each received payload, so several requests can be
        /// processed at once.
        /// </summary>
        public void HandleRequestMessage(byte[] payload)
        {
            Log.Info("Start processing request message.");
            try
            {
                string msgStr = Encoding.UTF8.GetString(payload);
                Log.Debug("Processing message " + msgStr + ".");

                Message msg = JsonConvert.DeserializeObject<Message>(msgStr);
                Message response;
                string responseTopic;
                string url;

                // Matching on Id is exact and case-sensitive; any other Id falls to default and
                // gets an Error reply.
                switch (msg.Id)
                {
                    case "ObserveBatteryCharge":
                        List<string> observers;
                        // The sender is added at most once; the first observer creates the list
                        // under the BatteryCharge key.
                        if (device.Observers.TryGetValue(BatteryCharge, out observers))
                        {
                            if (!observers.Contains(msg.From))
                            {
                                observers.Add(msg.From);
                            }
                        }
                        else
                        {
                            observers = new List<string>() { msg.From };
                            device.Observers[BatteryCharge] = observers;
                        }
                        response = Success("Observer Added");
                        break;

                    case "CancelObserveBatteryCharge":
                        List<string> om;
                        // Removing a sender that was not in the list still replies Success; Error
                        // comes only when no battery observer list exists yet.
                        if (device.Observers.TryGetValue(BatteryCharge, out om))
                        {
                            om.Remove(msg.From);
                            response = (Success("Observer Removed"));
                        }
                        else
                        {
                            response = Error("Observer not found");
                        }
                        break;

                    case "InstallPackage":
                        // A request with no Resource yields null here and gets an Error reply
                        // without touching the device.
                        Package pkg = msg.Resource?.ToObject<Package>();
                        if (pkg == null)
                        {
                            Log.Error("Empty payload for message " + msg.Id + ", from " + msg.From + " transaction " + msg.TransactionId);
                            response = Error("No package data is found.");
                            break;
                        }
                        // Install reports its outcome text through message, which becomes the
                        // Resource of either reply.
                        response = device.Install(pkg, out string message) ? Success(message) : Error(message);
                        break;

                    case "InstallPackageFromFileStore":
                        UrlData urlData = msg.Resource?.ToObject<UrlData>();
                        url = urlData?.Url;
                        
                        if (String.IsNullOrEmpty(url))
                        {
                            Log.Error("Empty payload for message " + msg.Id + ", from " + msg.From + " transaction " + msg.TransactionId);
                            response = Error("Empty url found.");
                            break;
                        }
                        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uriResult) || (uriResult.Scheme != Uri.UriSchemeHttp && uriResult.Scheme != Uri.UriSchemeHttps))
                        {
                            Log.Error("string " + url + " is not a valid url");
                            response = Error(url + " is not valid url.");
                            break;
                        }
                        // The download runs detached, so the Success reply below only acknowledges
                        // the start, not the install result.
                        Task.Run(async () => await device.InstallFromUrl(url).ConfigureAwait(false));

                        response = Success("Downloading...");
                        break;
                    // PrintTestPage and Reboot change no device state here; they only acknowledge.
                    case "PrintTestPage":
                        response = Success("Printing...");
                        break;
                    case "Reboot":
                        response = Success("Rebooting...");
                        break;
                    case "FactoryReset":
                        // The reset state is persisted through the manager before the reply is
                        // sent.
                        device.ResetToDefaults();
                        manager.StateUpdated(device);
                        response = Success("Rebooting.");
                        break;
                    case "GetPrinterState":
                        response = new Message()
                        {
                            Id = "SimPrinterState",
                            From = device.ClientId,
                            Resource = JToken.FromObject(device.PrinterState)
                        };
                        break;
                    case "SimChangePrinterSettings":
                        // NullValueHandling.Ignore skips JSON nulls, so those Settings properties
                        // keep the values a new Settings object starts with instead of being set
                        // to null.
                        Model.Settings settings = msg.Resource?.ToObject<Model.Settings>(
                            new JsonSerializer { NullValueHandling = NullValueHandling.Ignore });
                        if (settings == null)
                        {
                            Log.Error("Empty payload for message " + msg.Id + ", from " + msg.From + " transaction " + msg.TransactionId);
                            response = Error("No new state data is found.");
                            break;
                        }
                        bool changed = device.ChangeDeviceSettings(settings, out string reason);
                        // State is persisted whether or not the device accepted the change.
                        manager.StateUpdated(device);
                        if (!changed)
                        {
                            response = Error(reason);
                        }
                        else
                        {
                            response = new Message
                            {
                                Id = "SimPrinterSettings",
                                From = device.ClientId,
                                Resource = JToken.FromObject(device.PrinterState)?.SelectToken("$..Settings"),
                            };
                        }
                        break;
                    default:
                        // responseTopic briefly holds the error text; the real topic overwrites it
                        // below.
                        responseTopic = "Unknown message " + msg.Id;
                        Log.Debug(responseTopic);
                        response = Error(responseTopic);
                        break;
                }

                // E.g. prefix "lab/", sender "app7" and device "dev3" give "lab/" + ResponseTopic
                // + "/app7/dev3".
                responseTopic = topicPrefix + ResponseTopic + "/" + msg.From + "/" + device.ClientId;
                response.To = msg.From;
                // Copying the sender's TransactionId lets the requester match this reply to its
                // request.
                response.TransactionId = msg.TransactionId;

                PublishMessage(response, responseTopic);
            }
            catch (Exception ex)
            {
                // Any exception, including malformed JSON, sends no reply and raises a priority-3
                // SoftwareFault alert instead.
                Log.Error("Can't process message; Internal error " + ex.Message);
                AlertRaised(new Alert("SoftwareFault", "Internal error " + ex.Message + " processing the command",
                                "Error", 3));
            }
        }

        /// <summary>
        /// Persists the device state first, even when nobody observes this Id. One Message with one
        /// transaction id is reused for all observers and only To changes; PublishMessage
        /// serializes on each call, so every payload carries its own recipient.
        /// </summary>
        public void SendObservationMessage<T>(Observation<T> observation)
        {
            Log.Info("Publish observation message " + observation.Id + " to observers");
            manager.StateUpdated(device);

            if (!device.Observers.TryGetValue(observation.Id, out List<string> observers))
            {
                Log.Debug("No observers for observation " + observation.Id);
                return;
            }

            Message observ = new Message()
            {
                Id = "Notification",
                From = device.ClientId,
                Resource = JToken.FromObject(observation),
                TransactionId = TransactionHelper.GetTransactionId(),
            };

            foreach (var observer in observers)
            {
                // E.g. observer "app7" of device "dev3" gets NotificationTopic + "/app7/dev3",
                // behind any instance prefix.
                var topic = topicPrefix + NotificationTopic + "/" + observer + "/" + device.ClientId;
                observ.To = observer;
                PublishMessage(observ, topic);
            }
        }

        /// <summary>
        /// Alerts go to one per-device topic rather than to observers, with a fresh transaction id
        /// and no retain flag.
        /// </summary>
        public void AlertRaised(Alert alert)
        {
            Log.Info("Publish alert message " + alert.Id);

            Message message = new Message()
            {
                Id = "SimAlert",
                From = device.ClientId,
                Resource = JToken.FromObject(alert),
                TransactionId = TransactionHelper.GetTransactionId(),
            };

            var topic = topicPrefix + AlertsTopic + "/" + device.ClientId;
            PublishMessage(message, topic);
        }

        /// <summary>
        /// isDummy skips building the client and reports success.
        /// </summary>
        internal bool CreateClient(bool isDummy = false)
        {
            Log.Info("Creating client " + device.ClientId + " ...");
            if (isDummy)
            {
                return true;
            }
            var res = false;

            try
            {
                // TLS is used only when both the client and the CA certificate paths are set; if
                // either is missing, the client uses plain TCP with no certificates.
                if (string.IsNullOrEmpty(config.CertificatePath) ||
                    (string.IsNullOrEmpty(config.CaCertificatePath)))
                {
                    client = new MqttClient(config.Addr, config.Port, secure: false, caCert: null, clientCert: null, MqttSslProtocols.None);
                    Log.Info("Client " + device.ClientId + " not using TLS connection.");
                }
                else
                {
                    // Certificate files are opened with their passwords when these are configured;
                    // a load error throws, is logged below, and CreateClient returns false.
                    var clientCert = string.IsNullOrEmpty(config.CertPassword)
                        ? new X509Certificate2(config.CertificatePath)
                        : new X509Certificate2(config.CertificatePath, config.CertPassword);

                    X509Certificate2 caCert = string.IsNullOrEmpty(config.CaCertPassword)
                        ? new X509Certificate2(config.CaCertificatePath)
                        : new X509Certificate2(config.CaCertificatePath, config.CaCertPassword);

                    MqttSslProtocols sslProtocol = MqttSslProtocols.TLSv1_2;

                    // TLS 1.2 with the client certificate for mutual authentication; the broker's
                    // certificate is checked by ClientRemoteCertificateValidationCallback.
                    client = new MqttClient(config.Addr, config.Port, secure: true, caCert, clientCert, sslProtocol, ClientRemoteCertificateValidationCallback);
                    Log.Info("Client " + device.ClientId + " is using TLS connection.");
                }
                // The handlers attach to this client instance, and Connect and the timer reuse it,
                // so they stay attached across reconnects.
                client.MqttMsgPublished += ClientMqttMsgPublished;
                client.MqttMsgSubscribed += ClientMqttMsgSubscribed;
                client.MqttMsgPublishReceived += ClientMqttMsgPublishReceived;
                client.MqttMsgUnsubscribed += ClientMqttMsgUnsubscribed;
                client.ConnectionClosed += ClientConnClosed;

                Log.Info("Client " + device.ClientId + " created");
                res = true;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("{0}", ex));
            }

            return res;
        }


        /// <summary>
        /// Logs in with ApiKey and ApiSecret as user name and password, a 60-second keep-alive and
        /// a clean session. The will is the retained Disconnected message on the state topic, which
        /// the broker publishes if the link drops without a proper disconnect.
        /// </summary>
        internal bool Connect(bool isDummy = false)
        {
            Log.Info(string.Format("Connecting client {0} to {1}:{2}", device.ClientId, config.Addr, config.Port));
            string willTopic = topicPrefix + ClientStateTopic + "/" + device.ClientId;

            if (isDummy)
            {
                return true;
            }
            try
            {
                var ret = client.Connect(device.ClientId, config.ApiKey, config.ApiSecret, willRetain: true, (byte)Qos, true,
                                     willTopic, GetConnectionStateMessage(true), CleanSession, 60);
                // A refused connection returns false without starting the timer, whereas an
                // exception below starts it. A refusal during Start is therefore not retried,
                // while one during a timed reconnect leaves the already running timer to try
                // again.
                if (ret != MqttMsgConnack.CONN_ACCEPT)
                {
                    Log.Error("Can't connect " + MqttHelper.GetConnectErrorMsg(ret));
                    return false;
                }
                // Success resets the closure count and stops the periodic reconnect timer.
                attempts = 0;
                reconnectTimer.Stop();
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Can't connect to MQTT server at {0}:{1};  {2}",
                          config.Addr, config.Port, ex));
                reconnectTimer.Start();
                return false;
            }

            Log.Info("Client " + device.ClientId + " connected");
            return true;
        }

        /// <summary>
        /// Nulls are dropped from the JSON, so unset fields such as To or TransactionId are absent,
        /// not null. Messages go at QoS 1 without retain; publish errors are only logged, so a
        /// failure for one observer does not stop the rest.
        /// </summary>
        private void PublishMessage(Message msg, string topic)
        {
            try
            {
                string message = JsonConvert.SerializeObject(msg, Formatting.None,
                                            new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                var id = client.Publish(topic, Encoding.UTF8.GetBytes(message), Qos, false);
                Log.Debug(string.Format("Message {0}, published to {1}.", id, topic));
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Can't publish message; exception {0}", ex));
            }
        }

        /// <summary>
        /// Also raised for the closure that Stop causes, which the stop flag filters out.
        /// </summary>
        private void ClientConnClosed(object sender, EventArgs e)
        {
            Log.Info("Client " + device.ClientId + " disconnected");
            if (stop == true)
            {
                return;
            }
            attempts++;
            // With no successful Connect in between, the 101st closure closes the timer and ends
            // automatic reconnection for this handler.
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
            if (!e.IsPublished)
            {
                Log.Error(string.Format("Message {0} publishing failed.", e.MessageId));
                return;
            }
            Log.Debug(string.Format("Message {0} Published.", e.MessageId));
        }

        /// <summary>
        /// Processing moves to a pool task so this event callback returns at once and the handler's
        /// own reply publishes do not run inside it; empty payloads are dropped with no reply.
        /// </summary>
        private void ClientMqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e)
        {
            Log.Debug("Received message on topic " + e.Topic);
            if (e.Message == null || e.Message.Length == 0)
            {
                Log.Error("Empty payload in received message from the topic " + e.Topic);
                return;
            }
            Task.Run(() => HandleRequestMessage(e.Message));
        }

        private void ClientMqttMsgSubscribed(object sender, MqttMsgSubscribedEventArgs e)
        {
            Log.Debug(string.Format("Subscribe success for msg id = {0}", e.MessageId));
        }

        private void ClientMqttMsgUnsubscribed(object sender, MqttMsgUnsubscribedEventArgs e)
        {
            Log.Debug(string.Format("Subscribe success for msg id = {0}", e.MessageId));
        }

        /// <summary>
        /// Runs on each timer tick until Connect succeeds; a failed attempt leaves the timer
        /// running for the next tick.
        /// </summary>
        private void ReconnectOnTimedEvent(Object source, ElapsedEventArgs e)
        {
            Log.Info("Client " + device.ClientId + " is trying to reconnect.");
            if (!Connect())
            {
                Log.Error(string.Format("Reconnect attempt {0} failed.", attempts));
                return;
            }

            // The clean session means the broker dropped the subscription, so it is made again
            // here.
            string topic = topicPrefix + RequestTopic + "/" + device.ClientId;
            var msgId = client.Subscribe(new string[] { topic }, new byte[] { Qos });
            Log.Debug(string.Format("Subscribed on reconnect to topic {0} with msg {1}.", topic, msgId));

            topic = topicPrefix + ClientStateTopic + "/" + device.ClientId;
            // Republishes the retained Connected state, replacing the Disconnected will the broker
            // may have published.
            msgId = client.Publish(topic, Encoding.UTF8.GetBytes(GetConnectionStateMessage()), MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, true);
            Log.Debug(string.Format("Publish device connected message {0} to the topic {1}.", msgId, topic));

            Log.Info("Reconnect success " + device.ClientId);
        }

        /// <summary>
        /// isLwt true gives Disconnected with no Resource; false gives Connected carrying the
        /// device's id and type. Each call uses up a new transaction id, including the will built
        /// at every Connect.
        /// </summary>
        private string GetConnectionStateMessage(bool isLwt = false)
        {
            var connState = isLwt ? DisconnectedMessageId : ConnectedMessageId;
            return JsonConvert.SerializeObject(new Message()
            {
                Id = connState,
                From = device.ClientId,
                TransactionId = TransactionHelper.GetTransactionId(),
                Resource = isLwt ? null: deviceToken
            }, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        /// <summary>
        /// Accepts at once when the platform reports no errors, and rejects when no CA file is
        /// configured.
        /// </summary>
        private bool ClientRemoteCertificateValidationCallback(object sender,
            X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            Log.Info("Start validating a remote certificate.");
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            if (string.IsNullOrEmpty(config.CaCertificatePath))
            {
                Log.Error("CA Certificate is not found");
                return false;
            }
            // A name mismatch passes only when the subject CN is the configured address.
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0 &&
                Array.IndexOf(certificate.Subject.ToUpper().Split(','), ("CN=" + config.Addr).ToUpper()) < 0)
            {
                Log.Error("Connection failed: remote certificate name mismatch");
                return false;
            }
            // A name mismatch that passed the CN test, or a chain error, gets a second check: the
            // chain is rebuilt with the configured CA as an extra store, with unknown roots
            // allowed and revocation not checked.
            if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch |
                                            SslPolicyErrors.RemoteCertificateChainErrors)) != 0)
            {
                var certificateChain = new X509Chain
                {
                    ChainPolicy =
                    {
                        RevocationMode = X509RevocationMode.NoCheck,
                        RevocationFlag = X509RevocationFlag.ExcludeRoot
                    }
                };

                var customCa = string.IsNullOrEmpty(config.CaCertPassword) ? new X509Certificate2(config.CaCertificatePath) : new X509Certificate2(config.CaCertificatePath, config.CaCertPassword);
                certificateChain.ChainPolicy.ExtraStore.Add(customCa);
                certificateChain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                if (certificateChain.Build(new X509Certificate2(certificate)))
                {
                    // Accepted only if the rebuilt chain ends at the configured CA, compared by
                    // thumbprint; a broker certificate that chains to another root fails here even
                    // when the build succeeds.
                    return certificateChain.ChainElements[certificateChain.ChainElements.Count - 1].Certificate.Thumbprint == customCa.Thumbprint;
                }
            }

            // Other error kinds, or a chain that fails to build, end here as a rejection.
            Log.Info("Validation of a remote certificate failed.");
            return false;
        }

        /// <summary>
        /// Error and Success put the description into Resource as a JSON string value, e.g.
        /// {"Id":"Error","From":"dev3","Resource":"text"} before To and TransactionId are added.
        /// </summary>
        private Message Error(string description)
        {
            return new Message()
            {
                Id = "Error",
                From = device.ClientId,
                Resource = description,
            };
        }

        private Message Success(string description)
        {
            return new Message()
            {
                Id = "Success",
                From = device.ClientId,
                Resource = description,
            };
        }
    }
}
