/*
 * Keeps four MQTT client connections to one broker and routes traffic among them. Publishes go out
 * only through the request client. Subscriptions are placed on the response, alert or retained
 * client. Every incoming message from any of the four is acknowledged and then offered to the
 * registered handlers. The expected call order is Init to build the reconnection timer, then
 * CreateClient to build the clients and store the settings, then ConnectClientAsync; Close or
 * DisconnectAndClearAllClientInfoAsync tears all of it down. A dropped client is queued by its
 * client id and retried by one shared timer, while a shared 0/1 flag lets the callbacks tell the
 * first drop and the final recovery of the whole set apart from the others.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.Statistics;
using MQTTnet;
using MQTTnet.Formatter;
using MQTTnet.Packets;
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using EventArgs = System.EventArgs;
using Timer = System.Timers.Timer;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities

{
    /// <summary>
    /// Holds one set of four clients at a time; calling CreateClient again replaces the references
    /// held in the client properties.
    /// </summary>
    public class MqttConnection : IConnection, IListenerManager
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Interval of the shared reconnection timer; each tick retries every queued client once.
        /// </summary>
        private const int ReconnectWindowMs = 60000;
        /// <summary>
        /// Per-client cap on counted disconnections; with one tick per minute this allows roughly
        /// an hour of retries before the shared timer is stopped.
        /// </summary>
        private const int MaxRetryCount = 60;
        /// <summary>
        /// How long a received message waits for its acknowledgement to finish before it is handed
        /// to handlers anyway.
        /// </summary>
        private const int ReceivedMessageMaxWaitTimeBeforeHandlingSeconds = 5;
        /// <summary>
        /// Upper bound given to a single AcknowledgeAsync call through its cancellation token.
        /// </summary>
        private const int ReceivedMessageMaxAcknowledgementTimeSeconds = 100;

        private MqttClientFactory ClientFactory { get; } = new MqttClientFactory();
        /// <summary>
        /// 0 while the set is treated as connected and 1 after the first client drop; changed only
        /// through Interlocked, so concurrent disconnect and reconnect paths agree on which event
        /// is the first or the last.
        /// </summary>
        private int _isDisconnected;
        /// <summary>
        /// Clients queued for reconnection, keyed by the client id they connected with, for example
        /// the settings ClientId followed by "--alert".
        /// </summary>
        private ConcurrentDictionary<string, ReconnectingClientInfo> WaitingToReconnectClients { get; } = new ConcurrentDictionary<string, ReconnectingClientInfo>();
        /// <summary>
        /// Handlers tried in insertion order for each received message; filled by AddListener and
        /// emptied by RemoveListener.
        /// </summary>
        private List<IMessageHandler<MqttResponseData>> ResponseHandlers { get; } = new List<IMessageHandler<MqttResponseData>>();

        public MqttConnection(bool useStrictMqttClientRemoteCertValidation)
        {
            // When true, the broker certificate is checked against the configured CA certificate;
            // otherwise any broker certificate is accepted.
            UseStrictMqttClientRemoteCertValidation = useStrictMqttClientRemoteCertValidation;
        }

        #region Props

        private bool UseStrictMqttClientRemoteCertValidation { get; }
        private IMqttClient RequestClient { get; set; }
        private IMqttClient ResponseClient { get; set; }
        private IMqttClient AlertClient { get; set; }
        private IMqttClient RetainedClient { get; set; }

        /// <summary>
        /// The handler delegates are stored so that the same instances can later be detached with
        /// -= before a client is disposed.
        /// </summary>
        private Func<MqttClientDisconnectedEventArgs, Task> DisconnectActionRequestClient { get; set; }
        private Func<MqttClientDisconnectedEventArgs, Task> DisconnectActionResponseClient { get; set; }
        private Func<MqttClientDisconnectedEventArgs, Task> DisconnectActionAlertClient { get; set; }
        private Func<MqttClientDisconnectedEventArgs, Task> DisconnectActionRetainedClient { get; set; }

        private MqttSettings Settings { get; set; }

        /// <summary>
        /// Only checks that the request client exists, not that it is connected or that the other
        /// three were created.
        /// </summary>
        public bool HasExistingClient => RequestClient != null;

        /// <summary>
        /// Gates ClientConnClosed: while false, client drops are not queued for reconnection.
        /// </summary>
        private bool AttemptToReconnectClient { get; set; }

        private Timer ReconnectionTimer { get; set; }
        /// <summary>
        /// Single callbacks set through AddListener with the event names "Disconnection" and
        /// "Reconnection"; each new registration replaces the previous one.
        /// </summary>
        private Func<IListenerManager, EventArgs, Task> DisconnectionCallback { get; set; }
        private Func<IListenerManager, EventArgs, Task> ReconnectionCallback { get; set; }
        #endregion

        #region IConnection Members
        public virtual bool IsClientConnected(MqttConnectionType connectionType)
        {
            // Throws ArgumentOutOfRangeException for a type outside the four handled ones, and
            // returns false when that client has not been created yet.
            IMqttClient client = GetClientByConnectionType(connectionType);
            return client != null && client.IsConnected;
        }

        public Task PublishAsync(string topic, IList<byte> message, int qos, bool retain = false)
        {
            // The int is narrowed to a byte and then cast to the MQTTnet level, so 1 becomes
            // AtLeastOnce.
            return PublishAsync(topic, message, (byte)qos, retain);
        }

        public virtual async Task PublishAsync(string topic, IList<byte> message, byte qos, bool retain = false)
        {
            // Publishing uses only the request client. When that client is missing or
            // disconnected, the message is dropped after an error log and the returned task still
            // completes normally.
            if (RequestClient is not { IsConnected: true })
            {
                Log.Error($"Unable to publish message to {topic}: Request client is disconnected");
                return;
            }

            Stopwatch publishSw = Stopwatch.StartNew();

            // The statistics bracket only the broker call; duration and byte count are reported
            // after the publish has been awaited.
            StatisticsService.Instance.SignalApiInstanceRequestStart();
            await RequestClient.PublishBinaryAsync(topic, message, (MQTTnet.Protocol.MqttQualityOfServiceLevel)qos, retain).ConfigureAwait(false);

            // message.Count is reported as the number of bytes sent.
            HandlePostPublishStatistics(publishSw, message.Count);
        }

        public Task PublishAsync(string topic, Stream message, int qos, bool retain = false)
        {
            return PublishAsync(topic, message, (byte)qos, retain);
        }

        public virtual async Task PublishAsync(string topic, Stream message, byte qos, bool retain = false)
        {
            if (RequestClient is not { IsConnected: true })
            {
                Log.Error($"Unable to publish message to {topic}: Request client is disconnected");
                return;
            }

            MqttApplicationMessage builtAppMessage = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(message)
                .WithRetainFlag(retain)
                .WithQualityOfServiceLevel((MQTTnet.Protocol.MqttQualityOfServiceLevel)qos)
                .Build();

            Stopwatch publishSw = Stopwatch.StartNew();

            StatisticsService.Instance.SignalApiInstanceRequestStart();
            await RequestClient.PublishAsync(builtAppMessage).ConfigureAwait(false);

            // message.Length is read after publishing, so the stream passed in must support
            // Length.
            HandlePostPublishStatistics(publishSw, message.Length);
        }


        /// <summary>
        /// Stops the stopwatch first, so the reported time covers only the awaited publish. It then
        /// signals completion, the duration in milliseconds and the bytes sent.
        /// </summary>
        private static void HandlePostPublishStatistics(Stopwatch publishSw, long messageBytes)
        {
            publishSw.Stop();

            StatisticsService.Instance.SignalApiInstanceRequestComplete();
            StatisticsService.Instance.SignalApiInstanceRequestTime(publishSw.TotalMilliseconds());
            StatisticsService.Instance.SignalApiInstanceRequestDataSent(messageBytes);
        }

        public Task SubscribeAsync(string topic, int qos, MqttConnectionType connectionType)
        {
            return SubscribeAsync(topic, (byte)qos, connectionType);
        }

        public Task SubscribeAsync(string topic, byte qos, MqttConnectionType connectionType)
        {
            // Single-topic calls become one-element arrays, so every path goes through the array
            // overload's validation.
            return SubscribeAsync([topic], [qos], connectionType);
        }

        public Task SubscribeAsync(string[] topics, int[] qos, MqttConnectionType connectionType)
        {
            // Each int level is narrowed to a byte in the same position, keeping the pairing with
            // topics.
            return SubscribeAsync(topics, qos.Select(q => (byte)q).ToArray(), connectionType);
        }

        public virtual async Task SubscribeAsync(string[] topics, byte[] qos, MqttConnectionType connectionType)
        {
            // The arrays are paired by position, so an empty array or a length mismatch, such as
            // two topics with one level, makes the call a silent no-op.
            if (topics == null || topics.Length == 0 || qos == null || qos.Length == 0 || topics.Length != qos.Length)
            {
                return;
            }

            // A single topic is logged as is; several are joined, so "a" and "b" are logged as "a,
            // b".
            string topicsToLog = topics.Length == 1 ? topics[0] : string.Join(", ", topics);

            if (!CanSubscribe(connectionType, topicsToLog, out IMqttClient client))
            {
                return;
            }

            // Zip pairs topics and levels by index: topics ["a","b"] with qos [0,1] give filter a
            // at level 0 and filter b at level 1, all sent in one request.
            MqttClientSubscribeOptions subscribeOpts = new()
            {
                TopicFilters = topics.Zip(qos, (topic, q) => new MqttTopicFilter { Topic = topic, QualityOfServiceLevel = (MQTTnet.Protocol.MqttQualityOfServiceLevel)q }).ToList()
            };

            await SubscribeInternalAsync(client, subscribeOpts, topicsToLog).ConfigureAwait(false);
        }

        private static async Task SubscribeInternalAsync(IMqttClient client, MqttClientSubscribeOptions subscribeOpts, string topicsToLog)
        {
            await client.SubscribeAsync(subscribeOpts).ConfigureAwait(false);
            // Logged only after the broker call returns; an exception from SubscribeAsync
            // propagates to the caller.
            Log.Debug($"Client {client.Options.ClientId} subscribed to {topicsToLog}");
        }


        public Task UnsubscribeAsync(string topic, MqttConnectionType connectionType)
        {
            return UnsubscribeAsync([topic], connectionType);
        }

        public virtual async Task UnsubscribeAsync(string[] topics, MqttConnectionType connectionType)
        {
            if (topics == null || topics.Length == 0)
            {
                return;
            }

            // Unlike the subscribe path, the joined list is passed through TruncateTo(2000) before
            // it is used for logging.
            string topicsToLog = topics.Length == 1 ? topics[0] : string.Join(", ", topics).TruncateTo(2000);

            if (!CanUnsubscribe(connectionType, topicsToLog, out IMqttClient client))
            {
                return;
            }

            // All topics go in one unsubscribe request on the chosen client.
            MqttClientUnsubscribeOptions unsubscribeOpts = new()
            {
                TopicFilters = [.. topics]
            };

            await UnsubscribeInternalAsync(client, unsubscribeOpts, topicsToLog).ConfigureAwait(false);
        }

        private static async Task UnsubscribeInternalAsync(IMqttClient client, MqttClientUnsubscribeOptions unsubscribeOpts, string topicsToLog)
        {
            await client.UnsubscribeAsync(unsubscribeOpts).ConfigureAwait(false);
            Log.Debug($"Client {client.Options.ClientId} unsubscribed from {topicsToLog}");
        }

        public HealthCheckState GetHealthState()
        {
            // Starts from the not-configured state, so every early return reports that state.
            HealthCheckState healthCheckState = new()
            {
                Status = false,
                ComponentId = "MqttServerInstance",
                ComponentType = ComponentType.MqttServerInstance,
                Name = "MqttServerInstance",
                ErrorMessage = "Not registered to MQTT server",
                InstanceState = ProtocolInstanceState.NotConfigured
            };

            // Reports not configured until settings with an address exist and all four clients
            // have been created.
            if (string.IsNullOrEmpty(Settings?.ApiIpAddress) ||
                RequestClient == null || ResponseClient == null || AlertClient == null || RetainedClient == null)
            {
                return healthCheckState;
            }

            // The position in this array is cast to MqttConnectionType in the partial case below,
            // so the order here must match the enum's numeric values.
            bool[] connectStatus = [RequestClient.IsConnected, ResponseClient.IsConnected, AlertClient.IsConnected, RetainedClient.IsConnected];

            if (connectStatus.All(t => t))
            {
                healthCheckState.Status = true;
                healthCheckState.ErrorMessage = null;
                healthCheckState.InstanceState = ProtocolInstanceState.Running;
            }
            else if (connectStatus.All(t => !t))
            {
                healthCheckState.ErrorMessage = "All clients disconnected from MQTT server";
                healthCheckState.InstanceState = ProtocolInstanceState.NotRunning;
            }
            else
            {
                // Collects the names of the disconnected clients; with two down, the message reads
                // "2 clients disconnected from MQTT server: " followed by both names.
                List<string> disconnectedClients = [.. connectStatus
                    .Select((isConnected, idx) => new { isConnected, idx })
                    .Where(p => !p.isConnected)
                    .Select(p => ((MqttConnectionType)p.idx).ToString())];

                healthCheckState.ErrorMessage = $"{disconnectedClients.Count} client{(disconnectedClients.Count == 1 ? "" : "s")} disconnected from MQTT server: {string.Join(", ", disconnectedClients)}";
                healthCheckState.InstanceState = ProtocolInstanceState.NotRunning;
            }

            // Address and component id are set only once all clients exist; the id joins the
            // component type and the broker address with a hyphen.
            healthCheckState.Address = Settings.ApiIpAddress;
            healthCheckState.ComponentId = $"{ComponentType.MqttServerInstance}-{Settings.ApiIpAddress}";

            return healthCheckState;
        }

        public void AddListener(IMessageHandler listener, string eventName = null, Func<IListenerManager, EventArgs, Task> callback = null, int listenerPriorityForEvent = 0)
        {
            // For the two named events only the callback is stored, and the listener argument is
            // ignored. Any other name, including null, registers the listener as a message
            // handler.
            switch (eventName)
            {
                case "Disconnection":
                    DisconnectionCallback = callback;
                    return;
                case "Reconnection":
                    ReconnectionCallback = callback;
                    return;
            }

            // Listeners that do not handle MqttResponseData are skipped, as are repeats of a
            // listener already added.
            if (listener is not IMessageHandler<MqttResponseData> mqttListener || ResponseHandlers.Contains(mqttListener))
            {
                return;
            }

            ResponseHandlers.Add(mqttListener);
        }

        public void RemoveListener(IMessageHandler listener, string eventName = null)
        {
            // Named events clear the stored callback whichever listener is passed.
            switch (eventName)
            {
                case "Disconnection":
                    DisconnectionCallback = null;
                    return;
                case "Reconnection":
                    ReconnectionCallback = null;
                    return;
            }

            if (listener is not IMessageHandler<MqttResponseData> mqttListener || !ResponseHandlers.Contains(mqttListener))
            {
                return;
            }

            ResponseHandlers.Remove(mqttListener);
        }

        public void Init()
        {
            // Init has to run before any client drop is handled, because ClientConnClosed and the
            // reconnect path call Start and Stop on this timer.
            ReconnectionTimer = new System.Timers.Timer();
            // Each tick retries every queued client; the timer is started only from
            // ClientConnClosed.
            ReconnectionTimer.Elapsed += ReconnectOnTimedEvent;
            ReconnectionTimer.Interval = ReconnectWindowMs;
        }

        public void Start()
        {
        }

        public void Close()
        {
            // Runs the async teardown on the thread pool and blocks until it finishes. Close
            // therefore returns only after every client has been disconnected and disposed, or
            // after the teardown has logged an error.
            Task.Run(DisconnectAndClearAllClientInfoAsync).ConfigureAwait(false).GetAwaiter().GetResult();

            // The timer is disposed but not recreated here, so Init has to run again before
            // reconnection can work after Close.
            ReconnectionTimer?.Dispose();

            DisconnectionCallback = null;
            ReconnectionCallback = null;
        }

        public async Task DisconnectAndClearAllClientInfoAsync()
        {
            try
            {
                // Disconnect handlers are detached inside the cleanup before each client
                // disconnects, so this deliberate disconnect does not queue a reconnection.
                await CleanUpAllClientsAsync().ConfigureAwait(false);

                AttemptToReconnectClient = false;
                // Resets the flag so that the first drop after a new connect is again reported as
                // the first.
                Interlocked.Exchange(ref _isDisconnected, 0);

                ClearClients();
                ClearDisconnectActions();

                Settings = null;
                WaitingToReconnectClients.Clear();
                ReconnectionTimer?.Stop();
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed; the steps after the failing one are then
                // not run.
                Log.Error("Exception when disconnecting clients and clearing related info", ex);
            }
        }

        private async Task CleanUpAllClientsAsync()
        {
            // All four clients are cleaned up concurrently, and null clients are skipped.
            await Task.WhenAll(
                CleanUpClientAsync(RequestClient, DisconnectActionRequestClient),
                CleanUpClientAsync(ResponseClient, DisconnectActionResponseClient),
                CleanUpClientAsync(AlertClient, DisconnectActionAlertClient),
                CleanUpClientAsync(RetainedClient, DisconnectActionRetainedClient)
            ).ConfigureAwait(false);
        }

        private static async Task CleanUpClientAsync(IMqttClient client, Func<MqttClientDisconnectedEventArgs, Task> clientDisconnectAction)
        {
            if (client == null)
            {
                return;
            }

            if (clientDisconnectAction != null)
            {
                // Detaching first keeps the DisconnectAsync below from running ClientConnClosed.
                client.DisconnectedAsync -= clientDisconnectAction;
            }

            if (client.IsConnected)
            {
                await client.DisconnectAsync().ConfigureAwait(false);
            }

            // The client is disposed whether or not it was connected; the property still
            // references it until ClearClients runs.
            client.Dispose();
        }
        #endregion

        #region Mqtt stuff
        public bool CreateClient(MqttSettings settings)
        {
            // Clients are created one by one. On the first failure the method returns false, with
            // the earlier clients already assigned and Settings left unchanged.
            RequestClient = CreateClientInternal(settings);

            if (RequestClient == null)
            {
                Log.Error("Request client creation failed");
                return false;
            }

            ResponseClient = CreateClientInternal(settings);

            if (ResponseClient == null)
            {
                Log.Error("Response client creation failed");
                return false;
            }

            AlertClient = CreateClientInternal(settings);

            if (AlertClient == null)
            {
                Log.Error("Alert client creation failed");
                return false;
            }

            RetainedClient = CreateClientInternal(settings);

            if (RetainedClient == null)
            {
                Log.Error("Retained client creation failed");
                return false;
            }

            // Handlers are attached only after all four clients exist, and every client shares one
            // received-message handler.
            RequestClient.ApplicationMessageReceivedAsync += ClientMqttMsgPublishReceived;
            ResponseClient.ApplicationMessageReceivedAsync += ClientMqttMsgPublishReceived;
            AlertClient.ApplicationMessageReceivedAsync += ClientMqttMsgPublishReceived;
            RetainedClient.ApplicationMessageReceivedAsync += ClientMqttMsgPublishReceived;

            // The lambdas read the property when the event fires, not when they are created, so
            // they pass whatever client the property holds at that moment.
            DisconnectActionRequestClient = _ => ClientConnClosed(RequestClient);
            DisconnectActionResponseClient = _ => ClientConnClosed(ResponseClient);
            DisconnectActionAlertClient = _ => ClientConnClosed(AlertClient);
            DisconnectActionRetainedClient = _ => ClientConnClosed(RetainedClient);

            RequestClient.DisconnectedAsync += DisconnectActionRequestClient;
            ResponseClient.DisconnectedAsync += DisconnectActionResponseClient;
            AlertClient.DisconnectedAsync += DisconnectActionAlertClient;
            RetainedClient.DisconnectedAsync += DisconnectActionRetainedClient;

            // Settings are stored last; ConnectClientAsync and the reconnect timer read them from
            // here.
            Settings = settings;
            return true;
        }

        private IMqttClient CreateClientInternal(MqttSettings settings)
        {
            IMqttClient client;
            try
            {
                // A factory exception is logged with the broker address and turned into a null
                // result.
                client = ClientFactory.CreateMqttClient();
            }
            catch (Exception ex)
            {
                Log.Error($"Exception when creating client at {settings?.ApiIpAddress}", ex);
                return null;
            }

            return client;
        }

        public async Task<bool> ConnectClientAsync(bool keepClientAndReconnect)
        {
            // Set before connecting, so drops during the connect attempt are queued only when
            // keepClientAndReconnect is true.
            AttemptToReconnectClient = keepClientAndReconnect;

            // Settings must already be set by CreateClient, since its ClientId is read while
            // building these calls. Each client gets the settings ClientId plus a role suffix such
            // as "--request", and the four connects run concurrently.
            Task<bool>[] clientReqs = [
                ConnectAsync(RequestClient, $"{Settings.ClientId}--request", Settings, keepClientAndReconnect),
                ConnectAsync(ResponseClient, $"{Settings.ClientId}--response", Settings, keepClientAndReconnect),
                ConnectAsync(AlertClient, $"{Settings.ClientId}--alert", Settings, keepClientAndReconnect),
                ConnectAsync(RetainedClient, $"{Settings.ClientId}--retained", Settings, keepClientAndReconnect)];

            bool[] results = await Task.WhenAll(clientReqs).ConfigureAwait(false);

            // One failed client fails the whole call. With keepClientAndReconnect false everything
            // is torn down; otherwise the clients and settings are kept.
            if (!results.All(r => r))
            {
                Log.Warn("Client connection to MQTT server failed");

                if (!keepClientAndReconnect)
                {
                    await DisconnectAndClearAllClientInfoAsync().ConfigureAwait(false);
                }

                return false;
            }

            // After a full success, reconnection is enabled even when the caller passed false.
            AttemptToReconnectClient = true;

            return true;
        }

        protected virtual async Task<bool> ConnectAsync(IMqttClient client, string clientId, MqttSettings settings, bool reconnect = false)
        {
            if (client == null || settings == null)
            {
                return false;
            }

            Log.Info($"Connecting client {clientId} ...");

            try
            {
                // An empty or unknown version name falls back to V311.
                if (string.IsNullOrWhiteSpace(settings.MQTTVersion) || !Enum.TryParse(settings.MQTTVersion, out MqttProtocolVersion mqttVersion))
                {
                    mqttVersion = MqttProtocolVersion.V311;
                }

                MqttClientOptionsBuilder clientOptsBuilder = new MqttClientOptionsBuilder()
                    .WithClientId(clientId)
                    .WithTcpServer(settings.ApiIpAddress, settings.Port)
                    .WithCredentials(settings.ApiKey, settings.ApiSecret)
                    .WithCleanSession(settings.CleanSession)
                    .WithProtocolVersion(mqttVersion)
                    .WithKeepAlivePeriod(TimeSpan.FromSeconds(settings.KeepAlive));

                // Only the request client registers a last-will message. It is retained and built
                // from the stored Settings rather than from the settings argument.
                if (client == RequestClient)
                {
                    string willTopic = BuildLWTTopic(Settings.ClientId, Settings.TenantId);
                    string willPayload = BuildLWTPayload(Settings.ClientId);
                    clientOptsBuilder.WithWillTopic(willTopic).WithWillPayload(willPayload).WithWillRetain(true);
                }

                // TLS is configured when either certificate is present; with neither, the
                // connection uses plain TCP.
                bool hasDiffTypeCerts = settings.Certificate != null || settings.CaCertificate != null;
                if (hasDiffTypeCerts)
                {
                    X509Certificate2 clientCert = null;
                    X509Certificate2 caCert = null;

                    if (settings.Certificate != null)
                    {
                        // A client certificate without a CA certificate is refused before any
                        // connect, while a CA certificate on its own is allowed.
                        if (settings.CaCertificate == null)
                        {
                            Log.Error($"Failed to connect client {clientId} - Client certificate was provided, but CA certificate is missing");
                            return false;
                        }

                        // Certificate content is expected as base64; a malformed string throws
                        // FormatException, which the catch below turns into false.
                        byte[] clientCertBytes = Convert.FromBase64String(settings.Certificate.Content);
                        clientCert = string.IsNullOrEmpty(settings.CertificatePassword) ? new X509Certificate2(clientCertBytes) : new X509Certificate2(clientCertBytes, settings.CertificatePassword);
                    }

                    if (settings.CaCertificate != null)
                    {
                        byte[] caCertBytes = Convert.FromBase64String(settings.CaCertificate.Content);
                        caCert = string.IsNullOrEmpty(settings.CaCertificatePassword) ? new X509Certificate2(caCertBytes) : new X509Certificate2(caCertBytes, settings.CaCertificatePassword);
                    }

                    Func<MqttClientCertificateValidationEventArgs, bool> certVerifierCallback;
                    // In strict mode the broker certificate is verified against the CA certificate
                    // and the broker address; otherwise the validation callback accepts any
                    // certificate.
                    if (UseStrictMqttClientRemoteCertValidation)
                    {
                        CertificateHandler certHandler = new($"[Server {settings.ApiIpAddress}:{settings.Port}] <- [MQTT Client]");
                        certHandler.EnforceStrictCACertValidation = true;
                        certHandler.AddCACertificate(caCert);
                        certVerifierCallback = (MqttClientCertificateValidationEventArgs args) => certHandler.VerifyCertificate(args.Certificate, args.Chain, args.SslPolicyErrors, settings.ApiIpAddress);
                    }
                    else
                    {
                        certVerifierCallback = CertificateHandler.AllowAnyCertificate;
                    }

                    // Missing or unparsable names fall back to Tls12. Parsed values numerically
                    // below Tls12, such as Tls11, are raised to it, while Tls13 is kept.
                    if (string.IsNullOrWhiteSpace(settings.TLSVersion) || !Enum.TryParse(settings.TLSVersion, out SslProtocols sslProtocolVersion))
                    {
                        sslProtocolVersion = SslProtocols.Tls12;
                    }
                    else if (sslProtocolVersion < SslProtocols.Tls12)
                    {
                        Log.Warn($"SSL version in settings for MQTT server at {settings.ApiIpAddress} is obsolete, defaulting to {SslProtocols.Tls12}");
                        sslProtocolVersion = SslProtocols.Tls12;
                    }

                    clientOptsBuilder.WithTlsOptions(tlsOpts =>
                    {
                        tlsOpts.WithSslProtocols(sslProtocolVersion);
                        tlsOpts.WithCertificateValidationHandler(certVerifierCallback);

                        // The client certificate is attached only when one was supplied, so a
                        // CA-only setup validates the broker without presenting a client
                        // certificate.
                        if (clientCert != null)
                        {
                            tlsOpts.WithClientCertificates(new List<X509Certificate2> { clientCert });
                        }
                    });
                }

                MqttClientOptions mqttClientOpts = clientOptsBuilder.Build();

                // Any connect failure, including certificate or option errors above, is logged and
                // reported as false rather than thrown.
                await client.ConnectAsync(mqttClientOpts).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error($"Exception when connecting client {clientId}", ex);
                return false;
            }

            Log.Info($"Client {clientId} connected to server {settings.ApiIpAddress}");

            return true;
        }

        private static string BuildLWTTopic(string clientId, string tenantId)
        {
            // The tenant id, when present, becomes the first topic level followed by "/"; the
            // client id is always the last level.
            return $"{(!string.IsNullOrWhiteSpace(tenantId) ? $"{tenantId}/" : string.Empty)}SOTICONNECT/clients/status/json/{clientId}";
        }

        private static string BuildLWTPayload(string clientId)
        {
            // Doubled braces in the interpolated string produce literal JSON braces; the client id
            // is inserted as is in two places.
            return $"{{\"From\": \"{clientId}\", \"Id\": \"Disconnected\", \"Resource\": {{\"Id\": \"{clientId}\", \"Type\": \"Generic MQTT PA\"}}}}";
        }

        private async Task ClientMqttMsgPublishReceived(MqttApplicationMessageReceivedEventArgs e)
        {
            try
            {
                Log.Debug($"Received topic = {e.ApplicationMessage.Topic}");

                // With auto-acknowledge off, the PUBACK is sent through the AcknowledgeAsync call
                // below.
                e.AutoAcknowledge = false; // Will still send PUBACK after some time

                // Always call AcknowledgeAsync right away to prevent MQTTnet out of the box behaviour of:
                //  a) indefinitely halting message acknowledgement if the ack is not handled (i.e. the event handler returns without ack)
                //  b) send the ack via a sync method
                Task ackMessageTask = AcknowledgeReceivedMessageAsync(e);
                // Handling waits for whichever finishes first, the acknowledgement or the 5-second
                // delay; if the delay wins, the acknowledgement task keeps running on its own.
                Task forceAckMsgTask = Task.Delay(TimeSpan.FromSeconds(ReceivedMessageMaxWaitTimeBeforeHandlingSeconds));
                await Task.WhenAny(ackMessageTask, forceAckMsgTask).ConfigureAwait(false);

                // A message counts as retained when the broker's retain flag is set or when
                // e.ClientId equals the retained client's id.
                string retainedClientId = RetainedClient?.Options?.ClientId;

                bool isRetainedMessage = e.ApplicationMessage.Retain || (!string.IsNullOrWhiteSpace(retainedClientId) && e.ClientId == retainedClientId);

                // The payload is copied into an array, so the response data holds its own bytes.
                MqttResponseData mqttResponseData = new(
                    e.ApplicationMessage.Topic,
                    e.ApplicationMessage.Payload.ToArray(),
                    isRetainedMessage
                );

                // Retained messages are handled before this event handler returns. Other messages
                // go to the thread pool without being awaited, so their handling can finish in any
                // order.
                if (mqttResponseData.IsRetainedMessage)
                {
                    // Handle right away
                    await HandleReceivedMessageAsync(mqttResponseData).ConfigureAwait(false);
                }
                else
                {
                    Task.Run(async () => await HandleReceivedMessageAsync(mqttResponseData).ConfigureAwait(false));
                }
            }
            catch (Exception ex)
            {
                // Failures before dispatch are logged and not passed back to MQTTnet.
                Log.Error($"Exception when processing received message on topic {e?.ApplicationMessage?.Topic}", ex);
            }
        }

        /// <summary>
        /// Every failure is logged and swallowed, so the WhenAny in the caller never sees an
        /// exception from this task.
        /// </summary>
        private static async Task AcknowledgeReceivedMessageAsync(MqttApplicationMessageReceivedEventArgs e)
        {
            try
            {
                using CancellationTokenSource cts = new(TimeSpan.FromSeconds(ReceivedMessageMaxAcknowledgementTimeSeconds));
                // The token cancels the acknowledgement after 100 seconds, which surfaces as the
                // OperationCanceledException caught below.
                await e.AcknowledgeAsync(cts.Token).ConfigureAwait(false);
            }
            catch (MQTTnet.Exceptions.MqttCommunicationException mqttCommEx)
            {
                Log.Warn($"MQTT communication exception when acknowledging message received on topic {e?.ApplicationMessage?.Topic}: {mqttCommEx.Message}");
            }
            catch (OperationCanceledException)
            {
                Log.Warn($"Acknowledgement of message received on topic {e?.ApplicationMessage?.Topic} timed out internally");
            }
            catch (Exception ex)
            {
                Log.Error($"Exception when acknowledging message received on topic {e?.ApplicationMessage?.Topic}", ex);
            }
        }

        protected async Task HandleReceivedMessageAsync(MqttResponseData mqttResponseData)
        {
            // Handlers run one at a time in insertion order, and the first one that returns true
            // stops the rest from seeing the message.
            foreach (IMessageHandler<MqttResponseData> listener in ResponseHandlers)
            {
                if (await listener.HandleMessageAsync(mqttResponseData, this).ConfigureAwait(false))
                {
                    break;
                }
            }
        }

        private async Task ClientConnClosed(IMqttClient client)
        {
            // Mqtt auto-reconnect off, so we will try to reconnect in a simple loop here

            if (!AttemptToReconnectClient)
            {
                return;
            }

            if (client == null)
            {
                Log.Error("Reconnect request from unknown MQTT client. Ignored");
                return;
            }

            // The id set at connect time serves as the queue key.
            string clientId = client.Options.ClientId;
            if (string.IsNullOrWhiteSpace(clientId))
            {
                Log.Error("Missing client ID for reconnecting MQTT client. Ignoring");
                return;
            }

            Log.Info($"Client {clientId} disconnected or failed to reconnect");

            // Only an event for a client not already queued adds it and raises the disconnection
            // callback. isFirstDisconnection is true only for the first client to drop while the
            // flag is 0.
            if (WaitingToReconnectClients.TryAdd(clientId, new ReconnectingClientInfo(client)))
            {
                MqttConnectionType clientConnectionType = GetClientConnectionType(client);
                bool isFirstDisconnection = TrySetDisconnected();

                // The callback runs on the thread pool and is not awaited.
                Task.Run(async () =>
                {
                    await DisconnectionCallback(this, new MqttDisconnectOrReconnectEventArgs(
                        clientConnectionType, isFirstDisconnection, false)).ConfigureAwait(false);
                });
            }

            // Returns the entry added above or the existing one. Each disconnect event for a
            // queued client adds one attempt, so the first drop counts 1 and the 61st exceeds
            // MaxRetryCount.
            ReconnectingClientInfo clientInfo = WaitingToReconnectClients.GetOrAdd(clientId, new ReconnectingClientInfo(client));
            clientInfo.ReconnectionAttempts += 1;

            // The timer is shared, so stopping it here also ends retries for every other queued
            // client.
            if (clientInfo.ReconnectionAttempts > MaxRetryCount)
            {
                Log.Warn($"Maximum reconnection attempts reached, will no longer attempt to reconnect client {clientId}");
                ReconnectionTimer.Stop();
                return;
            }

            // The first retry runs one interval after the timer starts.
            ReconnectionTimer.Start();
        }

        private async void ReconnectOnTimedEvent(object source, ElapsedEventArgs e)
        {
            // Enumerating the ConcurrentDictionary tolerates the removals made inside this loop;
            // clients are retried one after another.
            foreach ((string clientId, ReconnectingClientInfo clientInfo) in WaitingToReconnectClients)
            {
                IMqttClient client = clientInfo.Client;

                Log.Debug($"Reconnecting client {clientId}, attempt {clientInfo.ReconnectionAttempts}");

                // Reconnects the same client object with the id it used before, so the request
                // client registers its last will again.
                bool connectSuccess = await ConnectAsync(client, clientId, Settings).ConfigureAwait(false);

                if (connectSuccess)
                {
                    if (WaitingToReconnectClients.TryRemove(clientId, out _))
                    {
                        MqttConnectionType clientConnectionType = GetClientConnectionType(client);
                        // isLastReconnection is true only for the reconnect that leaves all four
                        // clients connected while the flag is set, so the final recovery is
                        // reported once.
                        bool isLastReconnection = AllClientsAreConnected() && TrySetReconnected();

                        Task.Run(async () =>
                        {
                            await ReconnectionCallback(this, new MqttDisconnectOrReconnectEventArgs(
                                clientConnectionType, false, isLastReconnection)).ConfigureAwait(false);
                        });
                    }

                    // The timer stops only when the queue is empty; clients that failed stay
                    // queued for the next tick.
                    if (WaitingToReconnectClients.IsEmpty)
                    {
                        ReconnectionTimer.Stop();
                    }
                }
                else
                {
                    // A failed attempt only logs here; attempts are counted in ClientConnClosed.
                    Log.Error($"Client {clientId} reconnect attempt failed");
                }
            }
        }

        private MqttConnectionType GetClientConnectionType(IMqttClient client)
        {
            if (client == RequestClient)
            {
                return MqttConnectionType.Request;
            }

            if (client == ResponseClient)
            {
                return MqttConnectionType.Response;
            }

            // Any client other than the first three, including null or a replaced client, is
            // reported as Retained.
            return client == AlertClient ? MqttConnectionType.Alert : MqttConnectionType.Retained;
        }

        private IMqttClient GetClientByConnectionType(MqttConnectionType connectionType)
        {
            return connectionType switch
            {
                MqttConnectionType.Request => RequestClient,
                MqttConnectionType.Response => ResponseClient,
                MqttConnectionType.Alert => AlertClient,
                MqttConnectionType.Retained => RetainedClient,
                _ => throw new ArgumentOutOfRangeException(nameof(connectionType), connectionType, $"Unsupported connection type: {connectionType}"),
            };
        }

        private bool CanSubscribe(MqttConnectionType connectionType, string topicsToLog, out IMqttClient client)
        {
            return CanSubscribeOrUnsubscribe(connectionType, topicsToLog, isSubscribe: true, out client);
        }

        private bool CanUnsubscribe(MqttConnectionType connectionType, string topicsToLog, out IMqttClient client)
        {
            return CanSubscribeOrUnsubscribe(connectionType, topicsToLog, isSubscribe: false, out client);
        }

        private bool CanSubscribeOrUnsubscribe(MqttConnectionType connectionType, string topicsToLog, bool isSubscribe, out IMqttClient client)
        {
            client = null;
            string operationLog = isSubscribe ? "subscribe to" : "unsubscribe from";

            // The request client is kept for publishing; only the response, alert and retained
            // clients may subscribe or unsubscribe.
            if (connectionType is not (MqttConnectionType.Response or MqttConnectionType.Alert or MqttConnectionType.Retained))
            {
                Log.Error($"Unable to {operationLog} topics ({topicsToLog}): Connection type {connectionType} is not supported for subscribing or unsubscribing");
                return false;
            }

            client = GetClientByConnectionType(connectionType);

            if (client is not { IsConnected: true })
            {
                Log.Warn($"Unable to {operationLog} topics ({topicsToLog}): {connectionType} client is disconnected");
                return false;
            }

            return true;
        }

        private bool TrySetDisconnected()
        {
            // Moves the flag from 0 to 1 and returns true only for the caller that made that
            // change.
            return Interlocked.CompareExchange(ref _isDisconnected, 1, 0) == 0;
        }

        private bool TrySetReconnected()
        {
            // Moves the flag from 1 to 0 and returns true only for the caller that made that
            // change.
            return Interlocked.CompareExchange(ref _isDisconnected, 0, 1) == 1;
        }

        public bool AllClientsAreConnected()
        {
            // Stops at the first client that is missing or disconnected.
            return IsClientConnected(MqttConnectionType.Request) &&
                   IsClientConnected(MqttConnectionType.Response) &&
                   IsClientConnected(MqttConnectionType.Alert) &&
                   IsClientConnected(MqttConnectionType.Retained);
        }
        #endregion

        #region Helpers
        private void ClearClients()
        {
            RequestClient = null;
            ResponseClient = null;
            AlertClient = null;
            RetainedClient = null;
        }

        private void ClearDisconnectActions()
        {
            DisconnectActionRequestClient = null;
            DisconnectActionResponseClient = null;
            DisconnectActionAlertClient = null;
            DisconnectActionRetainedClient = null;
        }

        /// <summary>
        /// Attempts are incremented without locking from the disconnect event path, and the entry
        /// is removed once its client reconnects.
        /// </summary>
        private class ReconnectingClientInfo(IMqttClient client)
        {
            public IMqttClient Client { get; } = client;
            public int ReconnectionAttempts { get; set; }
        }

        #endregion
    }
}
