/*
 * Keeps four MQTTnet clients (request, response, alert, retained) connected to one broker, all
 * built from one MqttSettings. Publishing goes only through the request client and subscribing
 * only through the other three, while messages received by any of them go to the registered
 * IMessageHandler<MqttResponseData> chain. The expected order is Init to build the reconnection
 * timer, CreateClient to make the clients and store the settings, then ConnectClientAsync; Close
 * or DisconnectAndClearAllClientInfoAsync undoes all of it. When a client drops while reconnecting
 * is enabled, its disconnect handler queues it in WaitingToReconnectClients and starts a timer
 * that retries every queued client each minute. A shared 0/1 flag switched with Interlocked
 * decides which disconnection is reported as the first and which reconnection as the last.
 */
using BlushingPenguin.JsonPath;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Exceptions;
using MQTTnet.Formatter;
using MQTTnet.Packets;
using MQTTnet.Protocol;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Base.Statistics;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;

public class MqttConnection : IConnection, IListenerManager
{
    /// <summary>
    /// Interval of the reconnection timer, set in Init; with the timer's default auto-reset it
    /// fires every 60 seconds until stopped.
    /// </summary>
    private const int ReconnectWindowMs = 60000;
    /// <summary>
    /// Cap on ReconnectionAttempts per client, counted in ClientConnClosed; once one client's count
    /// exceeds this, the shared timer is stopped.
    /// </summary>
    private const int MaxRetryCount = 60;
    /// <summary>
    /// Upper bound on how long ClientMqttMsgPublishReceived waits for the acknowledgement before
    /// handing the message to handlers; the acknowledgement may still finish later.
    /// </summary>
    private const int ReceivedMessageMaxWaitTimeBeforeHandlingSeconds = 5;
    /// <summary>
    /// Timeout for the acknowledgement itself, enforced through a cancellation token in
    /// AcknowledgeReceivedMessageAsync.
    /// </summary>
    private const int ReceivedMessageMaxAcknowledgementTimeSeconds = 100;

    /// <summary>
    /// 0 while no outage is being reported, 1 after the first client of an outage has been reported
    /// lost. It is changed only by Interlocked calls, so concurrent disconnect and reconnect
    /// handlers agree on a single first and last event.
    /// </summary>
    private int _isDisconnected;

    public MqttConnection(bool useStrictMqttClientRemoteCertValidation)
    {
        // When true, ConnectAsync validates the broker certificate against the configured CA; when
        // false it accepts any server certificate.
        UseStrictMqttClientRemoteCertValidation = useStrictMqttClientRemoteCertValidation;
    }

