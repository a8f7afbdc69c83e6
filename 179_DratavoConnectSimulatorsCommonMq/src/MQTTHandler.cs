/*
 * Wraps one MQTTnet client for a simulated device. It builds connection options from the
 * configuration and the device: credentials, client id, a retained last-will on the connected
 * topic, and optional TLS with CA and client certificates. It then connects, subscribes to one
 * request topic and publishes JSON messages and retained connection-state messages. Start runs
 * CreateClient, which resolves the broker to an IPv4 address and attaches the event handlers; the
 * caller then runs ConnectAsync, and the connected handler subscribes and announces the device.
 * Incoming payloads go to the device on a background task. An unexpected disconnect releases a
 * caller-supplied semaphore unless StopAsync has set the stop flag.
 */
using Serilog;
using Dratavo.Connect.Common.Extensions;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Buffers;
using MQTTnet;
using MQTTnet.Packets;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.Simulators.Common.Mqtt
{
    /// <summary>
    ///     Class representation for mqtt handler
    /// </summary>
    public class MQTTHandler
    {
        /// <summary>
        /// GetCurrentMethod here runs inside the static initializer, so DeclaringType is this class
        /// and log events carry it as source context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Default options for the two-argument PublishMessageAsync: null properties are left out,
        /// public fields are written too, and output is indented.
        /// </summary>
        private static JsonSerializerOptions JsonSerializerOptions = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            IncludeFields = true,
            WriteIndented = true
        };

        /// <summary>
        /// Indexed by a connect refusal code minus one, so the order must match the codes starting at one;
        /// see GetConnectErrorMsg.
        /// </summary>
        private static readonly string[] ConnectionErrors =
        {
            "Unacceptable protocol version", "Identifier rejected", "Server unavailable", "Bad user name or password",
            "Not authorized"
        };

        /// <summary>
        /// With a clean session the broker keeps no subscriptions between connections, which is why
        /// the subscribed flag is cleared on every disconnect and SubscribeAsync runs again after
        /// each connect.
        /// </summary>
        private const bool CleanSession = true;

        /// <summary>
        /// Set by StopAsync and cleared by CreateClient; ClientConnClosed reads it to decide
        /// whether to signal a reconnect.
        /// </summary>
        private bool stop;
        /// <summary>
        /// True after SubscribeAsync succeeds and false after any disconnect or StopAsync; it
        /// blocks duplicate subscriptions and gates IsConnected and PublishMessageAsync.
        /// </summary>
        private bool subscribed;
        /// <summary>
        /// When false, the certificate callback accepts any server certificate.
        /// </summary>
        private bool strictValidation;
        /// <summary>
        /// Owned by the caller and shared with it; this class only releases it, in
        /// ReconnectSimulator.
        /// </summary>
        private SemaphoreSlim reconnectLock;
        /// <summary>
        /// Copied from the configuration once in the constructor, so a later ChangeConfig does not
        /// alter the keep-alive period.
        /// </summary>
        private TimeSpan keepAliveTimeSpan;

        private string ConnectedTopic;
        private string DisconnectedTopic;
        private string SubscribeTopic;
        /// <summary>
        /// Supplies the client id and connection-state payloads, handles received requests and is
        /// closed by StopAsync.
        /// </summary>
        private IMqttSimulator device;

        /// <summary>
        /// Read again on each publish (Qos, PublishDelay) and on each CreateClient, so a replaced
        /// configuration takes effect at those points.
        /// </summary>
        public MQTTConfiguration config;
        /// <summary>
        /// Replaced by every CreateClient call; handlers are attached only to the newest instance.
        /// </summary>
        private IMqttClient client;
        private MQTTnet.MqttClientFactory mqttFactory = new MQTTnet.MqttClientFactory();
        /// <summary>
        /// Built by CreateClient and reused unchanged by every ConnectAsync until the next
        /// CreateClient.
        /// </summary>
        private MqttClientOptions mqttClientOptions;
        /// <summary>
        /// True only while DisconnectSimulatorAsync is running.
        /// </summary>
        bool disconnecting;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="device">Device instance</param>
        /// <param name="config">Configuration</param>
        /// <param name="connectedTopic">Topic to send connected event</param>
        /// <param name="disconnectedTopic">Topic to send disconnected event</param>
        /// <param name="subscribeTopic">Topic to subscribe for rx events</param>
        public MQTTHandler(IMqttSimulator device, MQTTConfiguration config, string connectedTopic,
            string disconnectedTopic, string subscribeTopic, SemaphoreSlim reconnectLock, bool strictValidation = true)
        {
            // Nothing is created or connected here; Start or CreateClient must run before
            // ConnectAsync or any publish.
            this.device = device;
            this.config = config;
            this.ConnectedTopic = connectedTopic;
            this.DisconnectedTopic = disconnectedTopic;
            this.SubscribeTopic = subscribeTopic;
            this.strictValidation = strictValidation;
            this.reconnectLock = reconnectLock;
            subscribed = false;
            keepAliveTimeSpan = this.config.KeepAlive;
        }

        /// <summary>
        /// Reattempt Connection if disconnecting flag is set to false
        /// </summary>
        public bool IsDisconnecting()
        {
            // Reports whether DisconnectSimulatorAsync is still in progress.
            return disconnecting;
        }

        private static string GetConnectErrorMsg(byte status)
        {
            string errMsg = "Connection Refused";
            // Status 4 gives "Connection Refused, Bad user name or password"; 0 or anything above
            // 5 gives only "Connection Refused".
            return status >= 1 && status <= ConnectionErrors.Length ? errMsg + ", " + ConnectionErrors[status - 1] : errMsg;
        }

        /// <summary>
        /// Start loop
        /// </summary>
        public bool Start()
        {
            Log.Information("Starting {GetIId}.", device.GetIId());
            // Start only builds the client and does not connect. A host that cannot be resolved
            // surfaces as an exception rethrown from CreateClient, not as false.
            if (!CreateClient())
            {
                Log.Error("Can't create MQTT client; startup of {GetIId} failed", device.GetIId());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Publish MQTT message
        /// </summary>
        /// <param name="topic">Topic string</param>
        /// <param name="value">Message bytes</param>
        /// <param name="retain">True for retained message.</param>
        /// <returns>Publish result or null if the client is disconnected</returns>
        internal async Task<MqttClientPublishResult> PublishAsync(string topic, byte[] value, bool retain = false)
        {
            // A disconnected client makes this return null without building or sending anything.
            if (!client.IsConnected)
            {
                Log.Error("Publishing failed as client is disconnected");
                return null;
            }

            var message = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(value)
                .WithQualityOfServiceLevel(config.Qos)
                .WithRetainFlag(retain)
                .Build();

            // Only non-retained messages wait PublishDelay, so connection-state messages go out at
            // once; a delay of 0 completes immediately.
            if (!retain) await Task.Delay(config.PublishDelay).ConfigureAwait(false);

            var timer = Stopwatch.StartNew();
            var publishResult = await client.PublishAsync(message).ConfigureAwait(false);
            timer.Stop();
            // IsSuccess follows the reason code MQTTnet reports for the publish; both outcomes are
            // logged with the elapsed time and the result is returned either way.
            if (publishResult.IsSuccess)
            {
                Log.Debug("Message {Topic} Published. Took: {Round}ms", topic, timer.TotalMilliseconds().Round(3));
            }
            else
            {
                Log.Error("Message {Topic} publishing failed. Took: {Round}ms", topic, timer.TotalMilliseconds().Round(3));
            }
            return publishResult;
        }

        /// <summary>
        /// Stop
        /// </summary>
        public async Task StopAsync()
        {
            Log.Information("Disconnecting client {GetIId}", device.GetIId());
            // The stop flag is set before DisconnectAsync so the disconnect event that follows
            // does not release reconnectLock; clearing subscribed makes PublishMessageAsync stop
            // publishing at once.
            stop = true;
            subscribed = false;
            try
            {
                // The disconnected-state message goes first because PublishAsync needs a connected
                // client. An exception at any step skips the remaining steps and is only logged.
                await PublishDisconnectMessageAsync().ConfigureAwait(false);
                device.Close();
                await client.UnsubscribeAsync(SubscribeTopic).ConfigureAwait(false);
                await client.DisconnectAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("Exception {ExMessage}", ex.Message);
            }
        }

        /// <summary>
        /// Publish the disconnect message with retained
        /// </summary>
        private async Task PublishDisconnectMessageAsync()
        {
            // The true argument asks the device for its disconnected state, the same payload used
            // as the will; it is retained on DisconnectedTopic.
            var msgStr = device.GetConnectionStateMessage(true);
            await PublishAsync(DisconnectedTopic, Encoding.UTF8.GetBytes(msgStr), true).ConfigureAwait(false);
        }

        /// <summary>
        /// Change configuration of mqtt broker
        /// </summary>
        /// <param name="config">Configuration</param>
        public void ChangeConfig(MQTTConfiguration config)
        {
            // Per-publish values change at once; broker address, credentials and certificates
            // apply only at the next CreateClient.
            this.config = config;
        }

        /// <summary>
        /// Create client
        /// </summary>
        /// <returns>True if no exception</returns>
        public bool CreateClient(bool isDummy = false)
        {
            Log.Information("Creating client {GetIId} ...", device.GetIId());
            // The dummy path returns success without creating a client, so the client field keeps
            // its earlier value, possibly null.
            if (isDummy)
            {
                // Skip initial connection for dummy
                return true;   
            }
            IPAddress ip;

            // config.Address is a string, but could also be an IP.
            try
            {
                // The first IPv4 address of the DNS answer is used; an IP literal resolves to
                // itself. A host with no IPv4 address makes First throw, and the error is logged
                // and rethrown.
                ip = Dns.GetHostEntry(config.Address).AddressList.First(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            }
            catch (Exception e)
            {
                Log.Error(e, "Incorrect host address {ConfigAddress}:{ConfigPort}", config.Address, config.Port);
                throw;
            }
            
            try
            {
                // Cleared so the new client signals a reconnect when its connection drops.
                stop = false;
                client = mqttFactory.CreateMqttClient();


                // The will is retained on ConnectedTopic with the disconnected-state payload, so
                // if the connection is lost without a clean disconnect the broker replaces the
                // retained connected message with the disconnected state.
                var builder = new MqttClientOptionsBuilder()
                    .WithCredentials(config.Username, config.Password)
                    .WithClientId(device.GetIId())
                    .WithWillRetain(true)
                    .WithWillQualityOfServiceLevel(config.Qos)
                    .WithWillTopic(ConnectedTopic)
                    .WithWillPayload(device.GetConnectionStateMessage(true))
                    .WithCleanSession(CleanSession)
                    .WithKeepAlivePeriod(keepAliveTimeSpan)
                    .WithTcpServer(ip.ToString(), config.Port);

                // TLS is chosen when either certificate path is set; the CA certificate is always
                // loaded in that branch, so a client path without a CA path makes the load throw
                // and CreateClient returns false.
                if (string.IsNullOrEmpty(config.ClientCertificatePath) && string.IsNullOrEmpty(config.CaCertificatePath))
                {
                    mqttClientOptions = builder.Build();
                    Log.Information("Client {GetIId} not using TLS connection.", device.GetIId());
                }
                else
                {
                    // The password is optional; an empty one loads the file without a password.
                    var caCertificate =
                        string.IsNullOrEmpty(config.CaCertPassword) ? new X509Certificate2(config.CaCertificatePath) : new X509Certificate2(config.CaCertificatePath, config.CaCertPassword);
                    if (!string.IsNullOrEmpty(config.ClientCertificatePath))
                    {
                        var clientCertificate =
                            string.IsNullOrEmpty(config.ClientCertPassword) ? new X509Certificate2(config.ClientCertificatePath) : new X509Certificate2(config.ClientCertificatePath, config.ClientCertPassword);
                        // Mutual TLS 1.2: the provider gets both the client and the CA
                        // certificate, and the server certificate is judged by
                        // ClientRemoteCertificateValidationCallback.
                        builder = builder.WithTlsOptions(new MqttClientTlsOptions
                        {
                            UseTls = true,
                            SslProtocol = SslProtocols.Tls12,
                            ClientCertificatesProvider = new DefaultMqttCertificatesProvider(new List<X509Certificate>
                                    {clientCertificate, caCertificate}),
                            CertificateValidationHandler = ClientRemoteCertificateValidationCallback,
                        });
                        mqttClientOptions = builder.Build();
                    }
                    else
                    {
                        // Server-authenticated TLS 1.2 with only the CA certificate given to the
                        // provider.
                        builder = builder.WithTlsOptions(new MqttClientTlsOptions
                        {
                            UseTls = true,
                            SslProtocol = SslProtocols.Tls12,
                            ClientCertificatesProvider = new DefaultMqttCertificatesProvider(new List<X509Certificate> { caCertificate }),
                            CertificateValidationHandler = ClientRemoteCertificateValidationCallback,
                        });
                        mqttClientOptions = builder.Build();
                    }
                    Log.Information("Client {GetIId} is using TLS connection.", device.GetIId());
                }

                // Handlers are attached only after the options are built, so a failure above
                // returns false with no handlers on the new client.
                client.ApplicationMessageReceivedAsync += ClientMqttMsgPublishReceivedAsync;
                client.DisconnectedAsync += ClientConnClosed;
                client.ConnectedAsync += ClientConnOpenedAsync;
                client.ConnectingAsync += ClientConnectingAsync;

                Log.Information("Client {GetIId} created", device.GetIId());

                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to create MQTT client");
                return false;
            }
        }

        /// <summary>
        /// Makes the connection
        /// </summary>
        public async Task<bool> ConnectAsync()
        {
            if(client == null)
            {
                Log.Error("Client is null");
                return false;
            }
            // An already connected client returns true without connecting again.
            if (client.IsConnected) return true;
            if(device == null)
            {
                Log.Error("Device is null");
                return false;
            }
            Log.Information("Connecting client {GetIId} to {ConfigAddress}:{ConfigPort}",
                device.GetIId(), config.Address, config.Port);
            try
            {
                // A successful connect raises ConnectedAsync, whose handler subscribes and
                // announces the device.
                var connect = await client.ConnectAsync(mqttClientOptions).ConfigureAwait(false);

                if (connect.ResultCode != MqttClientConnectResultCode.Success)
                {
                    Log.Error("Can't connect client {GetIId} to MQTT server at {ConfigAddress}:{ConfigPort}; rc:{MqttClientConnectResultCode} reason: {ResultReasonString} ",
                        device.GetIId(), config.Address, config.Port, connect.ResultCode, connect.ReasonString);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Can't connect client {GetIId} to MQTT server at {ConfigAddress}:{ConfigPort}",
                    device.GetIId(), config.Address, config.Port);
                // After an exception the client is rebuilt so the next ConnectAsync uses a fresh
                // instance; a DNS error rethrown by CreateClient is swallowed here and the result
                // is still false.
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

        /// <summary>
        /// Subscribe for the messages
        /// </summary>
        internal async Task SubscribeAsync()
        {
            // Nothing happens when disconnected or already subscribed.
            if (!client.IsConnected || subscribed) return;
            var options = mqttFactory.CreateSubscribeOptionsBuilder()
                .WithTopicFilter(f =>
                {
                    f.WithTopic(SubscribeTopic);
                    f.WithQualityOfServiceLevel(config.Qos);
                })
                .Build();
            var result = await client.SubscribeAsync(options, CancellationToken.None).ConfigureAwait(false);      // Note: subscribing to the same topic again will result in duplicate callbacks.
            // The flag is set before the connected message is published so IsConnected is already
            // true for publishers.
            subscribed = true;
            Log.Debug("Subscribed to topic {S} with msg {ScPacketIdentifier}.", SubscribeTopic, result.PacketIdentifier);
            // The device is announced as connected only after it can receive requests on
            // SubscribeTopic.
            await SendConnectedMessage().ConfigureAwait(false);
        }

        /// <summary>
        /// Publish device connected message
        /// </summary>
        internal async Task SendConnectedMessage()
        {
            // The false argument gives the connected-state payload, retained on the same topic as
            // the will so it replaces any retained disconnected state.
            var result = await PublishAsync(ConnectedTopic, Encoding.UTF8.GetBytes(device.GetConnectionStateMessage(false)),
                true).ConfigureAwait(false);
            Log.Information("Publish device connected message {MqttClientPublishReasonCode} to the topic {S}.", result.ReasonCode,
                ConnectedTopic);
        }

        /// <summary>
        /// Check if connected
        /// </summary>
        public bool IsConnected()
        {
            // Requires both a transport connection and a completed subscription, so it stays false
            // between connect and the end of SubscribeAsync.
            return client.IsConnected && subscribed;
        }

        /// <summary>
        /// Publish message to topic
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="topic">String topic with formatting arguments</param>
        public Task PublishMessageAsync(Message msg, string topic, bool includeJsonInLog = false)
        {
            return PublishMessageAsync(msg, topic, JsonSerializerOptions, includeJsonInLog);
        }

        /// <summary>
        /// Publish message to topic
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="topic">String topic with formatting arguments</param>
        /// <param name="options"> Custom JsonSerializer Options</param>
        public async Task PublishMessageAsync(Message msg, string topic, JsonSerializerOptions options, bool includeJsonInLog = false)
        {
            // Messages are dropped without a log entry while IsConnected is false.
            if (!IsConnected()) return;
            try
            {
                // Serializing by runtime type writes the derived class's properties; the declared
                // base type Message has none of its own.
                var msgJson = JsonSerializer.Serialize(msg, msg.GetType(), options);
                // Sent without retain, so PublishDelay applies to every message published here.
                var result = await PublishAsync(topic, Encoding.UTF8.GetBytes(msgJson)).ConfigureAwait(false);
                if (result.IsSuccess)
                {
                    // The JSON body is added to the log line only when includeJsonInLog is true.
                    Log.Debug($"Message {result.PacketIdentifier}, published to {topic}{(includeJsonInLog? ": " + msgJson : "")}");
                }
                else
                {
                    Log.Error(
                        "Can't publish message {RcPacketIdentifier} to topic {Topic} with reason {MqttClientPublishReasonCode} {RcReasonString} ",
                        result.PacketIdentifier, topic, result.ReasonCode, result.ReasonString);
                }
            }
            catch (Exception e)
            {
                // Serialization and publish exceptions are logged and not rethrown to the caller.
                Log.Error(e, "Can't publish message");
            }
        }

        private Task ClientConnClosed(MqttClientDisconnectedEventArgs args)
        {
            Log.Information("Client {GetIId} disconnected because: {MqttClientDisconnectReason} [{ArgsReasonString}]",
                device.GetIId(), args.Reason, args.ReasonString);
            // The clean session means the subscription is gone, so SubscribeAsync must run again
            // after the next connect.
            subscribed = false;
            if (stop)
            {
                Log.Debug("Client is stopped and won't reconnect");
                return Task.CompletedTask;
            }

            Log.Debug($"Trying to connect after closed");
            // The reconnect itself is left to whoever waits on reconnectLock; this handler only
            // signals it.
            ReconnectSimulator();
            return Task.CompletedTask;
        }

        private async Task ClientConnOpenedAsync(MqttClientConnectedEventArgs args)
        {
            var status = args.ConnectResult.ResultCode;
            // A non-success result returns without subscribing, so IsConnected stays false.
            if (status != MqttClientConnectResultCode.Success)
            {
                Log.Error(
                    "Can't connect to a server {ConfigAddress}:{ConfigPort};  connectionCode:{MqttClientConnectResultCode} and status {ConnectResultReasonString} startup of {GetIId} failed",
                    config.Address, config.Port, status, args.ConnectResult.ReasonString, device.GetIId());
                return;
            }

            Log.Information("Client {GetIId} connected", device.GetIId());
            await SubscribeAsync().ConfigureAwait(false);
            Log.Information("Startup success {GetIId}", device.GetIId());

        }

        private async Task ClientConnectingAsync(MqttClientConnectingEventArgs args)
        {
            // Logs the connection attempt and nothing else.
            Log.Information("Client {GetIId} connecting", device.GetIId());

        }


        /// <summary>
        /// Process incoming request messages
        /// </summary>
        /// <param name="args">Message from the server</param>
        internal async Task ClientMqttMsgPublishReceivedAsync(MqttApplicationMessageReceivedEventArgs args)
        {
            Log.Information("Received message on topic {ApplicationMessageTopic}", args.ApplicationMessage.Topic);
            // MQTTnet 5 hands the payload over as a sequence: an empty one is logged and dropped.
            if(args.ApplicationMessage.Payload.IsEmpty)
            {
                Log.Error("Empty payload in received message from the topic {ApplicationMessageTopic}", args.ApplicationMessage.Topic);
                return;
            }
            // The work is started without awaiting so MQTTnet's receive handler returns at once;
            // exceptions thrown by the device handler are not observed here.
            Task.Run(async () => await device.HandleRequestMessage(args.ApplicationMessage.Payload.ToArray()).ConfigureAwait(false));
        }

        /// <summary>
        /// Certificate check callback. 
        /// </summary>
        private bool ClientRemoteCertificateValidationCallback(MqttClientCertificateValidationEventArgs args)
        {
       
            Log.Information("Start validating a remote certificate.");
            // With strict validation off, every server certificate is accepted after the log line.
            if (!strictValidation) return true;
            if (args.SslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            if ((args.SslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch)
                == SslPolicyErrors.RemoteCertificateNameMismatch)
            {
                string ipAddress = "CN=" + config.Address;
                if (args.Certificate.Subject.ToUpper().Split(',').Contains(ipAddress.ToUpper()) == false)
                {
                    Log.Error("Connection failed: remote certificate name mismatch");
                    return false;
                }
            }

            // Without a CA path no chain check is possible, so the certificate is rejected.
            if (string.IsNullOrEmpty(config.CaCertificatePath))
            {
                Log.Error("CA Certificate is not found");
                return false;
            }

            //issue-fix check the CA authority whose certificate date has expired.
            if ((args.SslPolicyErrors &
                 (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateChainErrors)) != 0)
            {
                // The chain is built against the configured CA added as an extra store, with
                // revocation not checked and an unknown root allowed. This lets a private CA that
                // is not in the system store complete the chain.
                var chain = new X509Chain();
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
                var customCaStore = string.IsNullOrEmpty(config.CaCertPassword) ? new X509Certificate2(config.CaCertificatePath) : new X509Certificate2(config.CaCertificatePath, config.CaCertPassword);
                chain.ChainPolicy.ExtraStore.Add(customCaStore);
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                bool isValid = chain.Build(new X509Certificate2(args.Certificate));
                if (isValid)
                {
                    // The chain is accepted only when its last element, the root, has the same
                    // thumbprint as the configured CA, so the server must chain to that exact CA.
                    var result = chain.ChainElements[chain.ChainElements.Count - 1].Certificate.Thumbprint == customCaStore.Thumbprint;
                    return result;
                }
            }
            Log.Information("Validation of a remote certificate failed.");
            // Reached by any error outside name mismatch and chain errors, or when the chain fails
            // to build.
            return false;
        }

        /// <summary>
        /// Hack
        /// </summary>
        private void ReconnectSimulator()
        {
            Log.Debug("ReconnectSimulator {ReconnectLockCurrentCount}", reconnectLock.CurrentCount);
            // Releasing only when the count is zero keeps the count from rising above one here, so
            // repeated disconnects wake a single waiter.
            if (reconnectLock.CurrentCount == 0)
            {
                Log.Debug("ReconnectSimulator again{ReconnectLockCurrentCount}", reconnectLock.CurrentCount);
                reconnectLock.Release();
            }
        }

        /// <summary>
        /// Disconnect simulator
        /// </summary>
        public async Task DisconnectSimulatorAsync()
        {
            // The flag stops overlapping calls. The finally clears it even when publishing or
            // disconnecting throws, and the exception still reaches the caller.
            if(!disconnecting)
            {
                try
                { 
                    disconnecting = true;
                    await PublishDisconnectMessageAsync().ConfigureAwait(false);
                    // The stop flag is left unchanged, so unless StopAsync ran earlier this
                    // disconnect makes ClientConnClosed release reconnectLock.
                    await client.DisconnectAsync().ConfigureAwait(false);
                }
                finally
                {
                    disconnecting = false;
                    Log.Debug("DisconnectSimulatorAsync completed; reset disconnecting to false.");
                }
            }
            else
            {
                Log.Debug("DisconnectSimulatorAsync called but already disconnecting; skipping.");
            }
        }


    }

}
