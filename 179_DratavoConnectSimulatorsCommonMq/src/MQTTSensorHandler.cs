/*
 * Connects one simulated device to an MQTT broker, publishes its messages and its connection
 * state, and passes incoming request payloads back to the device. Start resolves the broker host
 * and builds the client and options, over plain TCP or TLS; ConnectAsync then opens the session,
 * and the Connected event subscribes and announces the device as connected. A disconnect not
 * caused by StopAsync releases the shared reconnectLock semaphore so that reconnection can happen
 * elsewhere. StopAsync sets the stop flag before disconnecting so that this release is skipped.
 * The subscribed flag gates IsConnected, so JSON publishing only happens once the session is fully
 * up.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Buffers;
using MQTTnet;
using MQTTnet.Packets;
using Serilog;
using Dratavo.Connect.Common.Extensions;

namespace Dratavo.Connect.Simulators.Common.Mqtt
{
    public class MQTTSensorHandler
    {
        /// <summary>
        /// The logger is tagged with the declaring type, so each entry carries this class as its
        /// source context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Shared by every instance for JSON payloads: null members are left out, public fields are
        /// serialized as well as properties, and the output is indented.
        /// </summary>
        private static JsonSerializerOptions JsonSerializerOptions = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            IncludeFields = true,
            WriteIndented = true
        };

        private MqttClientFactory mqttFactory = new MqttClientFactory();

        /// <summary>
        /// Index status - 1 gives the text for refusal codes 1 to 5 in GetConnectErrorMsg.
        /// </summary>
        private static readonly string[] ConnectionErrors = new[]
        {
            "Unacceptable protocol version",
            "Identifier rejected",
            "Server unavailable",
            "Bad user name or password",
            "Not authorized"
        };

        private const bool CleanSession = true;
        private string ConnectedTopic;
        private string DisconnectedTopic;
        private string SubscribeTopic;
        private MQTTSimulator device;
        public MQTTConfiguration config;
        private IMqttClient client;
        private MqttClientOptions mqttClientOptions;
        /// <summary>
        /// Set by StopAsync so that ClientConnClosed does not signal a reconnect after an intended
        /// shutdown; CreateClient clears it.
        /// </summary>
        private bool stop = false;
        /// <summary>
        /// True only after SubscribeAsync has run on the current connection; it is cleared on every
        /// disconnect so that a reconnect subscribes again.
        /// </summary>
        private bool subscribed = false;
        private int attempts = 0;
        /// <summary>
        /// When false, ClientRemoteCertificateValidationCallback accepts any broker certificate.
        /// </summary>
        private bool strictValidation;
        /// <summary>
        /// Supplied by the caller and possibly shared; this class only releases it, from
        /// ReconnectSimulator.
        /// </summary>
        private SemaphoreSlim reconnectLock;
        private TimeSpan keepAliveTimeSpan;
        /// <summary>
        /// True only while DisconnectSimulatorAsync is awaiting its publish and disconnect.
        /// </summary>
        private bool disconnecting;

        public MQTTSensorHandler(MQTTSimulator device, MQTTConfiguration config, string connectedTopic,
            string disconnectedTopic, string subscribeTopic, SemaphoreSlim reconnectLock, bool strictValidation = true)
        {
            this.device = device;
            this.config = config;
            this.ConnectedTopic = connectedTopic;
            this.DisconnectedTopic = disconnectedTopic;
            this.SubscribeTopic = subscribeTopic;
            this.strictValidation = strictValidation;
            this.reconnectLock = reconnectLock;
            subscribed = false;
            // The keep-alive is read once here, so a later ChangeConfig does not change it.
            keepAliveTimeSpan = this.config.KeepAlive;
        }

        public bool IsDisconnecting()
        {
            return disconnecting;
        }

        /// <summary>
        /// For example, status 4 gives "Connection Refused, Bad user name or password", while 0 or
        /// 6 gives just "Connection Refused".
        /// </summary>
        private static string GetConnectErrorMsg(byte status)
        {
            var defaultDesc = "Connection Refused";
            if (status >= 1 && status <= ConnectionErrors.Length)
                return defaultDesc + ", " + ConnectionErrors[status - 1];
            else return defaultDesc;
        }

        public bool Start()
        {
            Log.Information("Starting {DeviceDeviceId}.", device.deviceId);
            // Start only builds the client and does not connect. A failed host lookup is rethrown
            // by CreateClient instead of producing false.
            if (!CreateClient())
            {
                Log.Error("Can't create MQTT client; startup of {DeviceDeviceId} failed", device.deviceId);
                return false;
            }
            return true;
        }

        internal async Task<MqttClientPublishResult> PublishAsync(string topic, byte[] value, bool retain = false)
        {
            // Returns null instead of throwing, so callers that read the result must handle null.
            if (!client.IsConnected)
            {
                Log.Error("Publishing failed as client is disconnected");
                return null;
            }
            
            var message = new MqttApplicationMessageBuilder()
                .WithTopic(topic).
                WithPayload(value)
                .WithQualityOfServiceLevel(config.Qos)
                .WithRetainFlag(retain)
                .Build();
            
            
            // Only non-retained data messages wait for PublishDelay; retained connection-state
            // messages are sent at once.
            if (!retain)
            {
                await Task.Delay(config.PublishDelay).ConfigureAwait(false);
            }
            var sw = Stopwatch.StartNew();
            var result = await client.PublishAsync(message).ConfigureAwait(false);
            sw.Stop();
            if (result.IsSuccess)
                Log.Debug("Message {Topic} Published. Took: {Round}ms", topic, sw.TotalMilliseconds().Round(3));
            else
                Log.Error("Message {Topic} publishing failed. Took: {Round}ms", topic, sw.TotalMilliseconds().Round(3));
            return result;
        }

        public async Task StopAsync()
        {
            Log.Information("Disconnecting client {DeviceDeviceId}", device.deviceId);
            // This must be set before DisconnectAsync, because the Disconnected event handler
            // reads it to decide whether to signal a reconnect.
            stop = true;
            subscribed = false;
            try
            {
                // The disconnected-state message is published first, while the client is still
                // connected. The device is closed next, then the subscription is removed and the
                // client disconnects. An exception at any step is logged, and the steps after it
                // are skipped.
                await PublishDisconnectMessageAsync().ConfigureAwait(false);
                device.Close();
                await client.UnsubscribeAsync(SubscribeTopic).ConfigureAwait(false);
                await client.DisconnectAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error("Exception {ExMessage}", e.Message);
            }
        }

        private async Task PublishDisconnectMessageAsync()
        {
            // Passing true gives the same state payload that CreateClient registers as the will
            // message.
            var msg = device.GetConnectionStateMessage(true);
            await PublishAsync(DisconnectedTopic, Encoding.UTF8.GetBytes(msg), true).ConfigureAwait(false);
        }

        /// <summary>
        /// Only the config reference is replaced; the already built mqttClientOptions keep the old
        /// broker settings until CreateClient runs again.
        /// </summary>
        public void ChangeConfig(MQTTConfiguration config)
        {
            this.config = config;
        }

        public bool CreateClient( bool isDummy = false)
        {
            Log.Information("Creating client {DeviceDeviceId} ...", device.deviceId);
            // A dummy call returns before any client or options are built.
            if (isDummy)
                return true;
            IPAddress ipAddress;
            try
            {
                // The first IPv4 address of the host is used. First throws when there is none, and
                // that exception is logged and rethrown.
                ipAddress = Dns.GetHostEntry(config.Address).AddressList.First(x => x.AddressFamily == AddressFamily.InterNetwork);
            }
            catch (Exception e)
            {
                Log.Error(e, "Incorrect host address {ConfigAddress}:{ConfigPort}", config.Address, config.Port);
                throw;
            }

            try
            {
                stop = false;
                client = mqttFactory.CreateMqttClient();

                // The retained will message goes to ConnectedTopic with the disconnected state, so
                // the broker announces the device as gone if the connection drops without a clean
                // disconnect.
                MqttClientOptionsBuilder builder = new MqttClientOptionsBuilder()
                    .WithCredentials(config.Username, config.Password)
                    .WithClientId(device.deviceId)
                    .WithWillRetain()
                    .WithWillQualityOfServiceLevel(config.Qos)
                    .WithWillTopic(ConnectedTopic)
                    .WithWillPayload(device.GetConnectionStateMessage(true))
                    .WithCleanSession()
                    .WithKeepAlivePeriod(keepAliveTimeSpan)
                    .WithTcpServer(ipAddress.ToString(), config.Port);

                // TLS is used when either certificate path is set; plain TCP is used only when
                // both are empty.
                if (string.IsNullOrEmpty(config.ClientCertificatePath) && string.IsNullOrEmpty(config.CaCertificatePath))
                {
                    mqttClientOptions = builder.Build();
                    Log.Information("Client {DeviceDeviceId} not using TLS connection.", device.deviceId);

                }
                else
                {
                    // In TLS mode the CA certificate is always loaded, with a password only when
                    // one is configured. If loading fails, the catch below returns false.
                    var CaCert = string.IsNullOrEmpty(config.CaCertPassword)
                        ? new X509Certificate2(config.CaCertificatePath)
                        : new X509Certificate2(config.CaCertificatePath, config.CaCertPassword);
                    if (!string.IsNullOrEmpty(config.ClientCertificatePath))
                    {
                        var ClientCert = string.IsNullOrEmpty(config.ClientCertPassword)
                            ? new X509Certificate2(config.ClientCertificatePath)
                            : new X509Certificate2(config.ClientCertificatePath, config.ClientCertPassword);

                        // The client certificate is listed before the CA certificate, and both are
                        // passed through the certificates provider. The broker's certificate is
                        // checked by ClientRemoteCertificateValidationCallback.
                        builder = builder.WithTlsOptions(new MqttClientTlsOptions
                            {
                                UseTls = true,
                                SslProtocol = SslProtocols.Tls12,
                                ClientCertificatesProvider = new DefaultMqttCertificatesProvider(new List<X509Certificate>() { ClientCert, CaCert }),
                                CertificateValidationHandler = ClientRemoteCertificateValidationCallback,
                            });

                        mqttClientOptions = builder.Build();
                    }
                    else
                    {
                        builder = builder.WithTlsOptions(new MqttClientTlsOptions
                        {
                            UseTls = true,
                            SslProtocol = SslProtocols.Tls12,
                            ClientCertificatesProvider = new DefaultMqttCertificatesProvider(new List<X509Certificate>() { CaCert }),
                            CertificateValidationHandler = ClientRemoteCertificateValidationCallback,
                        });
                        mqttClientOptions = builder.Build();
                    }
                    Log.Information("Client {DeviceDeviceId} is using TLS connection.", device.deviceId);
                }

                // The handlers are attached to each newly created client, so a client rebuilt
                // after a failed connect gets them too.
                client.ApplicationMessageReceivedAsync += ClientMqttMsgPublishReceivedAsync;
                client.DisconnectedAsync += ClientConnClosed;
                client.ConnectedAsync += ClientConnOpenedAsync;
                client.ConnectingAsync += ClientConnectingAsync;
                Log.Information("Client {DeviceDeviceId} created", device.deviceId);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to create MQTT client");
                return false;
            }
        }

        public async Task<bool> ConnectAsync()
        {
            if (client == null)
            {
                Log.Error("Client is null");
                return false;
            }

            // A connected client returns true without reconnecting, so calling this again is
            // harmless.
            if (client.IsConnected)
                return true;

            if (device == null)
            {
                Log.Error("Device is null");
                return false;
            }

            Log.Information("Connecting client {DeviceDeviceId} to {ConfigAddress}:{ConfigPort}", device.deviceId,
                config.Address, config.Port);
            try
            {
                // If the broker answers with a failure result instead of throwing, the existing
                // client is kept and false is returned.
                var rc = await client.ConnectAsync(mqttClientOptions).ConfigureAwait(false);
                
                if (rc.ResultCode == MqttClientConnectResultCode.Success)
                    return true;
                Log.Error(
                    "Can't connect client {DeviceDeviceId} to MQTT server at {ConfigAddress}:{ConfigPort}; rc:{MqttClientConnectResultCode} reason: {ResultReasonString} ", device.deviceId
                    , config.Address, config.Port, rc.ResultCode, rc.ReasonString);
                
                return false;
            }
            catch (Exception e)
            {

                Log.Error(e, "Can't connect client {DeviceDeviceId} to MQTT server at {ConfigAddress}:{ConfigPort}", device.deviceId,
                    config.Address, config.Port);
                try
                {
                    // After an exception the client and options are rebuilt so that the next
                    // attempt starts fresh. A DNS failure rethrown by CreateClient is swallowed
                    // here.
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
            // The subscribed flag keeps a second Connected event or a repeated call from
            // subscribing and announcing twice.
            if (!client.IsConnected || subscribed)
                return;

            var options = mqttFactory.CreateSubscribeOptionsBuilder()
                .WithTopicFilter(f =>
                {
                    f.WithTopic(SubscribeTopic);
                    f.WithQualityOfServiceLevel(config.Qos);
                })
                .Build();
            var result = await client.SubscribeAsync(options).ConfigureAwait(false);
            // Set without checking the per-topic result codes in result.
            subscribed = true;
            Log.Debug("Subscribed to topic {S} with msg {ScPacketIdentifier}.", SubscribeTopic, result.PacketIdentifier);
            // The connected state is announced only after the subscription is in place, so the
            // device can receive requests by then.
            await SendConnectedMessage().ConfigureAwait(false);
        }

        internal async Task SendConnectedMessage()
        {
            var msg = device.GetConnectionStateMessage(false);
            var rc = await PublishAsync(ConnectedTopic,
                    Encoding.UTF8.GetBytes(msg), true)
                .ConfigureAwait(false);
            Log.Debug("Publish device connected message {MqttClientPublishReasonCode} to the topic {S}.", rc.ReasonCode, ConnectedTopic);
        }

        public bool IsConnected()
        {
            // Both checks are needed: a transport connection without a subscription still counts
            // as not connected.
            return client.IsConnected && subscribed;
        }

        public Task PublishMessageAsync(Message msg, string topic, bool includeJsonInLog = false)
        {
            return PublishMessageAsync(msg, topic, JsonSerializerOptions, includeJsonInLog);
        }

        public async Task PublishMessageAsync(Message msg, string topic, JsonSerializerOptions options,
            bool includeJsonInLog = false)
        {
            // While not connected and subscribed, messages are dropped silently and not queued.
            if (!IsConnected())
                return;
            var msgJson = "";
            try
            {
                // Serializing with the runtime type includes members of derived message classes
                // that the declared type Message would omit.
                msgJson = JsonSerializer.Serialize(msg, msg.GetType(), options);
                
                // Publish failures and exceptions are logged and never reach the caller.
                var rc = await PublishAsync(topic, Encoding.UTF8.GetBytes(msgJson), false).ConfigureAwait(false);
                var packetIdentifier = rc.PacketIdentifier;
                if (rc.IsSuccess)
                    Log.Debug($"Message {packetIdentifier}, published to {topic}" + (includeJsonInLog
                        ? ": " + msgJson
                        : ""));
                else
                    Log.Error(
                        "Can't publish message {RcPacketIdentifier} to topic {Topic} with reason {MqttClientPublishReasonCode} {RcReasonString} ", packetIdentifier, topic,
                        rc.ReasonCode, rc.ReasonString);
            }
            catch (Exception e)
            {
                Log.Error(e, "Can't publish message");
            }
        }

        private Task ClientConnClosed(MqttClientDisconnectedEventArgs args)
        {
            Log.Information("Client {DeviceDeviceId} disconnected because: {MqttClientDisconnectReason} [{ArgsReasonString}]", device.deviceId, args.Reason, args.ReasonString);
            // Cleared on every disconnect so that the next Connected event subscribes again.
            subscribed = false;
            //if (disconnecting has been initiated by client.Disconnected, no need to handle reconnection
            if (stop)
            {
                Log.Debug("Client is stopped and won't reconnect");
                return Task.CompletedTask;
            }

            Log.Debug("Trying to connect after closed");
            // The reconnect is only signalled through the semaphore; this handler does not
            // reconnect the client itself.
            ReconnectSimulator();
            return Task.CompletedTask;
        }


        private async Task ClientConnOpenedAsync(MqttClientConnectedEventArgs args)
        {
            var rc = args.ConnectResult.ResultCode;
            // On a failed result nothing is subscribed, so IsConnected stays false.
            if (rc == MqttClientConnectResultCode.Success)
                Log.Information("Client {DeviceDeviceId} connected", device.deviceId);
            else
            {
                Log.Error(
                    "Can't connect to a server {ConfigAddress}:{ConfigPort};  connectionCode:{MqttClientConnectResultCode} and status {ConnectResultReasonString} startup of {DeviceDeviceId} failed",
                    config.Address, config.Port, rc, args.ConnectResult.ReasonString,device.deviceId);
                return;
            }
            // SubscribeAsync also publishes the connected-state message.
            await SubscribeAsync().ConfigureAwait(false);
            Log.Information("Startup success {DeviceDeviceId}",device.deviceId);
        }

        private async Task ClientConnectingAsync(MqttClientConnectingEventArgs args)
        {
            Log.Information("Client {DeviceDeviceId} connecting",device.deviceId);
        }


        internal async Task ClientMqttMsgPublishReceivedAsync(MqttApplicationMessageReceivedEventArgs args)
        {

            Log.Debug("Received message on topic {ApplicationMessageTopic}", args.ApplicationMessage.Topic);
            // An empty payload is logged and never reaches the device.
            if (args.ApplicationMessage.Payload.IsEmpty)
            {
                Log.Error("Empty payload in received message from the topic {ApplicationMessageTopic}", args.ApplicationMessage.Topic);
                return;
            }

            // The payload is copied into a new array and handed to the device on a pool thread;
            // this handler returns without waiting for the request to be processed.
            Task.Run(async () =>
            {
                await device.HandleRequestMessage(args.ApplicationMessage.Payload.ToArray()).ConfigureAwait(false);
            });
        }
     
       
        
        
        
        /// <summary>
        /// Any certificate is accepted when validation is not strict or when there are no policy
        /// errors. Otherwise a name mismatch must be offset by a matching CN, a CA path must be
        /// configured, and name or chain errors must be resolved by building a chain against that
        /// CA.
        /// </summary>
        private bool ClientRemoteCertificateValidationCallback(MqttClientCertificateValidationEventArgs args)
        {
            Log.Information("Start validating a remote certificate.");
            if (!strictValidation)
                return true;
            if (args.SslPolicyErrors == SslPolicyErrors.None)
                return true;

            if ((args.SslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) ==
                SslPolicyErrors.RemoteCertificateNameMismatch)
            {
                var name = "CN=" + config.Address;
                // For example, with Address "broker.local" and subject "CN=broker.local, O=X", the
                // split gives "CN=BROKER.LOCAL" and " O=X", and the first part matches. Any
                // component after the first keeps its leading space.
                var certName = args.Certificate.Subject.ToUpper().Split(',').Contains(name.ToUpper());
                if (!certName)
                {
                    Log.Error("Connection failed: remote certificate name mismatch");
                    return false;
                }
            }

            if (string.IsNullOrEmpty(config.CaCertificatePath))
            {
                Log.Error("CA Certificate is not found");
                return false;
            }

            // Errors other than name mismatch or chain errors, such as a missing certificate, skip
            // this block and fail below.
            if ((args.SslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateChainErrors)) != 0)
            {
                // Revocation is not checked. AllowUnknownCertificateAuthority lets a chain to the
                // configured CA build even though that CA is not in the system trust store.
                var chain = new X509Chain()
                {
                    ChainPolicy =
                    {
                        RevocationMode = X509RevocationMode.NoCheck,
                        RevocationFlag = X509RevocationFlag.ExcludeRoot,
                    }
                };
                var CA = string.IsNullOrEmpty(config.CaCertPassword)
                    ? new X509Certificate2(config.CaCertificatePath)
                    : new X509Certificate2(config.CaCertificatePath, config.CaCertPassword);
                chain.ChainPolicy.ExtraStore.Add(CA);
                
                var cert = new X509Certificate2(args.Certificate);
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                if (chain.Build(cert))
                    return chain.ChainElements[^1].Certificate.Thumbprint == CA.Thumbprint;
            }

            Log.Information("Validation of a remote certificate failed.");
            return false;
        }

        private void ReconnectSimulator()
        {
            Log.Debug("ReconnectSimulator {ReconnectLockCurrentCount}", reconnectLock.CurrentCount);
            // The release happens only when the count is zero, so several disconnects in a row do
            // not stack extra releases.
            if (reconnectLock.CurrentCount == 0)
            {
                Log.Debug("ReconnectSimulator again{ReconnectLockCurrentCount}", reconnectLock.CurrentCount);
                reconnectLock.Release();
            }
        }

        /// <summary>
        /// Unlike StopAsync, this leaves stop false, so the Disconnected event that follows still
        /// signals a reconnect through ReconnectSimulator.
        /// </summary>
        public async Task DisconnectSimulatorAsync()
        {
            disconnecting = true;
         
            // The disconnected state is published while still connected, and the client
            // disconnects afterwards.
            await PublishDisconnectMessageAsync().ConfigureAwait(false);
            await client.DisconnectAsync().ConfigureAwait(false);
            disconnecting = false;
        }
    }
}