    #region Fields/Properties

    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType!);

    /// <summary>
    /// One factory serves all four clients made by CreateClientInternal.
    /// </summary>
    private MqttFactory ClientFactory { get; } = new();

    private bool UseStrictMqttClientRemoteCertValidation { get; }
    private IMqttClient RequestClient { get; set; }
    private IMqttClient ResponseClient { get; set; }
    private IMqttClient AlertClient { get; set; }
    private IMqttClient RetainedClient { get; set; }

    /// <summary>
    /// Clients currently being retried, keyed by their MQTT client ID such as "dev--request". An
    /// entry is added on a client's first drop of an outage and removed by the timer handler once
    /// that client reconnects.
    /// </summary>
    private ConcurrentDictionary<string, ReconnectingClientInfo> WaitingToReconnectClients { get; } = new();

    /// <summary>
    /// The exact delegate instances attached in CreateClient are kept so CleanUpClientAsync can
    /// detach them; a newly written lambda would not unsubscribe.
    /// </summary>
    private Func<MqttClientDisconnectedEventArgs, Task> DisconnectActionRequestClient { get; set; }
    private Func<MqttClientDisconnectedEventArgs, Task> DisconnectActionResponseClient { get; set; }
    private Func<MqttClientDisconnectedEventArgs, Task> DisconnectActionAlertClient { get; set; }
    private Func<MqttClientDisconnectedEventArgs, Task> DisconnectActionRetainedClient { get; set; }

    /// <summary>
    /// Ordered handler chain; HandleReceivedMessageAsync tries the handlers in insertion order and
    /// stops at the first that reports the message as handled.
    /// </summary>
    private List<IMessageHandler<MqttResponseData>> ResponseHandlers { get; } = new();

    private MqttSettings Settings { get; set; }
    /// <summary>
    /// Checks the request client alone, which is the first one CreateClient assigns.
    /// </summary>
    public bool HasExistingClient => RequestClient != null;
    /// <summary>
    /// Read by ClientConnClosed to decide whether a drop should be retried; cleared on teardown so
    /// deliberate disconnects are not retried.
    /// </summary>
    private bool AttemptToReconnectClient { get; set; }

    /// <summary>
    /// Created in Init and used without a null check by the reconnect logic, so Init has to run
    /// before any client can disconnect.
    /// </summary>
    private System.Timers.Timer ReconnectionTimer { get; set; }
    private Func<IListenerManager, EventArgs, Task> DisconnectionCallback { get; set; }
    private Func<IListenerManager, EventArgs, Task> ReconnectionCallback { get; set; }

    /// <summary>
    /// Pairs a queued client with the number of times its disconnect handler has run during the
    /// current outage.
    /// </summary>
    private class ReconnectingClientInfo
    {
        public ReconnectingClientInfo(IMqttClient client)
        {
            Client = client;
        }

        public IMqttClient Client { get; }
        public int ReconnectionAttempts { get; set; }
    }

    #endregion

    #region Public methods

    public virtual bool IsClientConnected(MqttConnectionType connectionType)
    {
        // Unknown connection types throw from GetClientByConnectionType rather than returning
        // false.
        IMqttClient client = GetClientByConnectionType(connectionType);
        return client != null && client.IsConnected;
    }

    public Task PublishAsync(string topic, IList<byte> message, int qos, bool retain = false)
    {
        return PublishAsync(topic, message, (byte)qos, retain);
    }

    public virtual async Task PublishAsync(string topic, IList<byte> message, byte qos, bool retain = false)
    {
        // Publishing is tied to the request client; when it is absent or offline the message is
        // dropped after logging, with no exception to the caller.
        if (RequestClient == null || !RequestClient.IsConnected)
        {
            Log.Error($"Unable to publish message to {topic}: Request client is disconnected");
            return;
        }

        var publishSw = Stopwatch.StartNew();
        // The start and complete signals bracket the broker call so the statistics service can
        // track in-flight requests and their duration.
        StatisticsService.Instance.SignalApiInstanceRequestStart();

        await RequestClient
            .PublishBinaryAsync(topic, message, (MqttQualityOfServiceLevel)qos, retain).ConfigureAwait(false);

        // The byte count reported is the payload length, e.g. 256 for a 256-element list.
        HandlePostPublishStatistics(publishSw, message.Count);
    }

    public Task PublishAsync(string topic, Stream message, int qos, bool retain = false)
    {
        return PublishAsync(topic, message, (byte)qos, retain);
    }

    public virtual async Task PublishAsync(string topic, Stream message, byte qos, bool retain = false)
    {
        if (RequestClient == null || !RequestClient.IsConnected)
        {
            Log.Error($"Unable to publish message to {topic}: Request client is disconnected");
            return;
        }

        MqttApplicationMessage applicationMessage = new MqttApplicationMessageBuilder()
            .WithTopic(topic)
            .WithPayload(message)
            .WithRetainFlag(retain)
            .WithQualityOfServiceLevel((MqttQualityOfServiceLevel)qos)
            .Build();

        var publishSw = Stopwatch.StartNew();
        StatisticsService.Instance.SignalApiInstanceRequestStart();

        await RequestClient
           .PublishAsync(applicationMessage).ConfigureAwait(false);

        // Length is read after the publish, so the stream must support Length, which non-seekable
        // streams do not.
        HandlePostPublishStatistics(publishSw, message.Length);
    }

    /// <summary>
    /// Stops the stopwatch first so the reported time covers only the broker call, then reports
    /// completion, elapsed milliseconds and bytes sent.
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
        return SubscribeAsync(new[] { topic }, new[] { qos }, connectionType);
    }

    public Task SubscribeAsync(string[] topics, int[] qos, MqttConnectionType connectionType)
    {
        // Each int is narrowed to a byte with an unchecked cast; MQTT only defines QoS 0, 1 and 2.
        return SubscribeAsync(topics, qos.Select(q => (byte)q).ToArray(), connectionType);
    }
    
    public virtual async Task SubscribeAsync(string[] topics, byte[] qos, MqttConnectionType connectionType)
    {
        // Topics and QoS levels are paired by index, so empty input or arrays of different lengths
        // end the call quietly without subscribing anything.
        if (topics == null || topics.Length == 0 || qos == null || qos.Length == 0 || topics.Length != qos.Length)
        {
            return;
        }

        var topicsToLog = topics.Length == 1 ? topics[0] : string.Join(", ", topics);
        // Rejects the request connection type and any missing or offline client, logging the
        // reason.
        if (!CanSubscribe(connectionType, topicsToLog, out var client))
        {
            return;
        }

        // Zip builds one topic filter per topic, e.g. topics {"a","b"} with qos {0,1} give a at
        // QoS 0 and b at QoS 1, both sent in one subscribe request.
        var subscribeOpts = new MqttClientSubscribeOptions
        {
            TopicFilters = topics.Zip(qos, (topic, q) => new MqttTopicFilter
            {
                Topic = topic,
                QualityOfServiceLevel = (MqttQualityOfServiceLevel)q
            })
                .ToList()
        };

        await SubscribeInternalAsync(client, subscribeOpts, topicsToLog).ConfigureAwait(false);
    }

    private static async Task SubscribeInternalAsync(IMqttClient client, MqttClientSubscribeOptions subscribeOpts, string topicsToLog)
    {
        await client.SubscribeAsync(subscribeOpts).ConfigureAwait(false);
        Log.Debug($"Client {client.Options.ClientId} subscribed to {topicsToLog}");
    }

    public Task UnsubscribeAsync(string topic, MqttConnectionType connectionType)
    {
        return UnsubscribeAsync(new[] { topic }, connectionType);
    }

    public virtual async Task UnsubscribeAsync(string[] topics, MqttConnectionType connectionType)
    {
        if (topics == null || topics.Length == 0)
        {
            return;
        }

        // A joined topic list goes through TruncateTo(2000) only for logging; the full list is
        // still sent to the broker.
        var topicsToLog = topics.Length == 1 ? topics[0] : string.Join(", ", topics).TruncateTo(2000);
        if (!CanUnsubscribe(connectionType, topicsToLog, out var client))
        {
            return;
        }

        var unsubscribeOpts = new MqttClientUnsubscribeOptions
        {
            TopicFilters = topics.ToList()
        };

        await UnsubscribeInternalAsync(client, unsubscribeOpts, topicsToLog).ConfigureAwait(false);
    }

    private static async Task UnsubscribeInternalAsync(IMqttClient client, MqttClientUnsubscribeOptions unsubscribeOpts, string topicsToLog)
    {
        await client.UnsubscribeAsync(unsubscribeOpts).ConfigureAwait(false);
        Log.Debug($"Client {client.Options.ClientId} unsubscribed from {topicsToLog}");
    }

    /// <summary>
    /// Starts from a not-registered state and only upgrades it once settings with an address and
    /// all four clients exist.
    /// </summary>
    public HealthCheckState GetHealthState()
    {
        var healthState = new HealthCheckState
        {
            Status = false,
            ComponentId = ComponentType.MqttServerInstance.ToString(),
            ComponentType = ComponentType.MqttServerInstance,
            Name = ComponentType.MqttServerInstance.ToString(),
            ErrorMessage = "Not registered to MQTT server",
            InstanceState = ProtocolInstanceState.NotRegistered,
        };

        if (string.IsNullOrEmpty(Settings?.ApiIpAddress) || RequestClient == null || ResponseClient == null || AlertClient == null || RetainedClient == null)
        {
            return healthState;
        }

        // Array order matters: below, each position is cast to MqttConnectionType to name the
        // offline clients, so the order must follow that enum's numeric values.
        bool[] connectedStates =
        {
            RequestClient.IsConnected,
            ResponseClient.IsConnected,
            AlertClient.IsConnected,
            RetainedClient.IsConnected,
        };

        if (connectedStates.All(t => t))
        {
            healthState.Status = true;
            healthState.ErrorMessage = null;
            healthState.InstanceState = ProtocolInstanceState.Connected;
        }
        else if (connectedStates.All(t => !t))
        {
            healthState.ErrorMessage = "All clients disconnected from MQTT server";
            healthState.InstanceState = ProtocolInstanceState.Disconnected;
        }
        else
        {
            // Pairs each state with its index and keeps the disconnected ones. With two clients
            // down the message reads "2 clients disconnected from MQTT server: " followed by their
            // two type names; with one, the plural s is dropped.
            var disconnectedConnectionTypes = connectedStates
                .Select((isConnected, idx) => (isConnected, idx))
                .Where(p => !p.isConnected)
                .Select(p => ((MqttConnectionType)p.idx).ToString())
                .ToList();

            healthState.ErrorMessage = $"{disconnectedConnectionTypes.Count} client{(disconnectedConnectionTypes.Count == 1 ? "" : "s")} disconnected from MQTT server: {string.Join(", ", disconnectedConnectionTypes)}";
            healthState.InstanceState = ProtocolInstanceState.Disconnected;
        }

        healthState.Address = Settings.ApiIpAddress;
        // The broker address is only added after the early return, so an unconfigured connection
        // reports the bare component type as its ID.
        healthState.ComponentId = $"{ComponentType.MqttServerInstance}-{Settings.ApiIpAddress}";
        return healthState;
    }

    /// <summary>
    /// May be called with event types of <c>Disconnection</c> and <c>Reconnection</c> for <paramref name="listener"/>
    /// argument set to <c>null</c>
    /// </summary>
    public void AddListener(IMessageHandler listener, string eventName = null, Func<IListenerManager, EventArgs, Task> callback = null, int listenerPriorityForEvent = 0)
    {
        // Each named event holds a single callback, so a second registration replaces the first.
        // Any other event name, including null, falls through to message-handler registration.
        switch (eventName)
        {
            case "Disconnection":
                DisconnectionCallback = callback;
                return;

            case "Reconnection":
                ReconnectionCallback = callback;
                return;
        }

        // Handlers for other payload types are ignored. The Contains check keeps a handler from
        // being added twice and so from running twice per message.
        if (listener is not IMessageHandler<MqttResponseData> mqttMessageHandler)
        {
            return;
        }

        if (ResponseHandlers.Contains(mqttMessageHandler))
        {
            return;
        }

        ResponseHandlers.Add(mqttMessageHandler);
    }

    /// <summary>
    /// May be called with event types of <c>Disconnection</c> and <c>Reconnection</c> for the
    /// <paramref name="listener"/> argument being <c>null</c>
    /// </summary>
    public void RemoveListener(IMessageHandler listener, string eventName = null)
    {
        // Clearing a named event drops its callback whatever listener is passed.
        switch (eventName)
        {
            case "Disconnection":
                DisconnectionCallback = null;
                return;

            case "Reconnection":
                ReconnectionCallback = null;
                return;
        }

        if (listener is not IMessageHandler<MqttResponseData> mqttMessageHandler)
        {
            return;
        }

        if (!ResponseHandlers.Contains(mqttMessageHandler))
        {
            return;
        }

        ResponseHandlers.Remove(mqttMessageHandler);
    }

    public void Init()
    {
        // The interval is set but the timer is not started; ClientConnClosed starts it when a
        // client needs retrying.
        ReconnectionTimer = new System.Timers.Timer();
        ReconnectionTimer.Elapsed += ReconnectOnTimedEvent;
        ReconnectionTimer.Interval = ReconnectWindowMs;
    }

    public void Start()
    {
    }

    public void Close()
    {
        // The async teardown runs on the thread pool while this call blocks on it. This lets the
        // synchronous method wait without the continuation needing the caller's synchronization
        // context.
        Task
            .Run(DisconnectAndClearAllClientInfoAsync)
            .ConfigureAwait(false)
            .GetAwaiter()
            .GetResult();

        // The timer is disposed, not just stopped, so Init must run again before the instance is
        // reused.
        ReconnectionTimer?.Dispose();

        DisconnectionCallback = null;
        ReconnectionCallback = null;
    }

    public async Task DisconnectAndClearAllClientInfoAsync()
    {
        try
        {
            // Cleanup detaches each disconnect handler before disconnecting, so these deliberate
            // disconnects do not queue reconnection attempts.
            await CleanUpAllClientsAsync().ConfigureAwait(false);

            AttemptToReconnectClient = false;
            // Resets the outage flag so the next outage is again reported with a first
            // disconnection.
            Interlocked.Exchange(ref _isDisconnected, 0);

            RequestClient = null;
            ResponseClient = null;
            AlertClient = null;
            RetainedClient = null;

            DisconnectActionRequestClient = null;
            DisconnectActionResponseClient = null;
            DisconnectActionAlertClient = null;
            DisconnectActionRetainedClient = null;

            Settings = null;

            // Clearing the queue and stopping the timer keeps a pending tick from trying to
            // reconnect clients that were just disposed.
            WaitingToReconnectClients.Clear();
            ReconnectionTimer?.Stop();
        }
        catch (Exception ex)
        {
            Log.Error("Exception when disconnecting clients and clearing related info", ex);
        }
    }

    private async Task CleanUpAllClientsAsync()
    {
        // The four clients are torn down in parallel; CleanUpClientAsync skips any that were never
        // created.
        await Task.WhenAll(
                CleanUpClientAsync(RequestClient, DisconnectActionRequestClient),
                CleanUpClientAsync(ResponseClient, DisconnectActionResponseClient),
                CleanUpClientAsync(AlertClient, DisconnectActionAlertClient),
                CleanUpClientAsync(RetainedClient, DisconnectActionRetainedClient))
            .ConfigureAwait(false);
    }

    private static async Task CleanUpClientAsync(IMqttClient client, Func<MqttClientDisconnectedEventArgs, Task> clientDisconnectAction)
    {
        if (client == null)
        {
            return;
        }

        // Removing the stored delegate first means the disconnect below does not run
        // ClientConnClosed.
        if (clientDisconnectAction != null)
        {
            client.DisconnectedAsync -= clientDisconnectAction;
        }

        // Only connected clients are told to disconnect; every non-null client is disposed either
        // way.
        if (client.IsConnected)
        {
            await client.DisconnectAsync().ConfigureAwait(false);
        }

        client.Dispose();
    }

    public bool CreateClient(MqttSettings settings)
    {
        // Clients are created in a fixed order, and the method returns false at the first failure.
        // Settings is only stored at the end, so ConnectClientAsync needs this method to have
        // returned true.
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
            Log.Error("Alert client creation failed");
            return false;
        }

        // Client message received handlers
        RequestClient.ApplicationMessageReceivedAsync += ClientMqttMsgPublishReceived;
        // All four clients share one receive handler, which tells retained messages apart by flag
        // or by receiving client ID.
        ResponseClient.ApplicationMessageReceivedAsync += ClientMqttMsgPublishReceived;
        AlertClient.ApplicationMessageReceivedAsync += ClientMqttMsgPublishReceived;
        RetainedClient.ApplicationMessageReceivedAsync += ClientMqttMsgPublishReceived;

        // Client disconnection handlers
        DisconnectActionRequestClient = (_) => ClientConnClosed(RequestClient);
        // Each lambda reads the property when the event fires, so ClientConnClosed receives
        // whatever client that property holds at that moment.
        DisconnectActionResponseClient = (_) => ClientConnClosed(ResponseClient);
        DisconnectActionAlertClient = (_) => ClientConnClosed(AlertClient);
        DisconnectActionRetainedClient = (_) => ClientConnClosed(RetainedClient);

        // Attaching the stored delegates, not new lambdas, lets CleanUpClientAsync remove them
        // later.
        RequestClient.DisconnectedAsync += DisconnectActionRequestClient;
        ResponseClient.DisconnectedAsync += DisconnectActionResponseClient;
        AlertClient.DisconnectedAsync += DisconnectActionAlertClient;
        RetainedClient.DisconnectedAsync += DisconnectActionRetainedClient;

        Settings = settings;
        return true;
    }

    private IMqttClient CreateClientInternal(MqttSettings settings)
    {
        try
        {
            // A factory exception is logged and turned into null, which CreateClient treats as
            // failure.
            return ClientFactory.CreateMqttClient();
        }
        catch (Exception ex)
        {
            Log.Error($"Exception when creating client at {settings?.ApiIpAddress}", ex);
            return null;
        }
    }

    public async Task<bool> ConnectClientAsync(bool keepClientAndReconnect)
    {
        // Stored before connecting, so a client that drops during the attempt is retried only when
        // the caller asked to keep clients.
        AttemptToReconnectClient = keepClientAndReconnect;
        // The four clients connect concurrently with IDs derived from the configured one, e.g.
        // "dev" becomes "dev--request", "dev--response", "dev--alert" and "dev--retained".
        var connectionResults = await Task.WhenAll(
                ConnectAsync(RequestClient, Settings.ClientId + "--request", Settings, keepClientAndReconnect),
                ConnectAsync(ResponseClient, Settings.ClientId + "--response", Settings, keepClientAndReconnect),
                ConnectAsync(AlertClient, Settings.ClientId + "--alert", Settings, keepClientAndReconnect),
                ConnectAsync(RetainedClient, Settings.ClientId + "--retained", Settings, keepClientAndReconnect))
            .ConfigureAwait(false);

        // Full success turns reconnection on even when keepClientAndReconnect was false, so later
        // drops are retried.
        if (connectionResults.All(r => r))
        {
            AttemptToReconnectClient = true;
            return true;
        }

        Log.Warn("Client connection to MQTT server failed");
        // On partial failure without keepClientAndReconnect, every client is disconnected and all
        // state including Settings is cleared, so CreateClient must run again. With it, the
        // clients and settings are kept.
        if (!keepClientAndReconnect)
        {
            await DisconnectAndClearAllClientInfoAsync().ConfigureAwait(false);
        }

        return false;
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
            // An empty or unparsable MQTTVersion falls back to MQTT 3.1.1; a name such as "V500"
            // selects MQTT 5.
            var protocolVersion = string.IsNullOrWhiteSpace(settings.MQTTVersion) || !Enum.TryParse(settings.MQTTVersion, out MqttProtocolVersion version)
                ? MqttProtocolVersion.V311
                : version;

            // KeepAlive is read as seconds. WithoutThrowOnNonSuccessfulConnectResponse stops a
            // broker's refusal from being raised as an exception by the connect call.
            MqttClientOptionsBuilder builder = new MqttClientOptionsBuilder()
                .WithClientId(clientId)
                .WithTcpServer(settings.ApiIpAddress, settings.Port)
                .WithCredentials(settings.ApiKey, settings.ApiSecret)
                .WithCleanSession(settings.CleanSession)
                .WithProtocolVersion(protocolVersion)
                .WithoutThrowOnNonSuccessfulConnectResponse()
                .WithKeepAlivePeriod(TimeSpan.FromSeconds(settings.KeepAlive));

            // Only the request client carries a last will. If its connection ends without a clean
            // disconnect, the broker publishes the retained payload below on the status topic for
            // Settings.ClientId.
            if (client == RequestClient)
            {
                string willTopic = BuildLWTTopic(Settings.ClientId, Settings.TenantId);
                string payloadStr = BuildLWTPayload(Settings.ClientId);
                
                builder
                    .WithWillTopic(willTopic)
                    .WithWillPayload(payloadStr)
                    .WithWillRetain(true);
            }

            // TLS enabled
            if (settings.Certificate != null || settings.CaCertificate != null)
            {
                // TLS is used when either certificate is configured. Certificates arrive as base64
                // text and are decoded here, with a password used only when one is set.
                X509Certificate2 clientCert = null;
                X509Certificate2 caCert = null;
                if (settings.Certificate != null)
                {
                    // A client certificate without a CA certificate is rejected before any
                    // connection attempt.
                    if (settings.CaCertificate == null)
                    {
                        Log.Error($"Failed to connect client {clientId} - Client certificate was provided, but CA certificate is missing");
                        return false;
                    }

                    var clientCertBytes = Convert.FromBase64String(settings.Certificate.Content);
                    clientCert = string.IsNullOrEmpty(settings.CertificatePassword)
                        ? new X509Certificate2(clientCertBytes)
                        : new X509Certificate2(clientCertBytes, settings.CertificatePassword);
                }

                if (settings.CaCertificate != null)
                {
                    var caCertBytes = Convert.FromBase64String(settings.CaCertificate.Content);
                    caCert = string.IsNullOrEmpty(settings.CaCertificatePassword)
                        ? new X509Certificate2(caCertBytes)
                        : new X509Certificate2(caCertBytes, settings.CaCertificatePassword);
                }

                Func<MqttClientCertificateValidationEventArgs, bool> certVerifierCallback;
                // Strict mode checks the broker certificate against the configured CA, with the
                // broker address as the expected host; otherwise the callback accepts every
                // certificate.
                if (UseStrictMqttClientRemoteCertValidation)
                {
                    var serverCertHandler = new CertificateHandler($"[Server {settings.ApiIpAddress}:{settings.Port}] <- [MQTT Client]");
                    serverCertHandler.EnforceStrictCACertValidation = true;
                    serverCertHandler.AddCACertificate(caCert);
                    certVerifierCallback = args => serverCertHandler.VerifyCertificate(args.Certificate, args.Chain, args.SslPolicyErrors, settings.ApiIpAddress);
                }
                else
                {
                    certVerifierCallback = _ => true;
                }

                SslProtocols sslProtocolVersion;
                // Parsing uses SslProtocols names. Missing or unparsable values, and anything
                // numerically below Tls12 such as Tls11 or None, become Tls12, while Tls13 is
                // kept.
                if (string.IsNullOrWhiteSpace(settings.TLSVersion) || !Enum.TryParse(settings.TLSVersion, out sslProtocolVersion))
                {
                    sslProtocolVersion = SslProtocols.Tls12;
                }
                else if (sslProtocolVersion < SslProtocols.Tls12)
                {
                    Log.Warn($"SSL version in settings for MQTT server at {settings.ApiIpAddress} is obsolete, defaulting to {SslProtocols.Tls12}");
                    sslProtocolVersion = SslProtocols.Tls12;
                }

                // The client certificate is attached only when one was configured; the CA
                // certificate is used only by the strict validator above.
                builder.WithTlsOptions(tlsOpts =>
                {
                    tlsOpts.WithSslProtocols(sslProtocolVersion);
                    tlsOpts.WithCertificateValidationHandler(certVerifierCallback);
                    if (clientCert != null)
                    {
                        tlsOpts.WithClientCertificates(new List<X509Certificate2> { clientCert });
                    }
                });
            }

            var mqttClientOpts = builder.Build();
            // Any exception, including base64 or certificate decoding errors above, is logged and
            // reported as false.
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

    /// <summary>
    /// Example: tenant "t1" and client "dev" give a topic starting with "t1/" and ending with
    /// "/dev"; a blank tenant leaves the prefix out.
    /// </summary>
    private static string BuildLWTTopic(string clientId, string tenantId)
        => $"{(!string.IsNullOrWhiteSpace(tenantId) ? $"{tenantId}/" : string.Empty)}SOTICONNECT/clients/status/json/{clientId}";

    /// <summary>
    /// Doubled braces in the interpolated string emit literal JSON braces around the inserted
    /// client ID.
    /// </summary>
    private static string BuildLWTPayload(string clientId)
        => $"{{\"From\": \"{clientId}\", \"Id\": \"Disconnected\", \"Resource\": {{\"Id\": \"{clientId}\", \"Type\": \"Generic MQTT PA\"}}}}";

    private async Task ClientMqttMsgPublishReceived(MqttApplicationMessageReceivedEventArgs e)
    {
        try
        {
            Log.Debug($"Received topic = {e.ApplicationMessage.Topic}");

            // Turning off automatic acknowledgement lets the acknowledgement start here and run
            // alongside handling rather than after it.
            e.AutoAcknowledge = false;

            Task awaitAckTask = AcknowledgeReceivedMessageAsync(e);
            Task delayTask = Task.Delay(TimeSpan.FromSeconds(ReceivedMessageMaxWaitTimeBeforeHandlingSeconds));

            // Handling begins as soon as the acknowledgement completes or after 5 seconds,
            // whichever comes first; a slower acknowledgement keeps running in the background up
            // to its 100-second limit.
            await Task
                .WhenAny(awaitAckTask, delayTask)
                .ConfigureAwait(false);

            string cid = RetainedClient?.Options?.ClientId;
            // A message counts as retained if the broker set the retain flag or if it arrived on
            // the retained client, identified by comparing client IDs.
            var isRetainedMessage = e.ApplicationMessage.Retain || (!string.IsNullOrWhiteSpace(cid) && e.ClientId == cid);
            var mqttResponseData = new MqttResponseData(e.ApplicationMessage.Topic, e.ApplicationMessage.PayloadSegment.Array, isRetainedMessage);
            if (mqttResponseData.IsRetainedMessage)
            {
                // In this case, we should await handler processing to ensure the MQTT message is processed prior
                // to subsequent publishes to the subscribed topic. Example: Whilst attempting to add a device,
                // we clear the latest message for the Get LOB Info request command prior to sending the request.
                await HandleReceivedMessageAsync(mqttResponseData).ConfigureAwait(false);
            }
            else
            {
                // Intentionally not awaited
                Task.Run(async () => await HandleReceivedMessageAsync(mqttResponseData).ConfigureAwait(false));
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Exception when processing received message on topic {e?.ApplicationMessage?.Topic}", ex);
        }
    }

    private static async Task AcknowledgeReceivedMessageAsync(MqttApplicationMessageReceivedEventArgs e)
    {
        // Every failure is logged here and never rethrown, since ClientMqttMsgPublishReceived
        // waits on this task only through WhenAny and never observes its exception.
        try
        {
            // The token source caps the acknowledgement at 100 seconds and is disposed once the
            // await completes.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(ReceivedMessageMaxAcknowledgementTimeSeconds));
            await e.AcknowledgeAsync(cts.Token).ConfigureAwait(false);
        }
        catch (MqttCommunicationException mqttCommEx)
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
        // Handlers run one after another. The first one returning true ends the chain; if none
        // does, the message is dropped.
        foreach (IMessageHandler<MqttResponseData> handler in ResponseHandlers)
        {
            if (await handler.HandleMessageAsync(mqttResponseData, this).ConfigureAwait(false))
            {
                return;
            }
        }
    }

    #endregion

    #region Private helper methods

    private async Task ClientConnClosed(IMqttClient client)
    {
        // Reconnection is off until ConnectClientAsync enables it and after teardown, so drops in
        // those states are ignored.
        if (!AttemptToReconnectClient)
        {
            return;
        }

        if (client == null)
        {
            Log.Error("Reconnect request from unknown MQTT client. Ignored");
            return;
        }

        string clientId = client.Options.ClientId;
        if (string.IsNullOrWhiteSpace(clientId))
        {
            Log.Error("Missing client ID for reconnecting MQTT client. Ignoring");
            return;
        }

        Log.Info($"Client {clientId} disconnected or failed to reconnect");

        // TryAdd succeeds only on the first drop of a client ID while it is not queued, so the
        // disconnection callback fires once per client per outage. TrySetDisconnected marks only
        // the first such client across all four as the first disconnection.
        if (WaitingToReconnectClients.TryAdd(clientId, new ReconnectingClientInfo(client)))
        {
            // New attempt to reconnect managed client
            var clientConnectionType = GetClientConnectionType(client);
            var isFirstDisconnection = TrySetDisconnected();

            // The callback runs on the thread pool so it does not hold up the MQTTnet disconnect
            // event.
            Task.Run(async () => await DisconnectionCallback.Invoke(this, new MqttDisconnectOrReconnectEventArgs(clientConnectionType, isFirstDisconnection, false)).ConfigureAwait(false));
        }

        // GetOrAdd returns the entry just added or the existing one, so repeated drops of the same
        // client share one counter.
        ReconnectingClientInfo retryClientInfo = WaitingToReconnectClients.GetOrAdd(clientId, new ReconnectingClientInfo(client));

        // Attempt on-going to reconnect managed client
        retryClientInfo.ReconnectionAttempts = retryClientInfo.ReconnectionAttempts + 1;
        // The counter grows each time this handler runs for the client. On the 61st run the timer
        // is stopped, which also halts retries for every other queued client.
        if (retryClientInfo.ReconnectionAttempts > MaxRetryCount)
        {
            Log.Warn($"Maximum reconnection attempts reached, will no longer attempt to reconnect client {clientId}");
            ReconnectionTimer.Stop();
            return;
        }

        // The first retry happens one interval later in ReconnectOnTimedEvent, which retries every
        // queued client in the same pass.
        ReconnectionTimer.Start();
    }

    /// <summary>
    /// Declared async void to fit the Elapsed signature, so the timer does not wait for a pass to
    /// finish before its next tick.
    /// </summary>
    private async void ReconnectOnTimedEvent(object source, ElapsedEventArgs e)
    {
        // Enumerating a ConcurrentDictionary tolerates the removals made inside the loop.
        foreach ((string clientId, ReconnectingClientInfo reconnectInfo) in WaitingToReconnectClients)
        {
            IMqttClient client = reconnectInfo.Client;

            Log.Debug($"Reconnecting client {clientId}, attempt {reconnectInfo.ReconnectionAttempts}");

            // Reconnects with the stored Settings and the dictionary key as client ID, which is
            // the ID the client was first connected with.
            if (await ConnectAsync(client, clientId, Settings).ConfigureAwait(false))
            {
                // The TryRemove guard lets only one pass report a given client's return.
                if (WaitingToReconnectClients.TryRemove(clientId, out _))
                {
                    var clientConnectionType = GetClientConnectionType(client);
                    // isLastReconnection is true only when all four clients are up and this call
                    // is the one that switches the outage flag back to 0.
                    var isLastReconnection = AllClientsAreConnected() && TrySetReconnected();

                    Task.Run(async () => await ReconnectionCallback.Invoke(this, new MqttDisconnectOrReconnectEventArgs(clientConnectionType, false, isLastReconnection)).ConfigureAwait(false));
                }

                // The timer keeps ticking until every queued client is back.
                if (WaitingToReconnectClients.IsEmpty)
                {
                    ReconnectionTimer.Stop();
                }
            }
            else
            {
                // Subsequent reconnection attempts are batched in an elapsed event handler
                Log.Error($"Client {clientId} reconnect attempt failed");
            }
        }
    }

    /// <summary>
    /// Any client that is not the request, response or alert client, including null, is reported as
    /// Retained.
    /// </summary>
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
        if (client == AlertClient)
        {
            return MqttConnectionType.Alert;
        }

        return MqttConnectionType.Retained;
    }

    private IMqttClient GetClientByConnectionType(MqttConnectionType connectionType)
    {
        // Values outside the four known types throw ArgumentOutOfRangeException.
        return connectionType switch
        {
            MqttConnectionType.Request => RequestClient,
            MqttConnectionType.Response => ResponseClient,
            MqttConnectionType.Alert => AlertClient,
            MqttConnectionType.Retained => RetainedClient,
            _ => throw new ArgumentOutOfRangeException(nameof(connectionType), connectionType, $"Unsupported connection type: {connectionType}")
        };
    }

    private bool CanSubscribe(MqttConnectionType connectionType, string topicsToLog, out IMqttClient client)
    {
        return CanSubscribeOrUnsubscribe(connectionType, topicsToLog, true, out client);
    }

    private bool CanUnsubscribe(MqttConnectionType connectionType, string topicsToLog, out IMqttClient client)
    {
        return CanSubscribeOrUnsubscribe(connectionType, topicsToLog, false, out client);
    }

    private bool CanSubscribeOrUnsubscribe(MqttConnectionType connectionType, string topicsToLog, bool isSubscribe, out IMqttClient client)
    {
        client = null;

        string actionType = isSubscribe ? "subscribe to" : "unsubscribe from";

        // The request client is reserved for publishing, so only the other three types may
        // subscribe or unsubscribe.
        if (connectionType is not (MqttConnectionType.Response or MqttConnectionType.Alert or MqttConnectionType.Retained))
        {
            Log.Error($"Unable to {actionType} topics ({topicsToLog}): Connection type {connectionType} is not supported for subscribing or unsubscribing");
            return false;
        }

        client = GetClientByConnectionType(connectionType);
        // Offline clients are refused with a warning instead of letting the library call run.
        if (client == null || !client.IsConnected)
        {
            Log.Warn($"Unable to {actionType} topics ({topicsToLog}): {connectionType} client is disconnected");
            return false;
        }

        return true;
    }

    private bool TrySetDisconnected()
    {
        // Compare-exchange from 0 to 1 returns true for exactly one caller per outage: the first
        // to find the flag at 0.
        return Interlocked.CompareExchange(ref _isDisconnected, 1, 0) == 0;
    }

    private bool TrySetReconnected()
    {
        // The reverse switch from 1 to 0 returns true only if an outage had been marked, so a
        // reconnection without a reported disconnection is never flagged as the last.
        return Interlocked.CompareExchange(ref _isDisconnected, 0, 1) == 1;
    }

    private bool AllClientsAreConnected()
    {
        // Short-circuits at the first client that is missing or offline.
        return IsClientConnected(MqttConnectionType.Request)
               && IsClientConnected(MqttConnectionType.Response)
               && IsClientConnected(MqttConnectionType.Alert)
               && IsClientConnected(MqttConnectionType.Retained);
    }

    #endregion
}
