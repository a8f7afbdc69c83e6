/*
 * Wraps one MQTTnet client for a single simulated device. Start calls CreateClient, which resolves
 * the broker to an IPv4 address and builds options with a retained last-will on the connected
 * topic and optional TLS. It also wires the connection event handlers; ConnectAsync then opens the
 * session. After a successful connect the handler subscribes to the request topic, publishes a
 * retained connected-state message, and passes incoming payloads to the device on a background
 * task. When the link drops and stop is not set, it releases the shared reconnect semaphore;
 * StopAsync and DisconnectSimulatorAsync publish a retained disconnected-state message before
 * closing.
 */
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Protocol;
using System.Text;
using System.Text.Json;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using Dratavo.IoT.Common.Extensions;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using System.Diagnostics;
using System.Text.Json.Serialization;
using log4net;

namespace Dratavo.IoT.Simulators.Common.MQTT;

public class MQTTHandler
{
    /// <summary>
    /// Passed to WithCleanSession, so the broker keeps no session between connects; the request
    /// subscription is made again on each connect through the subscribed flag.
    /// </summary>
    private const bool CleanSession = true;

    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Used by the two-argument PublishMessageAsync: null properties are left out, public fields
    /// are written, and the output is indented.
    /// </summary>
    private static JsonSerializerOptions JsonSerializerOptions = new JsonSerializerOptions
    { 
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        IncludeFields = true,
        WriteIndented = true,
    };

    private string ConnectedTopic;
    private string DisconnectedTopic;
    private string SubscribeTopic;
    private IMqttSimulator device;
    private MqttFactory mqttFactory = new();
    public MQTTConfiguration config;
    private IMqttClient client;
    private MqttClientOptions mqttClientOptions;
    /// <summary>
    /// Set by StopAsync and cleared by CreateClient; while true, ClientConnClosed does not signal a
    /// reconnect.
    /// </summary>
    private bool stop;
    /// <summary>
    /// True once a subscription has been made; cleared on disconnect and on stop, so the next
    /// connect subscribes again and IsConnected reports false in between.
    /// </summary>
    private bool subscribed;
    private int attempts;
    /// <summary>
    /// When false, the certificate callback accepts any server certificate without further checks.
    /// </summary>
    private bool strictValidation;
    /// <summary>
    /// Supplied by the caller; in this class it is only released, by ReconnectSimulator.
    /// </summary>
    SemaphoreSlim reconnectLock;

    /// <summary>
    /// Copied from config in the constructor, so a later ChangeConfig does not alter the keep-alive
    /// that CreateClient uses.
    /// </summary>
    TimeSpan keepAliveTimeSpan;
    /// <summary>
    /// Guards DisconnectSimulatorAsync against overlapping calls; true only while one is running.
    /// </summary>
    private bool disconnecting;
    /// <summary>
    /// Indexed by the MQTT 3.1 CONNACK return code minus one.
    /// </summary>
    private static readonly string[] ConnectionErrors = {
      "Unacceptable protocol version",
      "Identifier rejected",
      "Server unavailable",
      "Bad user name or password",
      "Not authorized"
    };

    /// <summary>
    /// Stores the collaborators but creates no client; Start or CreateClient must run before
    /// PublishAsync or SubscribeAsync use client, and ConnectAsync returns false while it is null.
    /// </summary>
    public MQTTHandler(IMqttSimulator device, MQTTConfiguration config, string connectedTopic, string disconnectedTopic, string subscribeTopic, SemaphoreSlim reconnectLock, bool strictValidation = true)
    {
        this.device = device;
        this.config = config;
        ConnectedTopic = connectedTopic;
        DisconnectedTopic = disconnectedTopic;
        SubscribeTopic = subscribeTopic;
        this.strictValidation = strictValidation;
        this.reconnectLock = reconnectLock;
        this.subscribed = false;
        this.keepAliveTimeSpan = this.config.KeepAlive;

    }

    public bool IsDisconnecting()
    {
        return this.disconnecting;
    }

