/*
 * Wraps one MQTTnet client for a simulated device: it resolves the broker, builds connect options
 * with credentials, a retained last-will and optional TLS, connects, and on every successful
 * connect subscribes to the request topic and then publishes a retained connected-state message.
 * Incoming messages go to the device's HandleRequestMessage on a background task. The subscribed
 * flag is cleared on every disconnect, and unless StopAsync has set the stop flag, a dropped
 * connection releases the shared reconnect semaphore. CreateClient, called through Start, must run
 * before ConnectAsync or any publish, since those use the client and options it builds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

using log4net;

using MQTTnet;
using MQTTnet.Client;

using Dratavo.IoT.Common.Extensions;

namespace Dratavo.IoT.Simulators.Common.MQTT
{
    public class MQTTSensorHandler
    {
        private readonly MqttFactory mqttFactory = new MqttFactory();
        /// <summary>
        /// With a clean session the broker keeps no subscriptions across connections, so the
        /// request topic must be subscribed again after every connect; this is why the disconnect
        /// callback clears the subscribed flag.
        /// </summary>
        private const bool CleanSession = true;
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used by the PublishMessageAsync overload without an options argument: null members are
        /// left out, public fields are serialized as well as properties, and the JSON is indented.
        /// </summary>
        private static readonly JsonSerializerOptions JsonSerializerOptions = new JsonSerializerOptions()
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            IncludeFields = true,
            WriteIndented = true
        };

        private string ConnectedTopic;
        /// <summary>
        /// Receives both the broker-sent last-will and the explicit retained message published on a
        /// planned disconnect, with the same payload in each.
        /// </summary>
        private string DisconnectedTopic;
        private string SubscribeTopic;
        private MQTTSimulator device;
        public MQTTConfiguration config;
        private IMqttClient client;
        private MqttClientOptions mqttClientOptions;
        /// <summary>
        /// Set by StopAsync and cleared by CreateClient; the disconnect callback reads it to decide
        /// whether to signal a reconnect.
        /// </summary>
        private bool stop;
        /// <summary>
        /// True only after SubscribeAsync has returned; cleared by StopAsync and by every
        /// disconnect. IsConnected and PublishMessageAsync depend on it.
        /// </summary>
        private bool subscribed;
        private int attempts;
        private bool strictValidation;
        /// <summary>
        /// Shared with the caller; this class only ever releases it, and only when its count is
        /// zero.
        /// </summary>
        private SemaphoreSlim reconnectLock;
        /// <summary>
        /// Copied from the configuration once, in the constructor, so ChangeConfig does not change
        /// the keep-alive used by later clients.
        /// </summary>
        private TimeSpan keepAliveTimeSpan;
        /// <summary>
        /// Indexed by the CONNACK return code minus one, so index 0 is code 1. Code 0 means success and never
        /// reaches the lookup as a refusal.
        /// </summary>
        private static readonly string[] ConnectionErrors = new[]
        {
            "Unacceptable protocol version",
            "Identifier rejected",
            "Server unavailable",
            "Bad user name or password",
            "Not authorized",
        };

        /// <summary>
        /// True only while DisconnectSimulatorAsync runs, and readable through IsDisconnecting.
        /// </summary>
        private bool disconnecting;
        public MQTTSensorHandler(MQTTSimulator device, MQTTConfiguration config, string connectedTopic, string disconnectedTopic, string subscribeTopic,
            SemaphoreSlim reconnectLock, bool strictValidation = true)
        {
            this.device = device;
            this.config = config;
            this.ConnectedTopic = connectedTopic;
            this.DisconnectedTopic = disconnectedTopic;
            this.SubscribeTopic = subscribeTopic;
            this.strictValidation = strictValidation;
            this.reconnectLock = reconnectLock;
            this.subscribed = false;
            keepAliveTimeSpan = this.config.KeepAlive;
        }

        public bool IsDisconnecting() => disconnecting;

        private static string GetConnectErrorMsg(byte status)
        {
            const string description = "Connection Refused";

            // Status 4 yields "Connection Refused, Bad user name or password"; 0 or 6 fall outside
            // 1..5 and yield only "Connection Refused".
            return status >= 1 && status <= ConnectionErrors.Length ? description + ", " + ConnectionErrors[status - 1] : description;
        }

        #region Common
        #region Connect / Disconnect
        /// <summary>
        /// Only builds the client and options and does not connect. A host name that cannot be
        /// resolved throws out of CreateClient and through this method, so false means a failure
        /// after resolution.
        /// </summary>
        public bool Start()
        {
            Log.Info("Starting " + device.deviceId + ".");

            if (CreateClient() == false)
            {
                Log.Error("Can't create MQTT client; startup of " + device.deviceId + " failed");
                return false;
            }
            return true;
        }
        internal async Task<MqttClientPublishResult> PublishAsync(string topic, byte[] value, bool retain = false)
        {
            // Returns null instead of throwing when the client is disconnected.
            if (client.IsConnected == false)
            {
                Log.Error("Publishing failed as client is disconnected");
                return null;
            }

            MqttApplicationMessage message = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(value)
                .WithQualityOfServiceLevel(config.Qos)
                .WithRetainFlag(retain)
                .Build();

            // Non-retained messages wait the configured publish delay first, and retained state
            // messages go out at once. The stopwatch therefore times only the broker call, not the
            // delay.
            if (retain == false)
            {
                await Task.Delay(config.PublishDelay).ConfigureAwait(false);
            }

            Stopwatch sw = Stopwatch.StartNew();
            MqttClientPublishResult result = await client.PublishAsync(message).ConfigureAwait(false);
            sw.Stop();

            if (result.IsSuccess)
            {
                Log.Debug($"Message {topic} Published. Took: {sw.TotalMilliseconds().Round(3)}ms");
            }
            else
            {
                Log.Error($"Message {topic} publishing failed. Took: {sw.TotalMilliseconds().Round(3)}ms");
            }
            return result;
        }

        /// <summary>
        /// The stop flag is set before anything else, so the disconnect callback raised by
        /// DisconnectAsync does not release the reconnect semaphore. The steps run in order, and an
        /// exception in one skips the rest and is only logged.
        /// </summary>
        public async Task StopAsync()
        {
            Log.Info("Disconnecting client " + device.deviceId);

            stop = true;
            subscribed = false;

            try
            {
                await PublishDisconnectMessageAsync().ConfigureAwait(false);
                device.Close();

                await client.UnsubscribeAsync(SubscribeTopic).ConfigureAwait(false);

                await client.DisconnectAsync().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Log.Error("Exception " + exception.Message);
            }
        }

        /// <summary>
        /// Under MQTT a clean DISCONNECT makes the broker discard the will, so the disconnected
        /// state is published here explicitly, retained, with the will's payload.
        /// </summary>
        private async Task PublishDisconnectMessageAsync()
        {
            string lwtMsg = device.GetConnectionStateMessage(true);
            await PublishAsync(DisconnectedTopic, Encoding.UTF8.GetBytes(lwtMsg), true).ConfigureAwait(false);
        }

        /// <summary>
        /// Only the stored configuration changes. Options already built keep the old address,
        /// credentials and TLS settings until CreateClient runs again, and the keep-alive stays the
        /// constructor's value.
        /// </summary>
        public void ChangeConfig(MQTTConfiguration config)
        {
            this.config = config;
        }

        #endregion
        /// <summary>
        /// With isDummy the method returns true without creating a client or options.
        /// </summary>
        public bool CreateClient(bool isDummy = false)
        {
            Log.Info("Creating client " + device.deviceId + " ...");
            if (isDummy) return true;

            IPAddress serverIPAddress;
            try
            {
                // Takes the first IPv4 address; if there is none, First throws and the exception
                // is logged and rethrown, unlike later failures, which return false.
                serverIPAddress = Dns.GetHostEntry(config.Address).AddressList.First(x => x.AddressFamily == AddressFamily.InterNetwork);
            }
            catch (Exception e)
            {
                Log.Error($"Incorrect host address {config.Address}:{config.Port}: {e}");
                throw;
            }

            try
            {
                // Cleared so a newly built client signals reconnects again after unplanned drops.
                stop = false;
                client = mqttFactory.CreateMqttClient();

                var mqttOptionsBuilder = new MqttClientOptionsBuilder()
                    .WithCredentials(config.Username, config.Password)
                    .WithClientId(device.deviceId)
                    .WithWillRetain(true)
                    .WithWillQualityOfServiceLevel(config.Qos)
                    .WithWillTopic(DisconnectedTopic)
                    .WithWillPayload(device.GetConnectionStateMessage(true))
                    .WithCleanSession(CleanSession)
                    .WithKeepAlivePeriod(keepAliveTimeSpan)
                    .WithTcpServer(serverIPAddress.ToString(), config.Port);

                // TLS is chosen when either certificate path is set. The CA file is loaded in both
                // TLS branches, so a client path with no CA path makes the certificate constructor
                // throw, and the catch below returns false.
                if (string.IsNullOrEmpty(config.ClientCertificatePath) && string.IsNullOrEmpty(config.CaCertificatePath))
                {
                    mqttClientOptions = mqttOptionsBuilder.Build();

                    Log.Info("Client " + device.deviceId + " not using TLS connection.");
                }
                else
                {
                    // The password overload is used only when a CA password is configured, for
                    // example for a protected PFX file.
                    X509Certificate2 cacert = string.IsNullOrEmpty(config.CaCertPassword)
                      ? new X509Certificate2(config.CaCertificatePath)
                      : new X509Certificate2(config.CaCertificatePath, config.CaCertPassword);

                    if (!string.IsNullOrEmpty(config.ClientCertificatePath))
                    {
                        X509Certificate2 clientCert = string.IsNullOrEmpty(config.ClientCertPassword)
                          ? new X509Certificate2(config.ClientCertificatePath)
                          : new X509Certificate2(config.ClientCertificatePath, config.ClientCertPassword);

                        // The client certificate and the CA go into the certificate list together;
                        // TLS 1.2 is fixed, and the server certificate is checked by
                        // ClientRemoteCertificateValidationCallback.
                        mqttOptionsBuilder = mqttOptionsBuilder
                            .WithTls(new MqttClientOptionsBuilderTlsParameters
                            {
                                UseTls = true,
                                SslProtocol = SslProtocols.Tls12,
                                Certificates = new List<X509Certificate>() { clientCert, cacert },
                                CertificateValidationHandler = ClientRemoteCertificateValidationCallback
                            });

                        mqttClientOptions = mqttOptionsBuilder.Build();
                    }
                    else
                    {
                        // CA-only Security Check
                        mqttOptionsBuilder = mqttOptionsBuilder
                            .WithTls(new MqttClientOptionsBuilderTlsParameters
                            {
                                UseTls = true,
                                SslProtocol = SslProtocols.Tls12,
                                Certificates = new List<X509Certificate>() { cacert },
                                CertificateValidationHandler = ClientRemoteCertificateValidationCallback
                            });

                        mqttClientOptions = mqttOptionsBuilder.Build();
                    }

                    Log.Info("Client " + device.deviceId + " is using TLS connection.");
                }

                // Handlers go on the newly created client; the connected handler is what triggers
                // subscription and the connected-state message.
                client.ApplicationMessageReceivedAsync += ClientMqttMsgPublishReceivedAsync;
                client.DisconnectedAsync += ClientConnClosed;
                client.ConnectedAsync += ClientConnOpenedAsync;
                client.ConnectingAsync += ClientConnectingAsync;

                Log.Info("Client " + device.deviceId + " created");
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"{e}");
                return false;
            }
        }

        /// <summary>
        /// Success here only means the broker accepted; subscribing and announcing the connected
        /// state happen in ClientConnOpenedAsync. A connected client returns true without
        /// reconnecting.
        /// </summary>
        public async Task<bool> ConnectAsync()
        {
            if (client == null)
            {
                Log.Error("Client is null");
                return false;
            }
            if (client.IsConnected) return true;
            if (device == null)
            {
                Log.Error("Device is null");
                return false;
            }
            Log.Info($"Connecting client {device.deviceId} to {config.Address}:{config.Port}");
            try
            {
                MqttClientConnectResult response = await client.ConnectAsync(mqttClientOptions).ConfigureAwait(false);

                if (response.ResultCode == MqttClientConnectResultCode.Success)   // == 0
                    return true;

                // A refusal reported as a result code does not rebuild the client; only an
                // exception does.
                Log.Error($"Can't connect client {device.deviceId} to MQTT server at {config.Address}:{config.Port}; rc:{response.ResultCode} reason: {response.ReasonString} ");

                return false;
            }
            catch (Exception e)
            {
                Log.Error($"Can't connect client {device.deviceId} to MQTT server at {config.Address}:{config.Port};  {e}");

                // After an exception the client is rebuilt with fresh options for the next
                // attempt. A name resolution failure is already logged and reported as false.
                try
                {
                    CreateClient();
                }
                catch (Exception)
                {
                    // CreateClient has already logged the error.
                }
                return false;
            }
        }

        internal async Task SubscribeAsync()
        {
            // The subscribed check prevents a second subscription and a second connected message
            // if this runs again before a disconnect.
            if (client.IsConnected == false || subscribed == true)
            {
                return;
            }

            var subscribeOptions = mqttFactory.CreateSubscribeOptionsBuilder()
                .WithTopicFilter(f => { f.WithTopic(SubscribeTopic); f.WithQualityOfServiceLevel(config.Qos); })
                .Build();

            // The per-topic result codes are not inspected; the flag is set once the call returns.
            MqttClientSubscribeResult subscribeResult = await client.SubscribeAsync(subscribeOptions, CancellationToken.None).ConfigureAwait(false);
            subscribed = true;
            Log.Debug($"Subscribed to topic {SubscribeTopic} with msg {subscribeResult.PacketIdentifier}.");

            // The connected state is announced only after the request topic is subscribed.
            await SendConnectedMessage().ConfigureAwait(false);
        }

        internal async Task SendConnectedMessage()
        {
            // False selects the connected-state payload; true, used elsewhere, selects the will
            // payload.
            var message = device.GetConnectionStateMessage(false);
            var msg = await PublishAsync(ConnectedTopic, Encoding.UTF8.GetBytes(message), true).ConfigureAwait(false);
            Log.Debug($"Publish device connected message {msg.ReasonCode} to the topic {ConnectedTopic}.");
        }

        /// <summary>
        /// Requires both the live connection and a finished subscription, so device messages wait
        /// until the request topic is subscribed.
        /// </summary>
        public bool IsConnected() => client.IsConnected && subscribed;

        public Task PublishMessageAsync(Message msg, string topic, bool includeJsonInLog = false)
            => PublishMessageAsync(msg, topic, JsonSerializerOptions, includeJsonInLog);
        public async Task PublishMessageAsync(Message msg, string topic, JsonSerializerOptions options, bool includeJsonInLog = false)
        {
            if (IsConnected() == false) return;

            try
            {
                // Serializing with the runtime type includes members declared on types derived
                // from Message.
                string msgJson = JsonSerializer.Serialize(msg, msg.GetType(), options);
                var result = await PublishAsync(topic, Encoding.UTF8.GetBytes(msgJson)).ConfigureAwait(false);
                if (result.IsSuccess)
                {
                    Log.Debug($"Message {result.PacketIdentifier}, published to {topic}" + (includeJsonInLog ? ": " + msgJson : ""));
                }
                else
                {
                    Log.Error($"Can't publish message {result.PacketIdentifier} to topic {topic} with reason {result.ReasonCode} {result.ReasonString} ");
                }
            }
            catch (Exception exception)
            {
                Log.Error($"Can't publish message; exception {exception}");
            }
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// The handler only records state and signals; it does not reconnect the client itself.
        /// </summary>
        private Task ClientConnClosed(MqttClientDisconnectedEventArgs args)
        {
            Log.Info($"Client {device.deviceId} disconnected because: {args.Reason} [{args.ReasonString}]");
            // Cleared so the next connect subscribes again, as the clean session dropped the
            // subscription.
            subscribed = false;
            if (stop)
            {
                Log.Debug("Client is stopped and won't reconnect");
                return Task.CompletedTask;
            }

            Log.Debug("Trying to connect after closed");
            // Reached for every disconnect that StopAsync did not start, including one caused by
            // DisconnectSimulatorAsync.
            ReconnectSimulator();
            return Task.CompletedTask;
        }

        private async Task ClientConnOpenedAsync(MqttClientConnectedEventArgs args)
        {
            MqttClientConnectResultCode result = args.ConnectResult.ResultCode;

            // On success, subscribing also publishes the connected message, and the startup log
            // line follows both.
            if (result == MqttClientConnectResultCode.Success)
            {
                Log.Info("Client " + device.deviceId + " connected");
                await SubscribeAsync().ConfigureAwait(false);
                Log.Info("Startup success " + device.deviceId);
            }
            else
            {
                Log.Error($"Can't connect to a server {config.Address}:{config.Port};  connectionCode:{result} and status {args.ConnectResult.ReasonString} startup of {device.deviceId} failed");
            }
        }
        private async Task ClientConnectingAsync(MqttClientConnectingEventArgs args)
        {
            Log.Info("Client " + device.deviceId + " connecting");
        }

        internal async Task ClientMqttMsgPublishReceivedAsync(MqttApplicationMessageReceivedEventArgs args)
        {
            Log.Debug("Received message on topic " + args.ApplicationMessage.Topic);

            // Messages with no payload are logged and dropped before reaching the device.
            if (args.ApplicationMessage.PayloadSegment == null)
            {
                Log.Error("Empty payload in received message from the topic " + args.ApplicationMessage.Topic);
                return;
            }

            // The device handler runs on the thread pool and is not awaited, so the receive
            // handler returns while the request is still being processed.
            Task.Run(async () => await device.HandleRequestMessage(args.ApplicationMessage.PayloadSegment.ToArray()).ConfigureAwait(false));
        }

        private bool ClientRemoteCertificateValidationCallback(MqttClientCertificateValidationEventArgs args)
        {
            Log.Info("Start validating a remote certificate.");
            // With strict validation off, any server certificate is accepted, whatever policy
            // errors it has.
            if (!strictValidation) return true;

            // If there's no SslPolicyErrors
            if (args.SslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            // A name mismatch is tolerated when a comma-separated subject component equals "CN="
            // plus the configured address, ignoring case. For address broker.local, a subject of
            // "CN=broker.local,O=Example" splits into "CN=BROKER.LOCAL" and "O=EXAMPLE" and
            // passes.
            if ((args.SslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
            {
                string sCheck = "CN=" + config.Address;
                if (!args.Certificate.Subject.ToUpper().Split(',').Contains(sCheck.ToUpper()))
                {
                    Log.Error("Connection failed: remote certificate name mismatch");
                    return false;
                }
            }

            // Any remaining policy error is rejected when no CA file is configured, because the
            // chain cannot be checked against it.
            if (string.IsNullOrEmpty(config.CaCertificatePath))
            {
                Log.Error("CA Certificate is not found");
                return false;
            }

            // If name or chain errors are present, try to validate the chain against the configured CA
            if ((args.SslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateChainErrors)) != SslPolicyErrors.None)
            {
                // Revocation is not checked, the configured CA goes into the extra store, and an
                // unknown root is allowed, so the chain can build even when the CA is not
                // installed on the machine.
                var failedChain = new X509Chain
                {
                    ChainPolicy =
                          {
                            RevocationMode = X509RevocationMode.NoCheck,
                            RevocationFlag = X509RevocationFlag.ExcludeRoot
                          }
                };

                X509Certificate2 CA = string.IsNullOrEmpty(config.CaCertPassword) ? new X509Certificate2(config.CaCertificatePath) : new X509Certificate2(config.CaCertificatePath, config.CaCertPassword);
                failedChain.ChainPolicy.ExtraStore.Add(CA);
                failedChain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;

                if (failedChain.Build(new X509Certificate2(args.Certificate)))
                {
                    // Because an unknown root is allowed, building succeeds; what binds the server
                    // to the configured CA is that the last chain element, the root, has the CA's
                    // thumbprint.
                    return failedChain.ChainElements[failedChain.ChainElements.Count - 1].Certificate.Thumbprint == CA.Thumbprint;
                }
            }

            // Reached when the chain fails to build, or when the only errors were neither name nor
            // chain errors, such as a missing remote certificate.
            Log.Info("Validation of a remote certificate failed.");
            return false;
        }

        #endregion
        private void ReconnectSimulator()
        {
            Log.Debug($"ReconnectSimulator {reconnectLock.CurrentCount}");
            // Releasing only at zero means several disconnects before a waiter takes the semaphore
            // add one signal, not several.
            if (reconnectLock.CurrentCount == 0)
            {
                Log.Debug($"ReconnectSimulator again{reconnectLock.CurrentCount}");

                reconnectLock.Release();
            }
        }

        /// <summary>
        /// Unlike StopAsync, this leaves the stop flag unset, so the resulting disconnect callback
        /// still releases the reconnect semaphore. It also does not unsubscribe or close the
        /// device.
        /// </summary>
        public async Task DisconnectSimulatorAsync()
        {
            disconnecting = true;
            await PublishDisconnectMessageAsync().ConfigureAwait(false);
            await client.DisconnectAsync().ConfigureAwait(false);
            disconnecting = false;
        }
    }
}