    /// <summary>
    /// Maps an MQTT 3.1 CONNACK code to text; for example status 4 reads ConnectionErrors[3] and
    /// gives "Connection Refused, Bad user name or password".
    /// </summary>
    static string GetConnectErrorMsg(byte status)
    {
        var msg = "Connection Refused";
        // Status values outside 1 to the array length fall back to the bare "Connection Refused".
        return status >= 1 && status <= ConnectionErrors.Length ? msg + ", " + ConnectionErrors[status - 1] : msg;
    }

    /// <summary>
    /// Does not connect. Returns false only when CreateClient returns false; an unresolvable host
    /// makes CreateClient rethrow, and that exception escapes Start.
    /// </summary>
    public bool Start()
    {
        Log.Info($"Starting {device.GetIId()}.");
        var created = this.CreateClient();
        if (!created) {
            Log.Error($"Can't create MQTT client; startup of {device.GetIId()} failed");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns null rather than throwing when the client is not connected, so callers that read the
    /// result must allow for null.
    /// </summary>
    internal async Task<MqttClientPublishResult> PublishAsync(string topic, byte[] value, bool retain = false)
    {
        if (!client.IsConnected)
        {
            Log.Error("Publishing failed as client is disconnected");
            return null;
        }
        var message = new MqttApplicationMessageBuilder()
            .WithTopic(topic)
            .WithPayload(value)
            .WithQualityOfServiceLevel(this.config.Qos)
            .WithRetainFlag(retain)
            .Build();

        // Only non-retained publishes wait PublishDelay milliseconds; with PublishDelay 500 each
        // regular message waits half a second, while retained connection-state messages go out at
        // once.
        if (!retain) {
            await Task.Delay(this.config.PublishDelay).ConfigureAwait(false);
        }
        // Times only the broker round trip, not the delay above.
        var sw = Stopwatch.StartNew();
        var res = await client.PublishAsync(message).ConfigureAwait(false);
        sw.Stop();
        if (res.IsSuccess) {
            Log.Debug($"Message {topic} Published. Took: {sw.TotalMilliseconds().Round(3)}ms");
        } else {
            Log.Error($"Message {topic} publishing failed. Took: {sw.TotalMilliseconds().Round(3)}ms");
        }
        return res;
    }
    /// <summary>
    /// Sets stop first so the disconnect event raised by DisconnectAsync does not signal a
    /// reconnect. The disconnected-state message is published while still connected, since
    /// PublishAsync sends nothing afterwards; then the device is closed, the topic unsubscribed and
    /// the client disconnected. Any exception ends the sequence and is only logged.
    /// </summary>
    public async Task StopAsync()
    {
        Log.Info("Disconnecting client " + device.GetIId());
        this.stop = true;
        this.subscribed = false;
        try {
            await PublishDisconnectMessageAsync().ConfigureAwait(false);
            this.device.Close();
            await this.client.UnsubscribeAsync(this.SubscribeTopic).ConfigureAwait(false);
            await this.client.DisconnectAsync().ConfigureAwait(false);
        } catch (Exception ex) {
            Log.Error($"Exception " + ex.Message);
        }
    }

    /// <summary>
    /// Publishes the isLwt form of the device state, retained on DisconnectedTopic, so the broker
    /// keeps it as the latest message on that topic.
    /// </summary>
    private async Task PublishDisconnectMessageAsync()
    {
        string dissConnectedMsg = device.GetConnectionStateMessage(true);
        await PublishAsync(DisconnectedTopic, Encoding.UTF8.GetBytes(dissConnectedMsg) , true).ConfigureAwait(false);
    }

    /// <summary>
    /// Later reads of config (publish QoS and delay, subscribe QoS, certificate checks) see the new
    /// values; the built client options change only when CreateClient runs again, and
    /// keepAliveTimeSpan is not updated.
    /// </summary>
    public void ChangeConfig(MQTTConfiguration config)
    {
        this.config = config;
    }

    /// <summary>
    /// With isDummy true it returns true without touching client. Otherwise each call replaces
    /// client with a new instance and builds options in one of three shapes: no TLS when both
    /// certificate paths are empty, TLS with client and CA certificates, or TLS with the CA
    /// certificate only. Option or certificate errors return false, but a failed host lookup is
    /// rethrown.
    /// </summary>
    public bool CreateClient(bool isDummy = false)
    {
        Log.Info($"Creating client {device.GetIId()} ...");
        if (isDummy)
        {
            return true;
        }
        IPAddress ipAddress;
        try
        {
            // Takes the first IPv4 address; a host with no IPv4 address makes First throw, which
            // is logged and rethrown.
            ipAddress = Dns.GetHostEntry(config.Address).AddressList.First(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
        } catch (Exception e) {
            Log.Error($"Incorrect host address {config.Address}:{config.Port}: {e}");
            // without ip address client can't be created
            throw;
        }
        
        try
        {
            // Cleared here so a client recreated after StopAsync will again signal a reconnect on
            // disconnect.
            this.stop = false;
            // https://github.com/dotnet/MQTTnet/blob/master/MQTTnet.Samples/Client/Client_Connection_Tests.cs
            client = mqttFactory.CreateMqttClient();
            // The will payload is the isLwt state message, retained on ConnectedTopic, which the
            // broker publishes if the connection is lost without a normal disconnect.
            MqttClientOptionsBuilder mqttClientOptionsBuilder = new MqttClientOptionsBuilder()
                        .WithCredentials(config.Username, config.Password)
                        .WithClientId(device.GetIId())
                        .WithWillRetain(true)
                        .WithWillQualityOfServiceLevel(config.Qos)
                        .WithWillTopic(ConnectedTopic)
                        .WithWillPayload(device.GetConnectionStateMessage(true))
                        .WithCleanSession(CleanSession)
                        .WithKeepAlivePeriod(this.keepAliveTimeSpan)
                        .WithTcpServer(ipAddress.ToString(), config.Port);

            // TLS is enabled when either certificate path is set.
            if (string.IsNullOrEmpty(config.ClientCertificatePath) && string.IsNullOrEmpty(config.CaCertificatePath))
            {
                this.mqttClientOptions = mqttClientOptionsBuilder.Build();
                Log.Info("Client " + device.GetIId() + " not using TLS connection.");
            }
            else
            {
                // The password overload is used only when a password is configured.
                var caCert = string.IsNullOrEmpty(config.CaCertPassword) ? new X509Certificate2(config.CaCertificatePath) :
                    new X509Certificate2(config.CaCertificatePath, config.CaCertPassword);

                if (!string.IsNullOrEmpty(config.ClientCertificatePath))
                {
                    var clientCert = string.IsNullOrEmpty(config.ClientCertPassword) ? new X509Certificate2(config.ClientCertificatePath) :
                    new X509Certificate2(config.ClientCertificatePath, config.ClientCertPassword);

                    // Offers both certificates, restricts the protocol to TLS 1.2 and routes
                    // server validation through ClientRemoteCertificateValidationCallback.
                    mqttClientOptionsBuilder = mqttClientOptionsBuilder.WithTls(
                    new MqttClientOptionsBuilderTlsParameters
                    {
                        UseTls = true,
                        SslProtocol = SslProtocols.Tls12,
                        Certificates = new List<X509Certificate> { clientCert, caCert },
                        CertificateValidationHandler = ClientRemoteCertificateValidationCallback
                    });
                    this.mqttClientOptions = mqttClientOptionsBuilder.Build();
                }
                else
                {
                    mqttClientOptionsBuilder = mqttClientOptionsBuilder.WithTls(
                    new MqttClientOptionsBuilderTlsParameters
                    {
                        UseTls = true,
                        SslProtocol = SslProtocols.Tls12,
                        Certificates = new List<X509Certificate> { caCert },
                        CertificateValidationHandler = ClientRemoteCertificateValidationCallback
                    });
                    this.mqttClientOptions = mqttClientOptionsBuilder.Build();
                }

                Log.Info("Client " + device.GetIId()+ " is using TLS connection.");
            }

            // These handlers drive subscribe-on-connect, request handling and reconnect
            // signalling; they are attached to each newly created client.
            client.ApplicationMessageReceivedAsync += this.ClientMqttMsgPublishReceivedAsync;
            client.DisconnectedAsync += this.ClientConnClosed;
            client.ConnectedAsync += this.ClientConnOpenedAsync;
            client.ConnectingAsync += this.ClientConnectingAsync;

            Log.Info("Client " + device.GetIId() + " created");
            return true;

        } catch (Exception ex) {
            Log.Error($"{ex}");
        }
        return false;
    }

    /// <summary>
    /// Returns true at once when already connected; otherwise connects with the options
    /// CreateClient built. Subscribing and the connected-state message follow in
    /// ClientConnOpenedAsync, not here. A non-success result code returns false; an exception also
    /// recreates the client before returning false.
    /// </summary>
    public async Task<bool> ConnectAsync()
    {

        if (this.client == null)
        {
            Log.Error("Client is null");
            return false;
        }
        if (this.client.IsConnected)
        {
            return true;
        }

        if (this.device == null)
        {
            Log.Error("Device is null");
            return false;
        }

        Log.Info($"Connecting client {this.device.GetIId()} to {this.config.Address}:{this.config.Port}");
        try {
            var cr = await this.client.ConnectAsync(this.mqttClientOptions).ConfigureAwait(false);

            if (cr.ResultCode == MqttClientConnectResultCode.Success)
            {
                return true;
            }

            Log.Error($"Can't connect client {this.device.GetIId()} to MQTT server at {this.config.Address}:{this.config.Port}; rc:{cr.ResultCode} reason: {cr.ReasonString} ");
            return false;
        } catch (Exception ex) {
            Log.Error($"Can't connect client {this.device.GetIId()} to MQTT server at {this.config.Address}:{this.config.Port};  {ex}");
            try {
                // Rebuilds the client so a later ConnectAsync does not reuse the instance that
                // threw.
                this.CreateClient(false);
            } catch (Exception) {
                // CreateClient has already logged the error.
            }
            return false;
        }

    }

    /// <summary>
    /// Does nothing when disconnected or already subscribed, so repeated connect events subscribe
    /// once per session. After subscribing with config.Qos it publishes the connected-state
    /// message, so that message goes out only once requests can be received.
    /// </summary>
    internal async Task SubscribeAsync()
    {
        if (!client.IsConnected)
        {
            return;
        }
        if (subscribed)
        {
            return;
        }
        var mqttSubscribeOptions = this.mqttFactory.CreateSubscribeOptionsBuilder().WithTopicFilter(
        f =>
        {
            f.WithTopic(this.SubscribeTopic);
            f.WithQualityOfServiceLevel(this.config.Qos);
        }).Build();
        var rr = await client.SubscribeAsync(mqttSubscribeOptions, System.Threading.CancellationToken.None).ConfigureAwait(false);
        // Set before the connected message is sent, so IsConnected is already true from this
        // point.
        subscribed = true;
        Log.Debug($"Subscribed to topic {SubscribeTopic} with msg {rr.PacketIdentifier}.");
        await SendConnectedMessage().ConfigureAwait(false);
    }

    /// <summary>
    /// Publishes the non-will state message retained on ConnectedTopic; when that equals
    /// DisconnectedTopic, as in ConnectMQTTSimulator, it replaces the retained disconnected or will
    /// message.
    /// </summary>
    internal async Task SendConnectedMessage()
    {
        string connectedMsg = device.GetConnectionStateMessage(false);
        var rr = await PublishAsync(ConnectedTopic, Encoding.UTF8.GetBytes(connectedMsg), true).ConfigureAwait(false);
        Log.Info($"Publish device connected message {rr.ReasonCode} to the topic {ConnectedTopic}.");
    }

    /// <summary>
    /// Needs both a live connection and a completed subscription, so it stays false between connect
    /// and subscribe; throws if no client has been created.
    /// </summary>
    public bool IsConnected() => this.client.IsConnected && this.subscribed;

    public Task PublishMessageAsync(Message msg, string topic, bool includeJsonInLog = false)
    {
        return PublishMessageAsync(msg, topic, JsonSerializerOptions, includeJsonInLog);
    }

    /// <summary>
    /// Drops the message without sending when IsConnected is false. Serializes by the runtime type,
    /// so properties of a derived class such as ConnectMessage are written rather than those of the
    /// empty Message base. Failures are logged, not thrown.
    /// </summary>
    public async Task PublishMessageAsync(Message msg, string topic, System.Text.Json.JsonSerializerOptions options, bool includeJsonInLog = false)
    {
        if (!this.IsConnected())
        {
            return;
        }
        try
        {
            string msgJson = JsonSerializer.Serialize(msg, msg.GetType(), options);
            var rr = await PublishAsync(topic, Encoding.UTF8.GetBytes(msgJson)).ConfigureAwait(false);
            if (rr.IsSuccess)
            {
                Log.Debug($"Message {rr.PacketIdentifier}, published to {topic}" + (includeJsonInLog ? ": " + msgJson : ""));
            } else {
                Log.Error($"Can't publish message {rr.PacketIdentifier} to topic {topic} with reason {rr.ReasonCode} {rr.ReasonString} ");
            }
        }
        catch (Exception ex) {
            Log.Error($"Can't publish message; exception {ex}");
        }
    }

    /// <summary>
    /// Runs on every disconnect, including the one StopAsync causes; the stop flag decides whether
    /// to signal a reconnect. subscribed is cleared first so the next connect subscribes again.
    /// </summary>
    private Task ClientConnClosed(MqttClientDisconnectedEventArgs args)
    {
        Log.Info($"Client {this.device.GetIId()} disconnected because: {args.Reason} [{args.ReasonString}]");
        this.subscribed = false;
        if (this.stop)
        {
            Log.Debug("Client is stopped and won't reconnect");
            return Task.CompletedTask;
        }
        Log.Debug("Trying to connect after closed");
        ReconnectSimulator();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Subscribes only after a Success result code; SubscribeAsync then publishes the
    /// connected-state message.
    /// </summary>
    private async Task ClientConnOpenedAsync(MqttClientConnectedEventArgs args)
    {
        var code = args.ConnectResult.ResultCode;
        if (code == MqttClientConnectResultCode.Success)
        {
            Log.Info("Client " + device.GetIId() + " connected");
        } else {
            Log.Error($"Can't connect to a server {this.config.Address}:{this.config.Port};  connectionCode:{code} and status {args.ConnectResult.ReasonString} startup of {this.device.GetIId()} failed");
            return;
        }

        await SubscribeAsync().ConfigureAwait(false);
        Log.Info("Startup success " + device.GetIId());
    }

    /// <summary>
    /// Only logs the connection attempt.
    /// </summary>
    private async Task ClientConnectingAsync(MqttClientConnectingEventArgs args)
    {
        Log.Info("Client " + device.GetIId() + " connecting");
    }

    /// <summary>
    /// Passes the payload to the device on a thread-pool task without awaiting it, so a slow
    /// HandleRequestMessage does not hold up the MQTTnet receive handler.
    /// </summary>
    internal async Task ClientMqttMsgPublishReceivedAsync(MqttApplicationMessageReceivedEventArgs args)
    {
        Log.Info("Received message on topic " + args.ApplicationMessage.Topic);
        if (args.ApplicationMessage.PayloadSegment == null)
        {
            Log.Error("Empty payload in received message from the topic " + args.ApplicationMessage.Topic);
            return;
        }

        _ = Task.Run(async () => 
        {
            // ToArray copies the payload segment into a new array before handing it over.
            await device.HandleRequestMessage(args.ApplicationMessage.PayloadSegment.ToArray()).ConfigureAwait(false);
        });
    }

    /// <summary>
    /// Checks in order: accept anything when strictValidation is off; accept when there are no
    /// policy errors; on a name mismatch, reject unless the subject has a CN equal to
    /// config.Address, ignoring case; reject when no CA path is set; then, for name or chain
    /// errors, build a chain with the configured CA as an extra store and accept only if its last
    /// element has the CA's thumbprint.
    /// </summary>
    private bool ClientRemoteCertificateValidationCallback(MqttClientCertificateValidationEventArgs args)
    {
        Log.Info("Start validating a remote certificate.");

        if (!this.strictValidation)
        {
            return true;
        }

        if (args.SslPolicyErrors == SslPolicyErrors.None)
        {
            return true;
        }

        // error certificate subject name mismatch;
        if ((args.SslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
        {
            var expectedCN = "CN=" + config.Address;
            // Example: with Address mqtt-host and subject "CN=mqtt-host, O=Example", the first
            // uppercased element is "CN=MQTT-HOST", which matches, so the code goes on to the
            // chain check.
            if (!args.Certificate.Subject.ToUpper().Split(',').Contains(expectedCN.ToUpper()))
            {
                Log.Error("Connection failed: remote certificate name mismatch");
                return false;
            }
        }

        // if the chain is invalid, check if certificate is in the chain of trust;
        if (string.IsNullOrEmpty(config.CaCertificatePath))
        {
            Log.Error("CA Certificate is not found");
            return false;
        }
        // Reached with a name mismatch that passed the CN check or with chain errors; any other
        // error kind on its own falls through to rejection.
        if ((args.SslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateChainErrors)) != 0)
        {
            var chain = new X509Chain
            {
                ChainPolicy = { RevocationMode = X509RevocationMode.NoCheck, RevocationFlag = X509RevocationFlag.ExcludeRoot }
            };
            var certCA = string.IsNullOrEmpty(config.CaCertPassword) ? new X509Certificate2(config.CaCertificatePath) : new X509Certificate2(config.CaCertificatePath, config.CaCertPassword);
            chain.ChainPolicy.ExtraStore.Add(certCA);
            // Lets a chain ending at the CA loaded from the file build even though that CA is not
            // in the system store; revocation is not checked.
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
            if (chain.Build(new X509Certificate2(args.Certificate)))
            {
                // check if rootcert (last element) to be the same as our CA cert
                return chain.ChainElements[chain.ChainElements.Count - 1].Certificate.Thumbprint == certCA.Thumbprint;
            }
        }
        Log.Info("Validation of a remote certificate failed.");
        return false;

    }

    /// <summary>
    /// Releases the shared semaphore only when its count is 0, so a second disconnect before the
    /// first release is taken adds no extra permit.
    /// </summary>
    private void ReconnectSimulator()
    {
        Log.Debug($"ReconnectSimulator {reconnectLock.CurrentCount}");
        if (reconnectLock.CurrentCount == 0)
        {
            Log.Debug($"ReconnectSimulator again{reconnectLock.CurrentCount}");
            reconnectLock.Release();
        }
    }

    /// <summary>
    /// Unlike StopAsync, it leaves stop as it is, so the resulting disconnect event signals a
    /// reconnect, and it neither closes the device nor unsubscribes. The finally block resets
    /// disconnecting even if publishing or disconnecting throws, and the exception still
    /// propagates.
    /// </summary>
    public async Task DisconnectSimulatorAsync()
    {
        if (!this.disconnecting)
        {
            try {
                this.disconnecting = true;
                await PublishDisconnectMessageAsync().ConfigureAwait(false);
                await this.client.DisconnectAsync().ConfigureAwait(false);
            } finally {
                this.disconnecting = false;
                Log.Debug("DisconnectSimulatorAsync completed; reset disconnecting to false.");
            }
        } else {
            Log.Debug("DisconnectSimulatorAsync called but already disconnecting; skipping.");
        }
    }
}
