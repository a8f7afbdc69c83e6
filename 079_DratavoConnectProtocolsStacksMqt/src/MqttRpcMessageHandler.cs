using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Channels;
using BlushingPenguin.JsonPath;
using MQTTnet.Protocol;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.JsonParser;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Base.Statistics;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions;
using Dratavo.Connect.Protocols.Stacks.MqttRpc.Utilities;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.Connect.Protocols.Stacks.MqttRpc;

/// <summary>
/// Message handler class for Mqtt-Rpc stack.
/// </summary>
public class MqttRpcMessageHandler(int numRetainedMessageProcessingTasks)
    : BaseMessageHandler<MqttRpcApi, MqttRpcMessageDefinition>(MqttRpcStateObject.Instance)
{
    private static readonly ILogWrapper Log =
        GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType);

    private readonly SemaphoreSlim disconnectionLock = new(1, 1);

    /// <summary>
    /// Gets a dictionary of currently known devices, which are currently considered connected and/or have pending responses to commands.
    /// </summary>
    private ConcurrentDictionary<string, DeviceBasicInfo> Devices { get; } = new();

    /// <summary>
    /// Gets a concurrent dictionary of active file download hashes, used for mapping callback results to resources.
    /// </summary>
    /// <remarks>
    /// This dictionary is used to track file downloads initiated through the MQTT-RPC protocol. When a download is started,
    /// the file hash from File Store is added, mapped to the file name. Upon download completion or failure notifications from
    /// the device, the hash is used to look up the corresponding file name, which is then passed to helper methods to build up
    /// an alert relevant to the download.
    /// The hash is also used to clean up the dictionary.
    /// </remarks>
    private ConcurrentDictionary<string, string> Files { get; } = new();

    /// <summary>
    /// Gets the list of queue worker tasks for processing incoming messages.
    /// </summary>
    private List<Task> QueueTasks { get; } = [];

    /// <summary>
    /// Overall semaphore acting as a mutex controlling the transition changes for all incoming devices. One at at time.
    /// </summary>
    private SemaphoreSlim TransitionsSem { get; } = new(1);

    /// <summary>
    /// Gets a thread-safe collection of currently subscribed MQTT topics.
    /// </summary>
    private ConcurrentDictionary<string, MqttConnectionType> CurrentlySubscribedTopics { get; } = new();

    #region Fields

    private MqttConnection? MqttConnection { get; set; }
    private JsonRpcHandler? JsonRpcHandler { get; set; }
    private int NumRetainedMessageProcessingTasks => numRetainedMessageProcessingTasks;
    private Channel<MqttResponseData> RetainedMessageChannel { get; set; } = null!;

    /// <summary>
    /// Wait for any pending DRATAVO MQTT messages for X ms before applying registration defs.
    /// </summary>
    private const int WaitTimeBeforeApplyingRegistrationDefsMs = 3000;
    private System.Timers.Timer? ApplyRegistrationDefsTimer { get; set; } = null;

    private NewDeviceHelper? NewDeviceHelper { get; set; }

    #endregion

    #region Constants

    /// <summary>
    /// Tenant Id used when no other tenant Id is available.
    /// </summary>
    internal const string DefaultTenantId = "zebra";

    /// <summary>
    /// Last segment of the topic used to send commands to a device.
    /// </summary>
    internal const string CommandTopicSuffix = "command";

    /// <summary>
    /// The Id of a Message Definition to communicate with PA only, no Client would receive this message.
    /// </summary>
    protected const string NewDevicesMessageId = "NewDevices";

    /// <summary>
    /// Register settings request message Id.
    /// </summary>
    protected const string RegisterSettingsMessageId = "RegisterAPISettings";

    /// <summary>
    /// Register settings request JSON segment.
    /// </summary>
    protected const string RegisterSettingsJsonSegmentId = "RegisterAPISettingsJson";

    /// <summary>
    /// Zebra alert message Id.
    /// </summary>
    protected const string AlertMessageId = "ZebraAlert";

    /// <summary>
    /// Register alert Id.
    /// </summary>
    protected const string RegisterAlertsMessageId = "ZebraRegisterAlerts";

    /// <summary>
    /// Delete local storage message Id.
    /// </summary>
    protected const string DeleteLocalStorageMessageId = "DeleteLocalStorage";

    /// <summary>
    /// Health state message Id.
    /// </summary>
    protected const string GetHealthState = "GetHealthState";

    /// <summary>
    /// Health state message Id.
    /// </summary>
    protected const string HealthState = "HealthState";

    /// <summary>
    /// Deploy cert message Id.
    /// </summary>
    protected const string DeployCert = "DeployCertificate";

    /// <summary>
    /// Activate cert message Id.
    /// </summary>
    protected const string ActivateCert = "ActivateCertificate";

    /// <summary>
    /// Cancel activate cert message Id.
    /// </summary>
    protected const string CancelActivateCert = "CancelCertificateActivation";

    /// <summary>
    /// MQTT1 root certificate file name.
    /// </summary>
    public const string Mqtt1RootCertName = "E:MQTT1_CA.NRD";

    /// <summary>
    /// MQTT1 client certificate file name.
    /// </summary>
    public const string Mqtt1ClientCertName = "E:MQTT1_CERT.NRD";

    /// <summary>
    /// The client key file storing the private key for device related to MQTT1 connection.
    /// </summary>
    public const string Mqtt1ClientKeyName = "E:MQTT1_KEY.NRD";

    /// <summary>
    /// MQTT2 root certificate file name.
    /// </summary>
    public const string Mqtt2RootCertName = "E:MQTT2_CA.NRD";

    /// <summary>
    /// MQTT2 client certificate file name.
    /// </summary>
    public const string Mqtt2ClientCertName = "E:MQTT2_CERT.NRD";

    /// <summary>
    /// The client key file storing the private key for device related to MQTT2 connection.
    /// </summary>
    public const string Mqtt2ClientKeyName = "E:MQTT2_KEY.NRD";

    /// <summary>
    /// WiFi root certificate file name.
    /// </summary>
    public const string WifiRootCertName = "E:CACERTSV.NRD";

    /// <summary>
    /// WiFi client certificate file name.
    /// </summary>
    public const string WifiClientCertName = "E:CERTCLN.NRD";

    /// <summary>
    /// The client key file storing the private key for device related to WiFi connection.
    /// </summary>
    public const string WifiClientKeyName = "E:PRIVKEY.NRD";

    /// <summary>
    /// WIRED root certificate file name.
    /// </summary>
    public const string WiredRootCertName = "E:WIRED_CA.NRD";

    /// <summary>
    /// WIRED client certificate file name.
    /// </summary>
    public const string WiredClientCertName = "E:WIRED_CERT.NRD";

    /// <summary>
    /// The client key file storing the private key for device related to WIRED connection.
    /// </summary>
    public const string WiredClientKeyName = "E:WIRED_KEY.NRD";

    /// <summary>
    /// JSON representation of a file.
    /// </summary>
    protected const string FileJsonKey = "File";

    /// <summary>
    /// JSON representation of a CA certificate.
    /// </summary>
    public const string CaCertJsonKey = "root-cert";

    /// <summary>
    /// JSON representation of a client certificate.
    /// </summary>
    public const string CertJsonKey = "client-cert";

    /// <summary>
    /// JSON representation of a private key.
    /// </summary>
    public const string CertKeyJsonKey = "client-key";

    /// <summary>
    /// JSON representation of connection1 server address field
    /// </summary>
    protected const string Connection1AddrJsonKey = "mqtt-conn1-server_address";

    /// <summary>
    /// Root certificate, client certificate and client key file names of MQTT connection 1.
    /// </summary>
    protected static List<string> Connection1 = [Mqtt1RootCertName, Mqtt1ClientCertName, Mqtt1ClientKeyName];

    /// <summary>
    /// Root certificate, client certificate and client key file names of MQTT connection 2.
    /// </summary>
    protected static List<string> Connection2 = [Mqtt2RootCertName, Mqtt2ClientCertName, Mqtt2ClientKeyName];

    /// <summary>
    /// Token used to store extracted payload after it has been resolved once, to avoid processing it again when sending a response to the device
    /// </summary>
    private const string ExistingPayloadTokenKey = "ExistingPayloadToken";

    #endregion

    #region Messages

    private void ProcessNewDevicesHelper(InputNG msg)
    {
        SendToServerConnectionHandler(msg, this);
    }

    #endregion

    #region Public methods and properties

    /// <inheritdoc/>
    public override void Init()
    {
        base.Init();

        // Initialize retained message queue as unbounded to ensure messages are not dropped
        RetainedMessageChannel = Channel.CreateUnbounded<MqttResponseData>();
    }

    /// <inheritdoc/>
    public override void Start()
    {
        base.Start();
        NewDeviceHelper?.Dispose();
        NewDeviceHelper = BuildNewDeviceHelper();

        // Spawn parallel tasks to process retained messages on subscription when cluster mode is enabled
        StartQueueProcessingTasks();
    }

    /// <inheritdoc/>
    public override void Close()
    {
        base.Close();

        // This blocks until the client is disconnected and all per-client state is cleared.
        DisconnectAndClearAllClientInfoAsync().ConfigureAwait(false).GetAwaiter().GetResult();

        ApplyRegistrationDefsTimer?.Dispose();
        NewDeviceHelper?.Dispose();

        // Clean up retained message channel
        RetainedMessageChannel?.Writer.TryComplete();

        QueueTasks.Clear();
    }

    private async Task DisconnectAndClearAllClientInfoAsync(bool lockHeld = false)
    {
        // The lock serializes disconnects, so that a close and a re-registration do not clear and
        // rebuild the state at the same time; a registration holds it already while it rebuilds.
        if (!lockHeld) await disconnectionLock.WaitAsync().ConfigureAwait(false);
        try
        {
            ApplyRegistrationDefsTimer?.Stop();

            await MqttConnection!.DisconnectAndClearAllClientInfoAsync().ConfigureAwait(false);

            // Clear subscribed topics list
            CurrentlySubscribedTopics.Clear();
            Devices.Clear();

            // Recreate new device helper, as its channel pipeline would be closed when it had disconnected before
            NewDeviceHelper?.Dispose();
            // A disposed helper cannot accept more devices, so a fresh one is built for the next
            // connection.
            NewDeviceHelper = BuildNewDeviceHelper();
        }
        finally
        {
            if (!lockHeld) disconnectionLock.Release();
        }
    }

    /// <inheritdoc/>
    public override Task<bool> HandleMessageAsync(ServerConnectionEvent data, IListenerManager sender)
    {
        if (data.EventType is ServerConnectionEventType.Ack)
        {
            // Server acknowledgements and engine connection changes are passed to the new device
            // helper, which uses them to pace the reporting of new devices.
            NewDeviceHelper?.OnAckReceived(data.AckId);
        }
        else if (data.EventType is ServerConnectionEventType.ActiveTeConnectionStatusChanged)
        {
            NewDeviceHelper?.OnTransactionEngineConnectionChange();
        }

        return base.HandleMessageAsync(data, sender);
    }

    /// <inheritdoc/>
    public override void AddConnection(IConnection connection, ConnectionType type = ConnectionType.TransactionEngine)
    {
        // Only ConnectionType.Mqtt takes this branch. It is stored locally and not passed to the
        // base class.
        if (type is not (ConnectionType.TransactionEngine or ConnectionType.None) and ConnectionType.Mqtt)
        {
            MqttConnection = (MqttConnection)connection;
            return;
        }
        base.AddConnection(connection, type);
    }

    /// <inheritdoc/>
    public override IConnection? GetConnection(ConnectionType type = ConnectionType.TransactionEngine)
    {
        return type == ConnectionType.Mqtt ? MqttConnection! : base.GetConnection(type);
    }

    /// <inheritdoc/>
    public override void RemoveConnection(ConnectionType type = ConnectionType.TransactionEngine)
    {
        // This mirrors AddConnection: only the Mqtt connection is held here.
        if (type is not (ConnectionType.TransactionEngine or ConnectionType.None) and ConnectionType.Mqtt)
        {
            MqttConnection = null;
            return;
        }
        base.RemoveConnection(type);
    }

    /// <summary>
    /// Setter for a JSON RPC Handler instance.
    /// </summary>
    /// <param name="handler">New Handler instance.</param>
    public void SetJsonRpcHandler(JsonRpcHandler handler) => JsonRpcHandler = handler;

    /// <inheritdoc />
    protected override InputNG ModifyBatchInputMessageBeforeHandling(InputNG batchMsg)
    {
        // MQTT RPC requires device IDs to be wrapped in quotes for JSON RPC method calls
        if (batchMsg.DeviceIdList is { Length: > 0 })
        {
            batchMsg.WrapResourceNumbersWithQuotes();
        }

        return batchMsg;
    }

    #endregion

    #region Health check methods
    /// <inheritdoc/>
   protected override async Task<ConcurrentDictionary<string, HealthCheckState>> FinalizeBuildingHealthCheckStateAsync(ConcurrentDictionary<string, HealthCheckState> state)
    {
        var healthState = MqttConnection.GetHealthState();
        state[healthState.ComponentId] = healthState;
        return state;
    }
    #endregion
    #region Cluster methods

    /// <inheritdoc />
    protected override BaseClusterSettingsNG? GetClusterSettingsFromClusterRoleChangeMessage(InputNG msg)
    {
        return SettingsParsingUtilities.ParseClusterSettings<MqttRpcClusterSettings>(msg);
    }

    /// <inheritdoc />
    protected override async Task<bool> TryChangeClusterRoleAsync(BaseClusterSettingsNG newClusterSettings,
        ClusterPaRole previousRole)
    {
        try
        {
            // The switch is on the previous role. Leaving ActiveSecondaryServer adds the retained
            // presence subscription. Leaving SecondaryServer drops it and forgets all devices.
            switch (previousRole)
            {
                case ClusterPaRole.Worker:
                    await SubscribeToAllRetainedMessagesAsync().ConfigureAwait(false);
                    break;
                case ClusterPaRole.Boss:
                    await UnsubscribeFromAllRetainedMessagesAsync().ConfigureAwait(false);
                    Devices.Clear();
                    break;
                default:
                    Log.Error($"Unrecognized cluster protocol adapter role: {newClusterSettings.ClusterRole}");
                    return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            Log.Error("Exception when changing cluster role", ex);
            return false;
        }
    }

    /// <inheritdoc />
    protected override async Task<InputNG> ProcessAssignedDeviceChangeAsync(
        ClusterAssignedDeviceInfoMessage assignedDeviceInfo)
    {
        var apiDefinitions = MqttRpcStateObject.Instance.Definitions;
        var settings = MqttRpcStateObject.Instance.GetSettings();

        // Only devices removed from this instance are unsubscribed. Newly assigned devices need no
        // action here.
        if (assignedDeviceInfo.DevicesToRemove?.Count > 0 && settings != null)
        {
            var success = await UnsubscribeFromDeviceResponseTopicsAsync(apiDefinitions, settings,
                    assignedDeviceInfo.DevicesToRemove)
                .ConfigureAwait(false);
            if (!success)
            {
                return Error("Failed to unsubscribe from device topics", false);
            }
        }

        return Success("Successfully unsubscribed from device topics");
    }
    #endregion

    #region BaseMessageHandler abstraction

    #region RegisterProtocolApi

    /// <inheritdoc/>
    protected override object? GetRegistrationSettingsFromInitializeMessage(
        InitializeProtocolMessage? initializeMsg,
        InputNG msg)
    {
        if (initializeMsg is null) return null;

        var registerSettingsArray =
            initializeMsg.GetAndDeserializeListOfSerializedItemsAs<MqttRpcSettings>(RegisterSettingsMessageId);
        return registerSettingsArray?.FirstOrDefault();
    }

    /// <inheritdoc/>
    protected override BaseClusterSettingsNG? GetClusterSettingsFromInitializeMessage(
        InitializeProtocolMessage? initializeMsg,
        InputNG msg)
    {
        return initializeMsg.GetItemAs<MqttRpcClusterSettings>("ClusterSettings");
    }

    /// <inheritdoc />
    protected override async Task<AddInstanceCredentialsResult> ValidateAndAddInstanceCredentialsDuringInitializationAsync(
        InputNG msg, MqttRpcApi? apiDefinitions, object? registrationSettings)
    {
        var result = new AddInstanceCredentialsResult();
        var registerApiSettings = (MqttRpcSettings?)registrationSettings;

        if (registerApiSettings is null)
        {
            result.NoInstancesToRegister = true;
            return result;
        }

        registerApiSettings.ClientId = MqttRpcStateObject.Instance.ComponentId;
        registerApiSettings.TenantId = GetTenantIdOrDefault(registerApiSettings);
        MqttRpcStateObject.Instance.AddOrUpdateSettings(msg.ApiId, registerApiSettings.ApiIpAddress,
            registerApiSettings);
        MqttRpcStateObject.Instance.RateLimitingModule.OnApiInstanceRegister(msg.ApiId,
            registerApiSettings.ApiIpAddress, apiDefinitions.RateLimitingOptions);

        // An existing client is torn down first, so the new settings replace it along with its
        // subscriptions and devices. The APIs are initialized at the same time, so the one set of
        // clients is torn down, created and connected under the lock, one API after another.
        using var clientsLock = await disconnectionLock.LockAsync().ConfigureAwait(false);
        if (MqttConnection.HasExistingClient)
        {
            // Only disconnect if there is an existing client, to avoid overwriting client state if not necessary
            await DisconnectAndClearAllClientInfoAsync(lockHeld: true);
        }

        if (!MqttConnection.CreateClient(registerApiSettings))
        {
            Log.Error("Failed to create MQTT client from API instance settings");
            result.InstancesHaveValidFormat = false;
            return result;
        }

        result.InstancesHaveValidFormat = true;
        if (!await MqttConnection.ConnectClientAsync(true).ConfigureAwait(false))
        {
            // An unreachable broker does not fail initialization. Its address is reported as
            // unreachable and reconnection is left to the connection.
            Log.Warn("Failed to connect to existing MQTT client during initialization, will attempt to reconnect");
            result.UnreachableApiInstanceAddresses = [registerApiSettings.ApiIpAddress];
        }

        Log.Debug("MQTT RPC PA initialization success");
        return result;
    }

    /// <inheritdoc />
    protected override async Task FinalizeInitializingProtocolAsync(InputNG msg, MqttRpcApi? apiDefinitions,
        object? registrationSettings, BaseClusterSettingsNG? clusterSettings)
    {
        // Under the lock, so that another API's initialization does not tear the clients down
        // while they subscribe.
        using var clientsLock = await disconnectionLock.LockAsync().ConfigureAwait(false);
        if (MqttConnection.HasExistingClient)
        {
            var settings = (MqttRpcSettings)registrationSettings!;
            // Subscriptions are made only if a client exists. Which topics are used depends on the
            // cluster role.
            await SubscribeToTopicsByClusterRoleAsync(settings, apiDefinitions).ConfigureAwait(false);
        }
    }

    /// <inheritdoc/>
    protected override SettingsNG? GetRegistrationSettingsFromRegistrationMessage(InputNG msg,
        MqttRpcApi? apiDefinitions)
    {
        if (msg.GetValue<JsonNode?>("Settings") is not { } jsonNode)
            return null;

        return JsonSerializer.Deserialize<MqttRpcSettings>(jsonNode, JsonSerializerOptions);
    }

    /// <inheritdoc />
    protected override async Task<bool> ValidateRegistrationAsync(InputNG msg, MqttRpcApi? apiDefinitions,
        SettingsNG? registrationSettings)
    {
        var settings = (MqttRpcSettings)registrationSettings!;

        // If cluster is enabled and the ipaddress is localhost or 127.0.0.1, return an error.
        if (MqttRpcStateObject.Instance.ClusterSettings != null && !string.IsNullOrWhiteSpace(settings.ApiIpAddress) &&
            URIHelper.IsLoopback(settings.ApiIpAddress))
        {
            Log.Error(
                "An MQTT server registered with a loopback address (localhost or 127.0.0.1) is not supported for protocol adapter clustering. Please use the fully qualified domain name (FQDN) when registering the server in DRATAVO Connect.");

            return false;
        }

        settings.ClientId = MqttRpcStateObject.Instance.ComponentId;
        settings.TenantId = GetTenantIdOrDefault(settings);

        using var clientsLock = await disconnectionLock.LockAsync().ConfigureAwait(false);
        if (MqttConnection.HasExistingClient)
        {
            // Only disconnect if there is an existing client, to avoid overwriting client state if not necessary
            await DisconnectAndClearAllClientInfoAsync(lockHeld: true).ConfigureAwait(false);
        }

        var isClientCreated = MqttConnection.CreateClient(settings);

        if (isClientCreated)
        {
            isClientCreated = await MqttConnection.ConnectClientAsync(false).ConfigureAwait(false);
        }

        return isClientCreated;
    }

    /// <inheritdoc />
    protected override InputNG FinalizeCreatingRegistrationResponse(InputNG msg, MqttRpcApi? apiDefinitions,
        SettingsNG? registrationSettings, InputNG rmsg)
    {
        var settings = (MqttRpcSettings)registrationSettings!;
        rmsg.Resource = JsonSerializer.SerializeToNode(settings, JsonSerializerOptions);

        Log.Debug($"Applying registration definitions after {WaitTimeBeforeApplyingRegistrationDefsMs}ms");
        // Subscriptions are delayed by 3000 ms so that pending messages arrive before the
        // registration definitions are applied. Each registration restarts the timer with a new
        // instance, so only the latest settings apply.
        ResetApplyRegistrationDefsTimer();
        ApplyRegistrationDefsTimer!.Elapsed += (_, _) => OnApplyRegistrationDefsTimerElapsedAsync(msg.ApiId, settings);
        ApplyRegistrationDefsTimer.Start();

        return rmsg;
    }

    /// <inheritdoc />
    protected override async Task<InputNG> ProcessDiscoverDevicesAsync(InputNG msg, MqttRpcApi? apiDefinitions)
    {
        // MQTT, automatically discovers new MQTT clients when devices connect to the MQTT broker
        return await Task.FromResult(Success("All new MQTT devices are discovered automatically"));
    }

    /// <inheritdoc />
    protected override async Task<InputNG> ProcessSearchNewDevicesAsync(InputNG msg, MqttRpcApi? apiDefinitions)
    {
        // MQTT, automatically discovers new MQTT clients when devices connect to the MQTT broker
        return await Task.FromResult(Success("All new MQTT devices are discovered automatically"));
    }

    /// <inheritdoc />
    protected override async Task<InputNG> ProcessBulkImportDevicesAsync(InputNG msg, MqttRpcApi apiDefinitions)
    {
        return await Task.FromResult(Error("Bulk import is not supported: all new MQTT devices are discovered automatically"));
    }

    /// <summary>
    /// The devices are reached through the one registered MQTT server, so its connection is what is reported:
    /// online when all clients are connected, offline otherwise.
    /// </summary>
    protected override async Task<InputNG> ProcessCheckDevicesConnectivityAsync(InputNG msg, MqttRpcApi apiDefinitions)
    {
        var settings = MqttRpcStateObject.Instance.GetSettings();
        if (settings is null)
        {
            return Error("Unable to check device connectivity: no MQTT server is registered");
        }

        var isConnected = MqttConnection?.AllClientsAreConnected() == true;
        List<string> instance = [settings.ApiIpAddress];
        SendToServerConnectionHandler(PACustomAlertHelper.BuildDeviceConnectivityUpdateMessage(apiDefinitions.Id, isConnected ? instance : null, isConnected ? null : instance), this, ConnectionType.TransactionEngine);
        return await Task.FromResult(Success("Device connectivity check finished"));
    }

    /// <inheritdoc />
    protected override async Task<InputNG> UpdateConnectRootCertificateForProtocolInstanceAsync(InputNG msg, MqttRpcApi apiDefinitions)
    {
        return await Task.FromResult(Error("Updating the Connect root certificate is not supported for MQTT-RPC servers"));
    }

    /// <inheritdoc />
    protected override async Task<InputNG> UpdateFileStoreRootCertificateForProtocolInstanceAsync(InputNG msg, MqttRpcApi apiDefinitions)
    {
        return await Task.FromResult(Error("Updating the File Store root certificate is not supported for MQTT-RPC servers"));
    }

    #endregion

    #region Alert Management

    private async void OnApplyRegistrationDefsTimerElapsedAsync(string apiId, MqttRpcSettings settings)
    {
        try
        {
            Log.Debug($"Applying registration definitions after timer event");
            await SubscribeToTopicsByClusterRoleAsync(settings, MqttRpcStateObject.Instance.Definitions)
                .ConfigureAwait(false);
            Log.Info("Successfully applied registration definitions");
        }
        catch (Exception e)
        {
            Log.Error("Exception when applying registration definitions", e);
        }
    }

    /// <summary>
    /// Resets the registration definitions timer.
    /// </summary>
    private void ResetApplyRegistrationDefsTimer()
    {
        ApplyRegistrationDefsTimer?.Stop();
        ApplyRegistrationDefsTimer?.Dispose();
        ApplyRegistrationDefsTimer = new System.Timers.Timer();
        // With AutoReset off, the timer fires only once.
        ApplyRegistrationDefsTimer.AutoReset = false;
        ApplyRegistrationDefsTimer.Interval = WaitTimeBeforeApplyingRegistrationDefsMs;
    }

    #endregion

    #region Device Command

    /// <summary>
    /// Processes a device action message by subscribing to the corresponding device response topic and starting command execution asynchronously.
    /// </summary>
    /// <param name="msg">The input message containing device action details and metadata</param>
    /// <param name="apiDefinitions">The MQTT RPC API definitions for the target device instance</param>
    /// <param name="messageDefinition">The specific message definition for this command</param>
    /// <returns>Null if starting an async task, Task&lt;InputNG&gt; representing the command execution result if not starting an async task, or an error response if the message is unknown or cannot be processed.</returns>
    /// <remarks>
    /// <para>
    /// This method performs the following operations:
    /// </para>
    /// <list type="number">
    /// <item><description>Retrieves message definitions for the specified message ID from the API definitions.</description></item>
    /// <item><description>Validates that device ID exists, and that the message is known in by the instance PA.</description></item>
    /// <item><description>Subscribes to the device-specific response topic to receive asynchronous command results.</description></item>
    /// <item><description>Starts another task for either <see cref="ExecuteCustomCommandFlowAsync(InputNG, Mqtt.Utilities.Definitions.MqttRpcMessageDefinition)"/> or <see cref="ExecuteRegularCommandFlowAsync(InputNG, MqttRpcMessageDefinition)"/> for command execution.</description></item>
    /// </list>
    /// <para>
    /// Commands are executed asynchronously via <c>Task.Run()</c> to prevent blocking the incoming MQTT message queue.
    /// Therefore, this method will return immediately with a null result, so the PA can receive new messages while the command executes.
    /// Command results are delivered later via the subscribed response topic and processed by notification handlers.
    /// </para>
    /// <para>
    /// Custom command flows (RequestFlow != 0) are handled separately from regular commands and may include file downloads,
    /// firmware updates, and certificate operations.
    /// </para>
    /// </remarks>
    protected override async Task<InputNG> ProcessDeviceActionAsync(InputNG msg, MqttRpcApi? apiDefinitions,
        MqttRpcMessageDefinition messageDefinition)
    {
        var msgDefs = apiDefinitions.GetMessageDefinition(msg.MessageId);

        if (string.IsNullOrEmpty(msg.DeviceId) || msgDefs is null)
        {
            return Error($"Unknown message {msg.MessageId}, no processing info found.", false);
        }

        var settings = MqttRpcStateObject.Instance.GetSettings();
        // The response topic is subscribed before the command is published, so that a fast reply
        // is not missed.
        await SubscribeToDeviceResponseTopicAsync(apiDefinitions, settings!, msg).ConfigureAwait(false);

        // For file download, firmware install and certificate install custom flows,
        // activate a state machine and a device specific topic to receive information from the agent.
        if (msgDefs.RequestFlow != RequestProcessingFlow.Default)
        {
            // The command runs on its own task and null is returned, so the incoming message queue
            // is not blocked. The result is sent later through SendDeviceActionResponseAsync.
            _ = Task.Run(async () => { await ExecuteCustomCommandFlowAsync(msg, msgDefs); });

            return null;
        }

        // For other commands, no device context tracking is needed, as these commands are idempotent and can be executed repeatedly without issues even if the device is busy with another command.
        _ = Task.Run(async () => { await ExecuteRegularCommandFlowAsync(msg, msgDefs); });

        return null;
    }

    /// <summary>
    /// Executes custom command through processing specific business-logic.
    /// </summary>
    /// <param name="msg">The input message containing resource data and transaction details for the command</param>
    /// <param name="msgDefs">The MQTT RPC message definition containing RPC method and response processing settings</param>
    private async Task ExecuteCustomCommandFlowAsync(InputNG msg, MqttRpcMessageDefinition msgDefs)
    {
        try
        {
            await base.SendDeviceActionResponseAsync(await ProcessCustomCommandAsync(msg, msgDefs), msg);
        }
        catch (Exception e)
        {
            Log.Error(
                $"Unexpected exception occured while executing custom command",
                e);
        }
    }

    /// <summary>
    /// Executes regular command through processing specific business-logic.
    /// </summary>
    /// <param name="msg">The input message containing resource data and transaction details for the command</param>
    /// <param name="msgDefs">The MQTT RPC message definition containing RPC method and response processing settings</param>
    private async Task ExecuteRegularCommandFlowAsync(InputNG msg, MqttRpcMessageDefinition msgDefs)
    {
        try
        {
            await base.SendDeviceActionResponseAsync(await ExecuteRegularCommandAsync(msg, msgDefs), msg);
        }
        catch (Exception e)
        {
            Log.Error($"Unexpected exception occured while executing regular command", e);
        }
    }

    private async Task<InputNG?> ExecuteRegularCommandAsync(InputNG msg, MqttRpcMessageDefinition msgDefs,
        string? deviceIdForAlertRegistration = null)
    {
        try
        {
            JsonNode? body;
            // The resolved payload is cached in the batch items, so later sends for the same
            // message reuse it and the template is not resolved again.
            var existingPayload = msg.GetBatchValue<JsonNode?>(ExistingPayloadTokenKey);
            if (existingPayload is not null)
            {
                body = existingPayload;
            }
            else
            {
                var payloadBytes = JsonParserUtilsNG.GetPayloadBytes([msg], msgDefs.PayloadParams,
                    msgDefs.PayloadTemplate, msgDefs.PayloadHandlingFlag);

                using (payloadBytes)
                {
                    // An empty payload means the template could not be filled, so the command is
                    // not sent.
                    if (payloadBytes == null || payloadBytes.DataSegment.Count == 0)
                    {
                        return Error($"Can't produce a payload for message {msg.MessageId}", false);
                    }

                    body = JsonNode.Parse(payloadBytes.DataSegment);
                    msg.AdditionalBatchItems.TryAdd(ExistingPayloadTokenKey, body);
                }
            }
            var rpcMethod = msgDefs.RpcMethodId;
            var topic = GetCommandTopic(msg.DeviceId);
            var request = new JsonRpcRequest(msg.TransactionId, rpcMethod, body);

            return await ExecuteCommandAsync(topic, request, msg, msgDefs, deviceIdForAlertRegistration)
                .ConfigureAwait(false);
        }
        catch (Exception e)
        {
            return Error("Exception when processing command", e);
        }
    }

    private async Task<InputNG> ExecuteCommandAsync(string topic, JsonRpcRequest request, InputNG msg,
        MqttRpcMessageDefinition msgDefs, string? deviceIdForAlertRegistration = null)
    {
        var isAlertRegistrationRequest = !string.IsNullOrWhiteSpace(deviceIdForAlertRegistration);

        var requestTimeSw = Stopwatch.StartNew();
        // The transport timeout is derived from the transaction's expiry time, so the wait for the
        // device response ends within the transaction's lifetime.
        var transportTimeout = MqttRpcStateObject.Instance.CalculateTransactionTransportTimeout(msg.UnixTransactionExpiryTime);

        JsonRpcResponse response = null;
        MqttRpcErrorType publishResult;
        try
        {
            StatisticsService.Instance.SignalApiInstanceRequestStart();
            (response, publishResult) = await JsonRpcHandler!
                .PublishAndWaitAsync(topic, request, transportTimeout, deviceIdForAlertRegistration,
                    MqttQualityOfServiceLevel.ExactlyOnce).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            Log.Error(
                $"Exception when executing RPC method {request.Method} from message {msg.MessageId}; with trid {msg.TransactionId} failed",
                e);
            publishResult = MqttRpcErrorType.GenericFailure;
        }

        requestTimeSw.Stop();
        StatisticsService.Instance.SignalApiInstanceRequestComplete();
        StatisticsService.Instance.SignalApiInstanceRequestTime(requestTimeSw.TotalMilliseconds());

        // Alert registration responses carry no resource, so they return null before any metrics
        // or result message is built.
        if (isAlertRegistrationRequest)
        {
            // Ignore the response if it's an alert registration request, as the response will not contain any resource and would result in an error
            return null;
        }

        var patoMSMessageMetrics = new PAtoMSMessageMetrics();
        patoMSMessageMetrics.SignalResponseOrAlertMessageProcessingStart();

        InputNG result;
        if (response is null || publishResult != MqttRpcErrorType.None)
        {
            result = publishResult switch
            {
                MqttRpcErrorType.Timeout => Error(
                    $"Action with trid {msg.TransactionId} timed out while waiting for message.",
                    ConnectionStatusEvent.Timeout),
                MqttRpcErrorType.ClientDisconnected => Error(
                    $"Action with trid {msg.TransactionId} failed. PA is not connected to the MQTT broker.",
                    ConnectionStatusEvent.ProtocolInstanceDisconnected),
                _ => Error(
                    $"Rpc method {request.Method} from message {msg.MessageId}; with trid {msg.TransactionId} failed")
            };
        }
        else
        {
            result = await ProcessCommandResponseAsync(msg, request, response, msgDefs).ConfigureAwait(false);
        }

        result.AssignMissingPropertiesFromIncomingMessage(msg);
        patoMSMessageMetrics.TransferStopwatchTo(result.PAtoMSMessageMetrics);

        return result;
    }

    /// <summary>
    /// Builds the result of processing a response from the device.
    /// </summary>
    /// <param name="msg">Incoming message</param>
    /// <param name="request">RPC request</param>
    /// <param name="response">RPC response</param>
    /// <param name="msgDefs">Message definition</param>
    /// <returns>FlowMessageProcessingResult message instance.</returns>
    private async Task<InputNG?> ProcessCommandResponseAsync(InputNG msg, JsonRpcRequest request,
        JsonRpcResponse? response, MqttRpcMessageDefinition msgDefs)
    {
        if (response is null)
        {
            return Error($"Rpc method {request.Method} from message {msg.MessageId}; with trid {msg.TransactionId} failed");
        }

        if (response.Error is not null)
        {
            var errorMessage = $"Action {msg.MessageId} failed: {response.Error.Message}";
            // Device error codes are mapped to extra text only when they are positive and the
            // definition has a mapper.
            if (response.Error.Code > 0 && msgDefs.ErrorCodeMapper is not null)
            {
                if (msgDefs.ErrorCodeMapper.TryGetValue(response.Error.Code, out var error))
                {
                    errorMessage = errorMessage + " " + error;
                }
            }

            return Error(errorMessage, false);
        }

        var connectMsg = new InputNG(msgDefs.ConnectMessageId);

        switch (msgDefs.ResponseFlow)
        {
            case ResponseProcessingFlow.RpcInfo:
                // For this flow a missing result counts as a failure, not as an empty success.
                if (response.Result is null)
                {
                    return Error($"Action {msg.MessageId} failed. Result should never be empty", true);
                }

                connectMsg.Resource = response.Result;
                break;
            case ResponseProcessingFlow.RpcCommand:
                connectMsg.Resource = $"Action {msg.MessageId} success";
                break;
            case ResponseProcessingFlow.LongRunningCommand:
                connectMsg.Resource = $"Action {msg.MessageId} started...";
                break;
            default:
                return Error($"Action {msg.MessageId} failed. No processing info found", true);
        }
        connectMsg.SetConnectionStatus(ConnectionStatusEvent.DeviceActionSuccess);
        return connectMsg;
    }

    /// <summary>
    /// Processes a command which requires custom command flow, mainly used for file downloads, certificate installs and firmware updates.
    /// </summary>
    /// <param name="msg">Incoming message</param>
    /// <param name="msgDefs">Message definition</param>
    /// <returns>FlowMessageProcessingResult message instance.</returns>
    private async Task<InputNG?> ProcessCustomCommandAsync(InputNG msg, MqttRpcMessageDefinition msgDefs)
    {
        // Without a cluster, a custom flow runs only on a device that has already reported itself
        // as connected.
        if (!Devices.TryGetValue(msg.DeviceId, out var deviceInfo))
        {
            // Without a cluster, a device that has not reported itself is unknown and the action fails.
            if (MqttRpcStateObject.Instance.ClusterSettings == null)
            {
                return Error($"No information for device {msg.DeviceId} action {msg.MessageId} is found", false);
            }

            // In a clustered setup the device context is created, as this instance may not have received the device's MQTT messages,
            // but we are still handling a command.
            deviceInfo = Devices.GetOrAdd(msg.DeviceId, new DeviceBasicInfo(msg.DeviceType));
        }

        // Only one custom flow may run per device at a time. The remaining minutes are reported so
        // the caller knows when to retry.
        if (deviceInfo.StateMachine is not null)
        {
            var timeoutRemaining = deviceInfo.StateMachine.GetRemainingExpirationTimeInMinutes();
            // Example: 1 minute left reads "1 minute", and 3 minutes left reads "3 minutes".
            return Error(
                $"Device {msg.DeviceId} is busy processing action {deviceInfo.Message?.MessageId}. Please wait for the command to finish, or try again in {timeoutRemaining} minute{(timeoutRemaining == 1 ? string.Empty : "s")}",
                false);
        }

        Dictionary<MqttRpcCommandsStateMachine.StateTransition, State>? transitions = null;
        string? filename = null;

        int size = 0;
        var isFirmware = false;

        var resource = msg.Resource;
        if (resource is null)
        {
            return Error($"No data for processing action {msg.MessageId}", true);
        }

        string url;
        string hash;
        switch (msgDefs.RequestFlow)
        {
            case RequestProcessingFlow.FileDownload:
                (url, size, hash) = GetDataFromFileStoreObject(resource[FileJsonKey]);

                // A filename in the resource takes precedence over one produced by the payload
                // template. The File Store item name is the last fallback.
                var filenameToken = GetTokenFromResource(resource, "$..filename") ??
                                    GetTokenFromPayload(msgDefs, "$..filename", msg);
                var fileNameResourceDrive = GetTokenFromResource(resource, "$..drive");
                filename = filenameToken?.ToString();
                if (string.IsNullOrWhiteSpace(filename))
                {
                    Log.Debug(
                        "Filename override not defined in resource body or payload template, using name of File Store item instead");
                    filename = resource[FileJsonKey]?["name"]?.ToString();
                }

                var drive = fileNameResourceDrive?.ToString();
                if (!string.IsNullOrWhiteSpace(drive))
                {
                    drive = drive.ToUpperInvariant();
                }

                // The drive and the name are both upper-cased and joined with no separator. For
                // example, drive "e:" and name "logo.grf" give "E:LOGO.GRF". A missing drive
                // leaves just the upper-cased name.
                filename = drive + filename?.ToUpperInvariant();
                break;
            case RequestProcessingFlow.FirmwareUpdate:
                isFirmware = true;
                (url, size, hash) = GetDataFromFileStoreObject(resource["firmware"]);

                transitions = MqttRpcCommandsStateMachine.FirmwareUpdateTransitions;
                break;
            case RequestProcessingFlow.CertificateUpdate:
                var rootCertificateData = GetCertificateDataFromResource(resource, CaCertJsonKey);
                var clientCertificateData = GetCertificateDataFromResource(resource, CertJsonKey);
                var clientKeyData = GetCertificateDataFromResource(resource, CertKeyJsonKey);

                if (rootCertificateData.HasValue)
                {
                    (url, size, hash) = rootCertificateData.Value;
                    filename = msgDefs.RootCertFileName;
                    transitions = MqttRpcCommandsStateMachine.RootCertificateUpdateTransitions;
                }
                else if (clientCertificateData.HasValue && clientKeyData.HasValue)
                {
                    (url, size, hash) = clientCertificateData.Value;
                    filename = msgDefs.ClientCertFileName;
                    transitions = MqttRpcCommandsStateMachine.CertificateUpdateTransitions;
                }
                else
                {
                    return Error($"Missing certs data for processing action {msg.MessageId}", true);
                }

                break;
            case RequestProcessingFlow.MqttSettings:
                rootCertificateData = GetCertificateDataFromResource(resource, CaCertJsonKey);
                clientCertificateData = GetCertificateDataFromResource(resource, CertJsonKey);
                clientKeyData = GetCertificateDataFromResource(resource, CertKeyJsonKey);

                var isClientCertificateDefined = clientCertificateData.HasValue;
                var isClientKeyDefined = clientKeyData.HasValue;

                if (rootCertificateData.HasValue)
                {
                    // When a root certificate is present, the client certificate and the client
                    // key must be supplied together or not at all.
                    if (isClientCertificateDefined != isClientKeyDefined)
                        return Error(
                            "Invalid certificate selection: A client " +
                            (isClientCertificateDefined ? "certificate" : "key") +
                            " file was provided with the action, but the corresponding client " +
                            (isClientKeyDefined ? "certificate" : "key") + " file is missing", true);

                    // Setup client certificate download state machine transitions
                    transitions = MqttRpcCommandsStateMachine.MqttSettingsTransitions;

                    (url, size, hash) = rootCertificateData.Value;
                    // The connection file index is 0 for the root certificate, 1 for the client
                    // certificate and 2 for the client key.
                    filename = GetMqttFileNameForConnection(msg, 0);
                }
                else if (isClientCertificateDefined || isClientKeyDefined)
                {
                    return Error(
                        "Invalid certificate selection: A root certificate file must be provided with the action, if a client certificate or client key file were provided",
                        true);
                }
                else
                {
                    // MQTT settings change without client certificates
                    var settingsResult = await ExecuteMqttSettingChangeCommandAsync(msg).ConfigureAwait(false);
                    SendChangeMqttSettingsAlert(settingsResult, deviceInfo);
                    return settingsResult;
                }

                break;
            default:
                return Error($"Unexpected flow {msgDefs.RequestFlow} in state transitions", true);
        }

        // Creating a state machine is serialized across all devices by a single semaphore.
        await TransitionsSem.WaitAsync().ConfigureAwait(false);

        // Now create and initialize new state machine
        if (transitions is not null)
        {
            // The machine starts in Ready and moves on at once with Start. Its expiry callback
            // clears the device context, so a device whose notification never arrives does not
            // stay busy forever.
            deviceInfo.StateMachine = new MqttRpcCommandsStateMachine(transitions,
                () => OnStateMachineExpirationTimerElapsed(deviceInfo), State.Ready);
            deviceInfo.StateMachine.MoveNext(Command.Start);
            deviceInfo.Message = msg;
            deviceInfo.MessageDefinition = msgDefs;
        }

        TransitionsSem.Release();

        // The first file of the flow is always sent through the file download command, including
        // for firmware and certificate flows.
        var result = await ExecuteFileDownloadCommandAsync(msg, isFirmware, url, size, hash, filename)
            .ConfigureAwait(false);
        // If the download could not be started, the context is cleared so that the device is not
        // reported as busy.
        if (result.MessageId == "Error")
        {
            deviceInfo.ClearMessageAndStateContext();
        }
        else
        {
            Log.Debug($"Action {msg.MessageId} from device {msg.DeviceId} started ...");
            // This marks the command response as received, which releases any notification handler
            // waiting in WaitUntilResponseReceivedAsync.
            deviceInfo.StateMachine?.SetResponseReceived();
        }

        return result;
    }

    private static string? GetMqttFileNameForConnection(InputNG msg, int type)
    {
        // if msg contains Connection 1 address.
        var settingsJson = msg.Resource?["Settings"] as JsonObject;
        // Connection 1 files are chosen when the Settings object contains the connection 1 server
        // address key. Otherwise connection 2 is used. Settings must be a JSON object here or this
        // line throws.
        if (settingsJson!.ContainsKey(Connection1AddrJsonKey))
        {
            return Connection1[type];
        }

        return Connection2[type];
    }

    private static JsonNode? GetTokenFromResource(JsonNode resource, string token)
    {
        try
        {
            return resource.SelectToken(token);
        }
        catch (Exception e)
        {
            Log.Debug($"Unable to find token {token} in resource: {e.Message}");
            return null;
        }
    }

    private static JsonNode? GetTokenFromPayload(MqttRpcMessageDefinition msgDefs, string token,
        InputNG? msg = null)
    {
        try
        {
            using var payloadBytes = JsonParserUtilsNG.GetPayloadBytes([msg], msgDefs.PayloadParams,
                msgDefs.PayloadTemplate, msgDefs.PayloadHandlingFlag);

            var payloadJsonObject = JsonNode.Parse(payloadBytes.DataSegment);
            return payloadJsonObject.SelectToken(token);
        }
        catch (Exception e)
        {
            Log.Warn($"Unable to find token {token} in payload: {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// Execute file download command which does the following.
    /// 1. Create required data for file download message to device.
    /// 2. After successfully sending the message to device, save hash and filename to the <see cref="Files"/> dictionary for lookup after the operation ends in order to build a result alert.
    /// </summary>
    /// <param name="msg">The <see cref="InputNG"/> message instance.</param>
    /// <param name="isFirmware">Indication that the action is for firmware.</param>
    /// <param name="url">The url where the file is to be downloaded.</param>
    /// <param name="size">The size of the file.</param>
    /// <param name="hash">The file hash for file verification.</param>
    /// <param name="fileName">The file name to be overwritten for file download case. No effect is given for FOTA case.</param>
    public async Task<InputNG> ExecuteFileDownloadCommandAsync(InputNG msg, bool isFirmware
        , string url, int size, string hash, string? fileName = null)
    {
        // Every download needs the File Store root certificate. Without it the command is rejected
        // before anything is published.
        var caCertificate = MqttRpcStateObject.Instance.FileStoreModule.FsRootCertificateData;
        if (string.IsNullOrWhiteSpace(caCertificate))
        {
            return Error("Failed to execute file download command: File Store certificate is missing");
        }

        var msgDefs = new MqttRpcMessageDefinition()
        {
            RpcMethodId = "file-download",
            ConnectMessageId = "Success",
            ResponseFlow = ResponseProcessingFlow.LongRunningCommand,
            ErrorCodeMapper = MqttRpcApi.FileAndFirmwareErrorCodeMapper
        };

        // Type 1 marks a firmware image and 2 a plain file. The device receives the File Store CA
        // certificate so it can verify the download address.
        var data = new FileDownloadData
        {
            Type = isFirmware ? 1 : 2,
            CaFile = caCertificate,
            Digest = hash,
            Filename = fileName,
            Size = size,
            WebAddress = url
        };

        // Zebra MQTT RPC 1.1.1 draft specification section 2.2.10 provides an interesting note.
        // If the argument filename is in file:// format (local Uri), the PA will propagate filename to the device only.
        // Therefore try to obtain filename from file:// to support a legacy behavior
        if (string.IsNullOrWhiteSpace(fileName))
        {
            // This runs only when no file name was given. new Uri throws on a relative or
            // malformed URL, so the whole command fails.
            var uri = new Uri(url);
            if (uri.IsFile)
            {
                fileName = Path.GetFileName(uri.LocalPath);
            }
        }

        // We save the hash and the corresponding file name in the hashTable
        if (!string.IsNullOrWhiteSpace(hash))
        {
            // Files is keyed by hash, so a second download with the same hash overwrites the
            // earlier file name. Downloads without a hash are not tracked, and their result alerts
            // carry no file name.
            Files[hash] = fileName;
        }

        var topic = GetCommandTopic(msg.DeviceId);
        var body = JsonSerializer.SerializeToNode(data, JsonSerializerOptions);
        var request = new JsonRpcRequest(msg.TransactionId, msgDefs.RpcMethodId, body);
        return await ExecuteCommandAsync(topic, request, msg, msgDefs).ConfigureAwait(false);
    }

    private async Task<InputNG?> ExecuteMqttSettingChangeCommandAsync(InputNG msg)
    {
        // Resource is pre-validated to be not null at this point
        var resource = msg.Resource?["Settings"];
        var msgDefs = new MqttRpcMessageDefinition()
        {
            RpcMethodId = "settings",
            ConnectMessageId = "Success",
            ResponseFlow = ResponseProcessingFlow.RpcInfo,
            ErrorCodeMapper = MqttRpcApi.RpcErrorCodeMapper,
            PayloadHandlingFlag = PayloadHandlingFlag.Strict,
            PayloadTemplate = resource is not null ? resource.ToString() : null
        };

        return await ExecuteRegularCommandAsync(msg, msgDefs).ConfigureAwait(false); //Perform command here
    }

    #endregion

    #endregion

    #region Private methods

    private static string GetCommandTopic(string deviceId)
    {
        var settings = MqttRpcStateObject.Instance.GetSettings();
        // Example: tenant "t1" and device "ABC" give "t1/ABC/command". Without settings the
        // default tenant is used.
        return $"{settings?.TenantId ?? DefaultTenantId}/{deviceId}/{CommandTopicSuffix}";
    }

    private static (string url, int size, string hash)? GetCertificateDataFromResource(JsonNode? resource,
        string certJsonKey)
    {
        var certJson = resource?["Certificates"]?[certJsonKey];
        if (certJson is null)
            return null;
        return (GetDataFromFileStoreObject(certJson));
    }

    private static (string url, int size, string hash) GetDataFromFileStoreObject(JsonNode obj)
    {
        string url = obj["url"].ToString();
        // The size must be an integer string or number that fits in an int, or this throws.
        var size = Convert.ToInt32(obj["size"].ToString());
        var hash = obj["sha256Hash"].ToString();

        return (url, size, hash);
    }

    /// <summary>
    /// Called by the expiration timer to clear the device context.
    /// </summary>
    /// <param name="deviceContext">The expired device state machine to clear</param>
    private static void OnStateMachineExpirationTimerElapsed(DeviceBasicInfo deviceContext)
    {
        Log.Error(
            $"Expiring state machine for message {deviceContext?.Message?.MessageId ?? "<unknown>"} for device {deviceContext?.Message?.DeviceId ?? "<unknown>"} with current state: {deviceContext?.StateMachine?.CurrentState}");
        deviceContext?.ClearMessageAndStateContext();
    }

    /// <summary>
    /// Sends a <see cref="MqttRpcAlert"/> about the last executed Change MQTT Settings command to DRATAVO Connect Core.
    /// </summary>
    /// <param name="result">The result of the last executed command.</param>
    /// <param name="context">The device context whose device type is reported with the alert.</param>
    private void SendChangeMqttSettingsAlert(InputNG result, DeviceBasicInfo context)
    {
        MqttRpcAlert successAlert;
        if (result.MessageId == "Error")
        {
            successAlert = new MqttRpcAlert
            {
                Id = $"Mqtt Connection Setup_Fail",
                Type = "Error",
                Timestamp = DateTime.UtcNow,
                Description = result.Resource?.ToString()
            };
        }
        else
        {
            successAlert = new MqttRpcAlert
            {
                Id = $"Mqtt Connection Setup_Success",
                Type = "Notification",
                Timestamp = DateTime.UtcNow,
                Description = result.Resource?.ToString()
            };
        }

        SendAlertToMS(successAlert, result.DeviceId, context.DeviceType,
            new PAtoMSMessageMetrics { PAToMSMessageType = PAToMSMessageType.Alert });
    }

    /// <summary>
    /// Method can be used to format and send message to DRATAVO Connect Core. It runs its own communication logic.
    /// </summary>
    /// <param name="alert">Alert to send towards MS.</param>
    /// <param name="deviceId">Device an alert is about.</param>
    /// <param name="metrics"></param>
    /// <param name="deviceType">Device type which was used for new device identification in PushMessageMessage</param>
    private void SendAlertToMS(MqttRpcAlert alert, string deviceId, string deviceType, PAtoMSMessageMetrics metrics)
    {
        if (alert is null)
        {
            Log.Error("Unable to send an undefined alert to the MS");
            return;
        }

        var resultMsg =
            new InputNG(AlertMessageId, ConnectionInfo.Default)
            {
                ApiId = MqttRpcStateObject.Instance.Definitions.Id, // Set DRATAVO Connect Core API Id
                ApiInstanceId = MqttRpcStateObject.Instance.GetSettings().ApiIpAddress,
                TransactionId = TransactionHelper.GetTransactionId(),
                DeviceId = deviceId,
                DeviceType = deviceType,
                Resource = JsonSerializer.SerializeToNode(alert, JsonSerializerOptions),
                PAtoMSMessageMetrics = metrics
            };

        // A flow that has already reached Exit has its context cleared when its final alert is
        // sent.
        if (Devices.TryGetValue(deviceId, out var deviceInfo))
        {
            if (deviceInfo.StateMachine?.CurrentState == State.Exit)
            {
                deviceInfo.ClearMessageAndStateContext();
            }
        }

        SendToServerConnectionHandler(resultMsg, this);
    }

    /// <summary>
    /// Creates the payload used to ask device for alert registration.
    /// </summary>
    /// <param name="connId">Item is a connection Id to register alerts for.</param>
    /// <returns>JSON payload for an alert registration message.</returns>
    private static string CreateAlertRegistrationPayload(uint connId)
    {
        // Example for connection 1: {"alerts-add": "ALL MESSAGES,MQTT,Y,Y,1,0,N,"}.
        return $"{{\"alerts-add\": \"ALL MESSAGES,MQTT,Y,Y,{connId},0,N,\"}}";
    }

    /// <summary>
    /// Adds the tenant ID prefix to a topic. If the tenant ID is null or whitespace, the topic remains unchanged.
    /// </summary>
    /// <param name="topic">The original topic string.</param>
    /// <param name="tenantId">The tenant ID to prepend to the topic.</param>
    /// <returns>The topic with the tenant ID prefix if the tenant ID is valid; otherwise, the original topic.</returns>
    private static string PrependTopicWithTenantId(string topic, string tenantId)
    {
        // Example: topic "rpc/notification" with tenant "t1" becomes "t1/rpc/notification". A
        // blank tenant leaves the topic unchanged.
        return string.IsNullOrWhiteSpace(tenantId) ? topic : $"{tenantId}/{topic}";
    }

    /// <summary>
    /// Creates a new device success alert for a firmware update.
    /// </summary>
    /// <param name="newVersion">The firmware version</param>
    /// <returns>An alert with the given new firmware version.</returns>
    private static MqttRpcAlert CreateFirmwareUpdateSuccessAlert(string newVersion)
    {
        return new MqttRpcAlert
        {
            Id = "Firmware Installation_Success",
            Type = "Notification",
            Timestamp = DateTime.UtcNow,
            Description = $"Firmware updated to {newVersion}"
        };
    }

    /// <summary>
    /// A state transition runs for one notification, or for one command result. It returns the
    /// alert to send, or null while the flow continues.
    /// </summary>
    private async Task<MqttRpcAlert?> HandleStateTransitionAsync(string deviceId, JsonRpcRequest notification,
        DeviceBasicInfo context, InputNG? nonFileDownloadCommandResult = null, bool? applyFirmwareSuccessfulReboot = null)
    {
        MqttRpcAlert? alertToSend = null;
        MqttRpcAlert? fileDownloadAlert = null;
        var state = context.StateMachine;
        if (state is null)
        {
            Log.Warn(
                $"Unexpected notification {notification.Method} from device {deviceId}. No transitions found. Ignored.");
            return null;
        }

        bool isSuccess;
        if (nonFileDownloadCommandResult is null)
        {
            // A reboot result comes in without a command result, and its success value is passed
            // in by the caller. Otherwise the outcome is read from the file download notification.
            if (!applyFirmwareSuccessfulReboot.HasValue)
            {
                (fileDownloadAlert, isSuccess) = GetFileDownloadResult(deviceId, notification, context);
            }
            else
            {
                isSuccess = applyFirmwareSuccessfulReboot.Value;
            }
        }
        else
        {
            // A command result counts as failed only when its MessageId is "Error".
            isSuccess = nonFileDownloadCommandResult.MessageId != "Error";
        }

        // Wait until the command that started the current state has been answered before moving on
        if (!applyFirmwareSuccessfulReboot.GetValueOrDefault() && isSuccess)
        {
            await state.WaitUntilResponseReceivedAsync().ConfigureAwait(false);
        }

        var alertCategory = context.MessageDefinition?.AlertCategory.ToString() ?? string.Empty;

        switch (state.CurrentState)
        {
            case State.DownloadFirmware:
            {
                if (!isSuccess)
                {
                    // On failure, fileDownloadAlert is always set here, because failures without a
                    // command result come from GetFileDownloadResult.
                    fileDownloadAlert!.Id = "Firmware Installation_Fail";
                    alertToSend = fileDownloadAlert;
                }

                state.MoveNext(isSuccess ? Command.Success : Command.Error);
                break;
            }
            case State.DownloadMqttRootCert:
            {
                var isNextStateHandled = false;
                if (!isSuccess)
                {
                    var failedCertTypeName = GetCertificateTypeNameFromState(state.CurrentState);
                    fileDownloadAlert!.Id = $"Mqtt {failedCertTypeName} Download_Fail";
                    alertToSend = fileDownloadAlert;
                }
                else
                {
                    var certificateTypeName = GetCertificateTypeNameFromState(state.CurrentState);
                    var successAlert = new MqttRpcAlert
                    {
                        Id = $"Mqtt {certificateTypeName} Download_Success",
                        Type = "Notification",
                        Timestamp = DateTime.UtcNow,
                        Description = "Mqtt Root Certificate downloaded Successfully."
                    };
                    //Log MqttRootCert success alert.
                    _ = Task.Run(() => SendAlertToMS(successAlert, deviceId, context.DeviceType,
                        new PAtoMSMessageMetrics { PAToMSMessageType = PAToMSMessageType.Alert }));

                    // For clients and root certificates, the result data will be contained within the resource.
                    var isClientCertificateDefined =
                        GetCertificateDataFromResource(context.Message!.Resource, CertJsonKey).HasValue;
                    var isClientKeyDefined =
                        GetCertificateDataFromResource(context.Message.Resource, CertKeyJsonKey).HasValue;

                    // Only MQTT root certificate can be defined but no client certificate, in which case it is valid.
                    if (!isClientCertificateDefined && !isClientKeyDefined)
                    {
                        // If only a root certificate was supplied, Skip bypasses the client
                        // certificate and key states.
                        state.MoveNext(Command.Skip);
                        isNextStateHandled = true;
                    }
                    else if (isClientCertificateDefined != isClientKeyDefined)
                    {
                        var failClientCert = new MqttRpcAlert
                        {
                            Id = $"Mqtt {GetCertificateTypeNameFromState(State.DownloadMqttCert)} Download_Fail",
                            Type = "Notification",
                            Timestamp = DateTime.UtcNow,
                            Description = fileDownloadAlert!.Description
                        };
                        //Log MqttCert fail alert.
                        _ = Task.Run(() => SendAlertToMS(failClientCert, deviceId, context.DeviceType,
                            new PAtoMSMessageMetrics { PAToMSMessageType = PAToMSMessageType.Alert }));

                        alertToSend = new MqttRpcAlert
                        {
                            Id = "Mqtt Connection Setup_Fail",
                            Type = "Error",
                            Timestamp = DateTime.UtcNow,
                            Description =
                                $"Invalid certificate selection: A client {(isClientCertificateDefined ? "certificate" : "key")} file was provided with the action, but the corresponding client {(isClientKeyDefined ? "certificate" : "key")} file was missing"
                        };
                        state.MoveNext(Command.Error);
                        isNextStateHandled = true;
                    }
                }

                if (!isNextStateHandled)
                {
                    state.MoveNext(isSuccess ? Command.Success : Command.Error);
                }
                break;
            }
            case State.DownloadMqttCert:
            case State.DownloadMqttKey:
            {
                var certTypeName = GetCertificateTypeNameFromState(state.CurrentState);
                if (!isSuccess)
                {
                    fileDownloadAlert!.Id = $"Mqtt {certTypeName} Download_Fail";
                    alertToSend = fileDownloadAlert;
                }

                // The client certificate success alert is sent only after the key, which is the
                // second of the two downloads, has succeeded.
                if (isSuccess && state.CurrentState == State.DownloadMqttKey)
                {
                    var successAlert = new MqttRpcAlert
                    {
                        Id = $"Mqtt {certTypeName} Download_Success",
                        Type = "Notification",
                        Timestamp = DateTime.UtcNow,
                        Description = "Mqtt Client Certificates downloaded Successfully."
                    };
                    //Log MqttCert success alert.
                    _ = Task.Run(() => SendAlertToMS(successAlert, deviceId, context.DeviceType,
                        new PAtoMSMessageMetrics { PAToMSMessageType = PAToMSMessageType.Alert }));
                }

                state.MoveNext(isSuccess ? Command.Success : Command.Error);
                break;
            }
            case State.DownloadRootCert:
            {
                var typeName = GetCertificateTypeNameFromState(state.CurrentState);
                if (!isSuccess)
                {
                    fileDownloadAlert!.Id = $"{alertCategory} {typeName} Download_Fail";
                    alertToSend = fileDownloadAlert;
                }

                state.MoveNext(isSuccess ? Command.Success : Command.Error);
                // A success alert is sent only when this transition reached Exit. Otherwise the
                // next state's action runs below.
                if (isSuccess && state.CurrentState == State.Exit)
                {
                    alertToSend = new MqttRpcAlert
                    {
                        Id = $"{alertCategory} {typeName} Download_Success",
                        Type = "Notification",
                        Timestamp = DateTime.UtcNow,
                        Description = $"{alertCategory} Root Certificate downloaded successfully."
                    };
                }

                break;
            }
            case State.DownloadCert:
            case State.DownloadKey:
            {
                var clientCertificateTypeName = GetCertificateTypeNameFromState(state.CurrentState);
                if (!isSuccess)
                {
                    fileDownloadAlert!.Id = $"{alertCategory} {clientCertificateTypeName} Download_Fail";
                    alertToSend = fileDownloadAlert;
                }

                if (isSuccess && state.CurrentState == State.DownloadKey)
                {
                    var successAlert = new MqttRpcAlert
                    {
                        Id = $"{alertCategory} {clientCertificateTypeName} Download_Success",
                        Type = "Notification",
                        Timestamp = DateTime.UtcNow,
                        Description = $"{alertCategory} Client Certificates downloaded successfully."
                    };
                    _ = Task.Run(() => SendAlertToMS(successAlert, deviceId, context.DeviceType,
                        new PAtoMSMessageMetrics { PAToMSMessageType = PAToMSMessageType.Alert }));
                }

                state.MoveNext(isSuccess ? Command.Success : Command.Error);
                if (isSuccess && state.CurrentState == State.Exit)
                {
                    alertToSend = new MqttRpcAlert
                    {
                        Id = $"{alertCategory} Connection Setup_Success",
                        Type = "Notification",
                        Timestamp = DateTime.UtcNow,
                        Description =
                            "All certificate file downloads to the device from the latest action completed successfully"
                    };
                }

                break;
            }
            case State.ApplyFirmware:
            {
                if (!isSuccess)
                {
                    alertToSend = new MqttRpcAlert
                    {
                        Id = "Firmware Installation_Fail",
                        Type = "Error",
                        Timestamp = DateTime.UtcNow,
                        Description = nonFileDownloadCommandResult?.Resource?.ToString()
                    };
                }
                else if (applyFirmwareSuccessfulReboot.HasValue)
                {
                    alertToSend = CreateFirmwareUpdateSuccessAlert(context.Version);
                }
                else if (MqttRpcStateObject.Instance.ClusterSettings == null ||
                         MqttRpcStateObject.Instance.ClusterSettings.ClusterRole !=
                         ClusterPaRole.Worker)
                {
                    // If rebooting to install new firmware, hold off telling core the command succeeded until
                    // the device has rebooted into the new firmware
                    return null;
                }

                // On an active secondary server, do not wait for the reboot to report the command as successful
                state.MoveNext(isSuccess ? Command.Success : Command.Error);
                break;
            }
            case State.ApplyMqttSettings:
            {
                if (!isSuccess)
                {
                    alertToSend = new MqttRpcAlert
                    {
                        Id = "Mqtt Connection Setup_Fail",
                        Type = "Error",
                        Timestamp = DateTime.UtcNow,
                        Description = nonFileDownloadCommandResult?.Resource?.ToString()
                    };
                }
                else
                {
                    alertToSend = new MqttRpcAlert
                    {
                        Id = "Mqtt Connection Setup_Success",
                        Type = "Notification",
                        Timestamp = DateTime.UtcNow,
                        Description = nonFileDownloadCommandResult?.Resource?.ToString()
                    };
                }

                state.MoveNext(isSuccess ? Command.Success : Command.Error);
                break;
            }
            default:
                Log.Debug($"Unexpected state {state.CurrentState} for device {deviceId} notification: {notification.Method}");
                break;
        }

        // If no alert was produced and the flow is not finished, the next state's action runs.
        // That action may itself recurse into this method through the apply states.
        if (alertToSend is null && state.CurrentState != State.Exit)
        {
            // Execute the action of the new state on another task.
            alertToSend = await Task.Run(() => ExecuteStateActionAsync(deviceId, notification, context))
                .ConfigureAwait(false);
        }
        else if (alertToSend is not null)
        {
            Log.Debug($"state is {state.CurrentState}, but alert {alertToSend.Description} is created");
        }

        // Release PA resources when the operation is fully completed or when an error occurs
        if (alertToSend?.Type == "Error" || state.CurrentState == State.Exit)
        {
            context.ClearMessageAndStateContext();
        }

        return alertToSend;
    }

    /// <summary>
    /// The download result comes from the notification's status code and digest.
    /// </summary>
    private (MqttRpcAlert? alert, bool success) GetFileDownloadResult(string deviceId,
        JsonRpcRequest notification, DeviceBasicInfo context)
    {
        // This condition is true when either preparing for firmware image download or installing root certificates is completed
        // Get status code and digest from the response
        var fileAndFirmwareErrorCodeMapper = MqttRpcApi.FileAndFirmwareErrorCodeMapper;

        // The digest is the key under which ExecuteFileDownloadCommandAsync stored the file name.
        // If it was never stored, the alert text has an empty file name.
        var digest = (string)notification.Parameters["digest"];
        Files.TryGetValue(digest, out var filename);

        // The status_code is read as an int, so a non-numeric value throws here. That exception
        // reaches the caller's catch.
        var statusCode = notification.Parameters["status_code"];
        if (statusCode != null)
        {
            var code = statusCode.GetValue<int>();
            // Status codes 0 and 73 both count as success, the same as a missing status_code. Any
            // other code is mapped to an error text.
            if (code == 0 || code == 73)
            {
                statusCode = null;
            }
        }
        if (statusCode is null)
        {
            var result = new MqttRpcAlert
            {
                Id = "File Download_Success",
                Type = "Notification",
                Timestamp = DateTime.UtcNow,
                Description =
                    $"File {filename} download to device {deviceId} success."
            };
            return (result, true);
        }

        var error = new MqttRpcAlert
        {
            Id = "File Download_Fail",
            Type = "Error",
            Timestamp = DateTime.UtcNow,
            Description =
                $"File {filename} download to device {deviceId} failed.{MqttRpcHelper.GetError(fileAndFirmwareErrorCodeMapper, (int)statusCode)}"
        };
        return (error, false);
    }

    /// <summary>
    /// Get Certificate Type Name values from the certificate installation state.
    /// </summary>
    /// <param name="currentState">The current device state.</param>
    /// <returns>The certificate type name string.</returns>
    private static string GetCertificateTypeNameFromState(State currentState)
    {
        switch (currentState)
        {
            case State.DownloadMqttRootCert:
            case State.DownloadRootCert:
                return "RootCertificate";
            case State.DownloadMqttCert:
            case State.DownloadMqttKey:
            case State.DownloadCert:
            case State.DownloadKey:
                return "ClientCertificate";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Execute the callback action corresponding to the state.
    /// </summary>
    /// <param name="deviceId">The device id.</param>
    /// <param name="notification">The notification to perform the action to.</param>
    /// <param name="context">The device context that has a current state.</param>
    /// <returns>An alert for the action execution result.</returns>
    private async Task<MqttRpcAlert?> ExecuteStateActionAsync(string deviceId,
        JsonRpcRequest notification, DeviceBasicInfo context)
    {
        // The next file download or apply command is started for the state just reached.
        MqttRpcAlert? alertToSend = null;

        var state = context.StateMachine;
        if (state is null)
        {
            Log.Error(
                $"Unable to execute state action for notification {notification.Method} from device {deviceId}. No state machine found. Ignored.");
            return null;
        }

        var action = context.Message;
        if (action is null)
        {
            Log.Error(
                $"No context for notification {notification.Method} from device {deviceId}. Ignored.");
            return null;
        }

        var resource = action.Resource;
        var alertCategory = context.MessageDefinition?.AlertCategory.ToString() ?? string.Empty;

        // Starts the download of the next certificate file; returns an alert only when the download could not be started.
        async Task<MqttRpcAlert?> StartCertificateFileDownloadAsync(string certJsonKey, string alertIdPrefix,
            string missingFileDescription, Func<string?> getFileName)
        {
            var certificateData = GetCertificateDataFromResource(resource, certJsonKey);
            var certTypeName = GetCertificateTypeNameFromState(state.CurrentState);
            if (!certificateData.HasValue)
            {
                return new MqttRpcAlert
                {
                    Id = $"{alertIdPrefix} {certTypeName} Download_Fail",
                    Type = "Error",
                    Timestamp = DateTime.UtcNow,
                    Description = missingFileDescription
                };
            }

            var (url, size, hash) = certificateData.Value;
            var fileName = getFileName();
            var downloadResult = await ExecuteFileDownloadCommandAsync(action, false, url, size, hash, fileName)
                .ConfigureAwait(false);
            // The response flag is set before checking the result, so a waiting notification
            // handler is released even when starting the download failed.
            state.SetResponseReceived();
            if (downloadResult.MessageId != "Error")
            {
                Log.Debug($"Action {action.MessageId} from device {action.DeviceId} accepted ...");
                return null;
            }

            return new MqttRpcAlert
            {
                Id = $"{alertIdPrefix} {certTypeName} Download_Fail",
                Type = "Error",
                Timestamp = DateTime.UtcNow,
                Description = $"File {fileName} download to device {deviceId} failed to start."
            };
        }

        switch (state.CurrentState)
        {
            case State.DownloadMqttCert:
                alertToSend = await StartCertificateFileDownloadAsync(CertJsonKey, "Mqtt",
                    "No mqtt client certificate is provided.",
                    () => GetMqttFileNameForConnection(action, 1)).ConfigureAwait(false);
                break;
            case State.DownloadMqttKey:
                alertToSend = await StartCertificateFileDownloadAsync(CertKeyJsonKey, "Mqtt",
                    "No mqtt client key is provided.",
                    () => GetMqttFileNameForConnection(action, 2)).ConfigureAwait(false);
                break;
            case State.DownloadKey:
                alertToSend = await StartCertificateFileDownloadAsync(CertKeyJsonKey, alertCategory,
                    $"No {alertCategory.ToLowerInvariant()} client key is provided.",
                    () => context.MessageDefinition?.ClientKeyFileName).ConfigureAwait(false);
                break;
            case State.ApplyMqttSettings:
                var settingsResult = await ExecuteMqttSettingChangeCommandAsync(action).ConfigureAwait(false);
                state.SetResponseReceived();
                alertToSend = await HandleStateTransitionAsync(deviceId, notification, context, settingsResult)
                    .ConfigureAwait(false);
                break;
            case State.ApplyFirmware:
                // Firmware is applied using the digest from the download-complete notification,
                // which identifies the downloaded image on the device.
                var jsonDigest = (string) notification.Parameters["digest"];

                var fotaInstallCommandDefs = new MqttRpcMessageDefinition
                {
                    RpcMethodId = "file-apply_firmware",
                    ConnectMessageId = "Success",
                    RequestFlow = RequestProcessingFlow.FirmwareUpdate,
                    ResponseFlow = ResponseProcessingFlow.LongRunningCommand,
                    ErrorCodeMapper = MqttRpcApi.FileAndFirmwareErrorCodeMapper,
                };

                var installCommandTopic = GetCommandTopic(action.DeviceId);
                var installParams = new JsonObject
                    {
                        {"digest", JsonValue.Create(jsonDigest)},
                    };

                var applyFirmwareRequest =
                    new JsonRpcRequest(action.TransactionId, fotaInstallCommandDefs.RpcMethodId,
                        installParams);
                var applyFirmwareCommandResult = await ExecuteCommandAsync(installCommandTopic,
                    applyFirmwareRequest, action, fotaInstallCommandDefs).ConfigureAwait(false);
                // The install response has been handled here, so HandleStateTransitionAsync does
                // not block waiting for it.
                state.SetResponseReceived();
                // The state machine handles the result of the install command. A later reboot success results in a success alert.
                // See: HandleStateTransitionAsync.
                alertToSend = await HandleStateTransitionAsync(deviceId, notification, context,
                    applyFirmwareCommandResult).ConfigureAwait(false);
                break;
            default:
                Log.Debug(
                    $"Unexpected state {state.CurrentState} for device {deviceId} notification: {notification.Method}");
                break;
        }

        return alertToSend;
    }

    /// <summary>
    /// Executes register device alerts operation.
    /// </summary>
    /// <param name="deviceId">Device Id.</param>
    /// <param name="deviceType">Device Type</param>
    private void RegisterDeviceAlertsNoWaiting(string deviceId, string deviceType)
    {
        // Register alert for all received MQTT messages and MQTT connection information
        uint[] alertConnIds = [1, 2];
        try
        {
            // Alerts are registered once for each of the two connection IDs, and the connection ID
            // doubles as the transaction ID of each request.
            foreach (var connId in alertConnIds)
            {
                var msg = new InputNG(RegisterAlertsMessageId)
                {
                    ApiId = MqttRpcStateObject.Instance.Definitions.Id, // Set DRATAVO Connect Core API Id
                    ApiInstanceId = MqttRpcStateObject.Instance.GetSettings().ApiIpAddress,
                    TransactionId = connId,
                    DeviceId = deviceId,
                    DeviceType = deviceType
                };

                var msgDefs = new MqttRpcMessageDefinition
                {
                    RpcMethodId = "settings",
                    ConnectMessageId = "Success",
                    ResponseFlow = ResponseProcessingFlow.RpcInfo,
                    ErrorCodeMapper = MqttRpcApi.RpcErrorCodeMapper,
                    PayloadTemplate = CreateAlertRegistrationPayload(connId),
                };

                Log.Debug($"Registering alerts for {deviceId}, connection {connId}...");

                // Registration requests are not awaited. ExecuteCommandAsync returns null for
                // them, so no result is reported to the server.
                _ = Task.Run(async () =>
                        await ExecuteRegularCommandAsync(msg, msgDefs, deviceIdForAlertRegistration: msg.DeviceId)
                            .ConfigureAwait(false))
                    .ConfigureAwait(false);

                Log.Debug($"Started sending alert registration request to device {deviceId}, connection {connId}");
            }
        }
        catch (Exception e)
        {
            Log.Error($"Alerts setup failed. {e.Message}");
        }
    }

    #endregion

    /// <summary>
    /// Called when client has been disconnecting from a server.
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data.</param>
    public async Task OnClientDisconnectAsync(IListenerManager? sender, EventArgs e)
    {
        if (e is not MqttDisconnectOrReconnectEventArgs disconnectEventArgs)
        {
            Log.Error($"Unable to interpret disconnect event arguments: {e}");
            return;
        }

        // Dropping the topics of the lost connection lets the resubscription after reconnect go
        // through instead of being skipped as a duplicate.
        RemoveIncomingMessageHandlingInfoByConnectionType(disconnectEventArgs.ConnectionType);

        // Only the first disconnect of a series raises an alert, and only the last reconnect does,
        // so flapping does not flood the server.
        if (disconnectEventArgs.IsFirstDisconnection)
        {
            SendClientDisconnectOrReconnectAlertsAsync(disconnected: true);
        }
    }

    private void RemoveIncomingMessageHandlingInfoByConnectionType(MqttConnectionType connectionType)
    {
        var topicsToRemoveFromCurrentlySubscribed = CurrentlySubscribedTopics.Where(kvp => kvp.Value == connectionType)
                .Select(kvp => kvp.Key);

        foreach (var topic in topicsToRemoveFromCurrentlySubscribed)
        {
            CurrentlySubscribedTopics.TryRemove(topic, out _);
        }
    }

    /// <summary>
    /// Gets called when client has been reconnected to the server
    /// </summary>
    /// <param name="sender">Event sender.</param>
    /// <param name="e">Event data and additional Info.</param>
    public async Task OnClientReconnectAsync(IListenerManager? sender, EventArgs e)
    {
        if (e is not MqttDisconnectOrReconnectEventArgs reconnectEventArgs)
        {
            Log.Error($"Unable to interpret reconnect event arguments: {e}");
            return;
        }

        await SubscribeToTopicsByClusterRoleAsync(
            MqttRpcStateObject.Instance.GetSettings(),
            MqttRpcStateObject.Instance.Definitions).ConfigureAwait(false);

        if (reconnectEventArgs.IsLastReconnection)
        {
            SendClientDisconnectOrReconnectAlertsAsync(disconnected: false);
        }
    }

    private void SendClientDisconnectOrReconnectAlertsAsync(bool disconnected)
    {
        var customAlerts = PACustomAlertHelper.CreateApiInstanceAlertMessages(
            MqttRpcStateObject.Instance.GetSettings()?.ApiIpAddress,
            MqttRpcStateObject.Instance.GetAllApiDefinitions().Select(d => d.Id), disconnected);

        foreach (var alert in customAlerts)
        {
            SendToServerConnectionHandler(alert, this, ConnectionType.TransactionEngine);
        }
    }

    private async Task SubscribeAsync(string topic, int qos, MqttConnectionType connectionType)
    {
        // Subscriptions on a disconnected client are skipped, and they are not retried here.
        if (!MqttConnection.IsClientConnected(connectionType))
        {
            Log.Warn($"Unable to subscribe to {topic}: {connectionType} client is disconnected");
            return;
        }

        // A topic that is already recorded is not subscribed again. The record is made before the
        // broker call.
        if (!CurrentlySubscribedTopics.TryAdd(topic, connectionType))
        {
            Log.Debug($"Already subscribe to topic {topic}");
            return;
        }

        await MqttConnection.SubscribeAsync(topic, qos, connectionType).ConfigureAwait(false);
    }

    /// <summary>
    /// Subscribes to the device-specific response topic for the given device.
    /// </summary>
    /// <param name="apiDefs">MQTT RPC API definitions containing topic templates and parameters</param>
    /// <param name="settings">MQTT RPC settings with tenant and connection configuration</param>
    /// <param name="msg">Input message containing device ID for topic generation</param>
    /// <remarks>
    /// Sends an MQTT SUBSCRIBE packet with a server topic in the format: {tenantId}/{deviceId}/rpc/response
    /// where deviceId is populated from the input message. The subscription enables receiving asynchronous
    /// command responses and device notifications from the specific device.
    /// </remarks>
    public async Task SubscribeToDeviceResponseTopicAsync(MqttRpcApi apiDefs, MqttRpcSettings settings, InputNG msg)
    {
        var topic = MqttDataParser.GetTopic(
            [
                msg,
                settings
            ],
            apiDefs.RpcResponseTopicTemplate,
            apiDefs.RpcResponseTopicParams,
            settings.TenantId);

        await SubscribeAsync(topic, qos: 1, MqttConnectionType.Response).ConfigureAwait(false);
    }

    private async Task SubscribeToTopicsByClusterRoleAsync(MqttRpcSettings settings, MqttRpcApi apiDefs)
    {
        // Without a cluster, or as a secondary server, this instance monitors the devices itself.
        if (MqttRpcStateObject.Instance.ClusterSettings is null ||
            MqttRpcStateObject.Instance.ClusterSettings.ClusterRole == ClusterPaRole.Boss)
        {
            await SubscribeToAllPresenceAndNotificationTopicsAsync(apiDefs, settings).ConfigureAwait(false);
        }
        else
        {
            await SubscribeToAllDeviceAlertsAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Subscribes to retained presence and general alert topics for device online/offline detection.
    /// </summary>
    /// <param name="apiDefs">MQTT RPC API definitions containing topic templates and parameters</param>
    /// <param name="settings">MQTT RPC settings with tenant information</param>
    /// <remarks>
    /// Subscribes to two critical system topics: presence topic with retained flag (optimized only in case of PA cluster)
    /// and non-retained notification topic.
    /// The presence subscription enables device connection state monitoring, while notifications handle real-time system alerts.
    /// </remarks>
    public async Task SubscribeToAllPresenceAndNotificationTopicsAsync(MqttRpcApi apiDefs, MqttRpcSettings settings)
    {
        var tenantId = settings.TenantId;

        var qos = (byte)1;
        var presenceSubscribeTask = SubscribeAsync(PrependTopicWithTenantId(apiDefs.ZebraPresenceTopic, tenantId),
            qos, MqttConnectionType.Retained);
        var rpcNotificationSubscribeTask =
            SubscribeAsync(PrependTopicWithTenantId(apiDefs.RpcNotifcationTopic, tenantId), qos,
                MqttConnectionType.Alert);

        await Task.WhenAll(presenceSubscribeTask, rpcNotificationSubscribeTask).ConfigureAwait(false);
    }

    #region SubscribeToAllRetainedMessages

    /// <summary>
    /// Subscribes to all device presence topics to receive retained presence information and start monitoring device connection states.
    /// </summary>
    /// <remarks>
    /// Subscribes to the presence topic with tenant ID and wildcard device ID that manage subscriptions for multiple devices,
    /// using the retained bit to receive last-known presence state for all devices. This approach ensures immediate awareness of device online/offline status
    /// but gets device activity once it is connected.
    /// Presence subscriptions are used to automatically deduce device presence and detect new device joins to the MQTT broker.
    /// </remarks>
    private async Task SubscribeToAllRetainedMessagesAsync()
    {
        var settings = MqttRpcStateObject.Instance.GetSettings();
        var apiDefs = MqttRpcStateObject.Instance.Definitions;

        if (settings is null || apiDefs is null)
        {
            return;
        }

        Log.Debug("Subscribing to retained message topic");
        var tenantId = settings.TenantId;

        // Only subscribe to retained presence messages
        var retainedPresenceTopic = PrependTopicWithTenantId(apiDefs.ZebraPresenceTopic, tenantId);
        await SubscribeAsync(retainedPresenceTopic, 1, MqttConnectionType.Retained).ConfigureAwait(false);
        Log.Info("Finished subscribing to retained message topic");
    }

    #endregion

    #region SubscribeToAllDeviceAlerts

    /// <summary>
    /// Subscribes to device alert notifications topic for receiving non-retained device event notifications.
    /// </summary>
    /// <remarks>
    /// Subscribes to the RPC notification topic with tenant ID prefix using (tenantId/rpc/notification),
    /// enabling real-time monitoring of device alerts and operational events.
    /// This subscription receives non-retained notifications for ongoing device activities and status updates.
    /// </remarks>
    private async Task SubscribeToAllDeviceAlertsAsync()
    {
        var settings = MqttRpcStateObject.Instance.GetSettings();
        var apiDefs = MqttRpcStateObject.Instance.Definitions;

        if (settings is null || apiDefs is null)
        {
            return;
        }

        Log.Debug("Subscribing to device alert topic");
        var tenantId = settings.TenantId;

        // Only subscribe to non retained message
        var nonRetainedTopic = PrependTopicWithTenantId(apiDefs.RpcNotifcationTopic, tenantId);
        await SubscribeAsync(nonRetainedTopic, 1, MqttConnectionType.Alert).ConfigureAwait(false);
        Log.Info("Finished subscribing to device alert topic");
    }

    #endregion

    private async Task UnsubscribeAsync(string[] topics, MqttConnectionType connectionType)
    {
        if (topics == null) return;
        
        await MqttConnection.UnsubscribeAsync(topics, connectionType).ConfigureAwait(false);

        foreach (var topic in topics)
        {
            // The local records are removed only after the broker unsubscribe completes without
            // throwing.
            if (CurrentlySubscribedTopics.TryRemove(topic, out _))
            {
                Log.Info($"Successfully unsubscribed from topic {topic}");
            }
        }
    }

    private Task UnsubscribeAsync(string topic, MqttConnectionType connectionType)
    {
        return UnsubscribeAsync([topic], connectionType);
    }

    #region UnsubscribeFromAllDeviceResponses

    #region DevicesDictionaryMethods

    private async Task UnsubscribeFromAllDeviceResponsesAsync()
    {
        var settings = MqttRpcStateObject.Instance.GetSettings();
        var apiDefs = MqttRpcStateObject.Instance.Definitions;

        if (settings is null || apiDefs is null)
        {
            return;
        }

        // All response topics are dropped while the device contexts are kept.
        await UnsubscribeFromDeviceResponseTopicsAsync(apiDefs, settings, Devices.Keys,
                removeDevicesFromDictionary: false)
            .ConfigureAwait(false);
    }

    private async Task<bool> UnsubscribeFromDeviceResponseTopicsAsync(MqttRpcApi apiDefs,
        MqttRpcSettings settings,
        ICollection<string> devicesToRemove,
        bool removeDevicesFromDictionary = true)
    {
        Log.Debug($"Unsubscribing from device response topics for {devicesToRemove.Count} devices");

        try
        {
            var devicesTopicsToUnsubscribeFrom = new List<string>();
            foreach (var deviceId in devicesToRemove)
            {
                // Create temporary InputNG with the deviceId to create the topic string
                var topicCreatingMessage = new InputNG("Unsubscribe")
                {
                    DeviceId = deviceId
                };

                var deviceResponseTopic = MqttDataParser.GetTopic(
                    [
                        topicCreatingMessage,
                        settings
                    ],
                    apiDefs.RpcResponseTopicTemplate,
                    apiDefs.RpcResponseTopicParams,
                    settings.TenantId);

                devicesTopicsToUnsubscribeFrom.Add(deviceResponseTopic);

                // Devices are removed only while no command flow is running on them. Busy devices
                // keep their context and only lose the subscription.
                if (removeDevicesFromDictionary && Devices.TryGetValue(deviceId, out var deviceInfo))
                {
                    // Only remove devices for which no command is being executed: deviceInfo.StateMachine is null.
                    if (deviceInfo?.StateMachine is null)
                    {
                        Devices.TryRemove(deviceId, out _);
                    }
                }
            }

            await UnsubscribeAsync(devicesTopicsToUnsubscribeFrom.ToArray(), MqttConnectionType.Response)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error($"Exception when unsubscribing from device response topics: {ex.Message}");
            return false;
        }

        Log.Info($"Finished unsubscribing from device response topics for {devicesToRemove.Count} devices");
        return true;
    }

    #endregion

    #endregion

    #region UnsubscribeFromAllDeviceAlerts

    private async Task UnsubscribeFromAllDeviceAlertsAsync()
    {
        var settings = MqttRpcStateObject.Instance.GetSettings();
        var apiDefs = MqttRpcStateObject.Instance.Definitions;

        if (settings is null || apiDefs is null)
        {
            return;
        }

        Log.Debug("Unsubscribing from device alert topic");
        var tenantId = settings.TenantId;

        // Only unsubscribe from non retained message
        var nonRetainedTopic = PrependTopicWithTenantId(apiDefs.RpcNotifcationTopic, tenantId);
        await UnsubscribeAsync(nonRetainedTopic, MqttConnectionType.Alert).ConfigureAwait(false);

        Log.Info("Finished unsubscribing from device alert topic");
    }

    #endregion

    #region UnsubscribeFromAllRetainedMessages

    private async Task UnsubscribeFromAllRetainedMessagesAsync()
    {
        var settings = MqttRpcStateObject.Instance.GetSettings();
        var apiDefs = MqttRpcStateObject.Instance.Definitions;

        if (settings is null || apiDefs is null)
        {
            return;
        }

        Log.Debug("Unsubscribing from retained message topic");
        var tenantId = settings.TenantId;

        // Only unsubscribe from retained presence messages
        var retainedPresenceTopic = PrependTopicWithTenantId(apiDefs.ZebraPresenceTopic, tenantId);
        await UnsubscribeAsync(retainedPresenceTopic, MqttConnectionType.Retained)
            .ConfigureAwait(false);

        Log.Info("Finished unsubscribing from retained message topic");
    }

    #endregion

    /// <summary>
    /// Resolves the tenant ID with priority: FallbackTenantId > TenantIdLegacy > UseTenantId > "zebra" (default).
    /// </summary>
    /// <param name="settings">MQTT RPC settings containing tenant information</param>
    /// <returns>The resolved tenant ID following the priority hierarchy</returns>
    /// <remarks>
    /// Priority hierarchy:
    /// 1. FallbackTenantId - tenant ID configured for the protocol adapter (highest priority)
    /// 2. TenantIdLegacy - backward compatibility for UI uploaded tenant ID
    /// 3. UseTenantId + current DRATAVO Connect Core tenant name - if UseTenantId is true
    /// 4. DefaultTenantId ("zebra") - default tenant identifier (lowest priority)
    /// </remarks>
    private static string GetTenantIdOrDefault(MqttRpcSettings settings)
    {
        var fallbackTenantId = MqttRpcStateObject.Instance.FallbackTenantId;
        if (!string.IsNullOrWhiteSpace(fallbackTenantId))
        {
            return fallbackTenantId;
        }

        if (!string.IsNullOrWhiteSpace(settings.TenantIdLegacy))
        {
            return settings.TenantIdLegacy;
        }


        if (settings.UseTenantId)
        {
            return MqttRpcStateObject.Instance.TenantId;
        }

        return DefaultTenantId;
    }

    private void StartQueueProcessingTasks()
    {
        Log.Info($"Starting {NumRetainedMessageProcessingTasks} retained message queue processing task(s)");
        // One worker is started per configured task. With zero, nothing ever reads retained
        // messages and they stay in the channel.
        for (var i = 0; i < NumRetainedMessageProcessingTasks; i++)
        {
            var task = Task.Run(async () =>
            {
                // Workers stop when the main handler token is cancelled. Closing the channel
                // writer ends a pending ReadAsync with an exception that is not one of the caught
                // types.
                await ProcessInQueueAsync(RetainedMessageChannel, MainHandlerCts.Token).ConfigureAwait(false);
            });
            QueueTasks.Add(task);
        }
    }

    private async Task ProcessInQueueAsync(ChannelReader<MqttResponseData> queue, CancellationToken ct)
    {
        // NotSupportedException is logged and the loop keeps reading. Cancellation and disposal
        // end the worker.
        while (!ct.IsCancellationRequested)
        {
            try
            {
                var data = await queue.ReadAsync(ct).ConfigureAwait(false);
                await HandleReceivedMqttMessageAsync(data).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (ObjectDisposedException)
            {
                break;
            }
            catch (NotSupportedException e)
            {
                Log.Error(
                    $"Failed to process a message; no more threads {e}, queue size {queue.Count}");
            }
        }

        Log.Info($"Stopping to read from a queue of incoming messages. queue size {queue.Count}");
    }

    /// <summary>
    /// Prioritizes processing retained messages, and queues all other messages for parallel processing.
    /// </summary>
    /// <param name="data">MQTT response data containing message payload and topic information</param>
    /// <param name="sender">Sender of the event</param>
    /// <returns>True if the message was processed or queued; False if an error occurred and was not queued.</returns>
    public async Task<bool> HandleMessageAsync(MqttResponseData data, IListenerManager? sender)
    {
        // Retained messages go into the unbounded channel, where the queue worker tasks process
        // them in parallel. All other messages are handled inline on the caller's task.
        if (data.IsRetainedMessage)
        {
            // Retained messages are queued; the queue is unbounded, so writing does not block
            await RetainedMessageChannel.Writer.WriteAsync(data).ConfigureAwait(false);
            Log.Info(
                $"Received topic: {data.Topic}, number of message bytes: {data.Message.Length}, queue size (retained): {RetainedMessageChannel.Reader.Count}");
            return true;
        }

        return await HandleReceivedMqttMessageAsync(data).ConfigureAwait(false);
    }

    /// <summary>
    /// Each message is parsed as JSON-RPC and routed by the last topic segment. It returns true
    /// only when the message was handled.
    /// </summary>
    private async Task<bool> HandleReceivedMqttMessageAsync(MqttResponseData data)
    {
        var payload = data.Message;
        var topic = data.Topic;

        var patoMSMessageMetrics = new PAtoMSMessageMetrics()
            { PAToMSMessageType = PAToMSMessageType.Alert };
        patoMSMessageMetrics.SignalResponseOrAlertMessageProcessingStart();

        try
        {
            string? messageString = null;
            if (Log.IsDebugEnabled)
            {
                messageString = Encoding.UTF8.GetString(payload);
            }

            if (payload == null || string.IsNullOrEmpty(topic))
            {
                Log.Error("Empty payload or topic in a received message");
                return false;
            }

            Log.Debug($"Received = {messageString} on topic {topic}");
            var topicTokens = topic.Split('/');

            // At least two segments are needed to take both the device ID and the processing token
            // from the end of the topic.
            if (topicTokens.Length < 2)
            {
                Log.Error($"Can't process topic {topic}, ignored.");
                return false;
            }

            // The device ID is the second-to-last topic segment, and the last segment selects the
            // handling. For example, "t1/ABC123/notification" gives device "ABC123" and token
            // "notification".
            var deviceId = topicTokens[^2];

            var deviceType = string.Empty;
            if (Devices.TryGetValue(deviceId, out var info))
            {
                deviceType = info.DeviceType;
            }

            var span = JsonSerializerUtilities.FindValidJsonIndex(payload);
            var notification =
                JsonSerializer.Deserialize<JsonRpcRequest>(payload.AsSpan(span.Item1, span.Item2),
                    JsonSerializerOptions);

            if (notification is null)
            {
                Log.Error($"Invalid JSON-RPC request received on topic {topic}. Ignored.");
                return false;
            }

            var processingTokenToCheck = topicTokens[^1];
            switch (processingTokenToCheck)
            {
                case "notification":

                    var (alert, processed) =
                        await ProcessNotificationAsync(deviceId, notification, patoMSMessageMetrics)
                            .ConfigureAwait(false);
                    if (!processed)
                    {
                        break;
                    }

                    if (alert is not null)
                    {
                        Log.Debug($"Message from topic {topic} from {deviceId} processed successfully");

                        // This device notification has been processed synchronously and forwarded to DRATAVO Connect Core.
                        SendAlertToMS(alert, deviceId, deviceType, patoMSMessageMetrics);
                    }
                    else
                    {
                        Log.Debug(
                            $"Message from topic {topic} from {deviceId} received successfully, alert processing will continue asynchronously");
                    }

                    return true;
                case "connected":
                    var msg = JsonSerializer.Deserialize<ConnectedMessageInfo>(
                        notification.Parameters,
                        JsonSerializerOptions)!;
                    await ProcessConnectedMessageAsync(deviceId, msg, topicTokens).ConfigureAwait(false);
                    // Update version and get firmware update alert here.
                    if (msg.Connected && Devices.TryGetValue(deviceId, out var firmwareUpdateContext))
                    {
                        // The first connect only records the version. It is not treated as a
                        // firmware change.
                        if (string.IsNullOrWhiteSpace(firmwareUpdateContext.Version))
                        {
                            // This is the first encounter of a device entering connected state.
                            // This can be due to several situations - connection is started with, after reboot or after an MQTT re-connect.
                            // In this case, we reset firmware version based on the MQTT alert received from the device and assume that the context has not been changed since PA's last run.
                            firmwareUpdateContext.Version = msg.ApplName;
                        }

                        // A new application version, or any connect while the flow waits in
                        // ApplyFirmware, ends the firmware flow. A failure alert is sent if the
                        // update did not succeed.
                        if (firmwareUpdateContext.Version != msg.ApplName ||
                            firmwareUpdateContext.StateMachine?.CurrentState == State.ApplyFirmware)
                        {
                            // Device must have rebooted with new firmware version, check for Firmware update alert to send to MS, regardless of if
                            // a state machine is currently active to send a failure alert
                            Log.Info(
                                $"Firmware version for device {deviceId} updated from {firmwareUpdateContext.Version} to {msg.ApplName}");
                            firmwareUpdateContext.Version = msg.ApplName;

                            // The state transition runs on another task so this handler returns at
                            // once.
                            _ = Task.Run(async () =>
                            {
                                await HandleStateMachineFirmwareUpdateResultAsync(deviceId, notification, info,
                                    patoMSMessageMetrics).ConfigureAwait(false);
                            });
                        }

                        return true;
                    }

                    break;
                default:
                    Log.Debug($"Unknown message {messageString} from topic {topic}.");
                    break;
            }

            Log.Debug($"Message from topic {topic} from {deviceId} ignored");
        }
        catch (OperationCanceledException)
        {
            Log.Debug($"Message from topic {topic} ignored: Operation was cancelled");
        }
        catch (Exception e)
        {
            Log.Error($"Message from topic {topic} ignored with exception", e);
        }
        
        return false;
    }

    private async Task<(MqttRpcAlert, bool)> ProcessNotificationAsync(string deviceId, JsonRpcRequest notification,
        PAtoMSMessageMetrics? metrics)
    {
        DeviceBasicInfo? context;
        MqttRpcAlert alert = null;
        var success = false;

        switch (notification.Method)
        {
            case "alert":
                // Oversized raw print data is truncated before it goes into the alert.
                EnsureMaxSizeForPrintEventRawData(notification);

                alert = new MqttRpcAlert
                {
                    Id = $"{notification.Parameters["condition_id"]}_{notification.Parameters["condition_state"]}",
                    Type = notification.Parameters["type_id"].ToString(),
                    Timestamp = DateTime.ParseExact(notification.Parameters["time_stamp"].ToString()!,
                        "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    Data = notification.Data,
                    ErrorCode = notification.ErrorCode,
                    ErrorStatus = notification.ErrorStatus
                };

                // Example: type "Warning" and Id "PAPER OUT_SET" give the description "Warning
                // PAPER OUT_SET".
                alert.Description = $"{alert.Type} {alert.Id}";
                break;
            case "error":
                var msgDefMid = MqttRpcStateObject.Instance.Definitions.GetMessageDefinition(notification.Method);
                var statusCode = notification.Parameters["code"];
                // An error notification without a code produces no alert and is reported as not
                // processed.
                if (statusCode is not null)
                {
                    alert = new MqttRpcAlert
                    {
                        Id = "InternalError",
                        Type = "Error",
                        Timestamp = DateTime.UtcNow,
                        Description = "General during RPC command processing. " +
                                      MqttRpcHelper.GetError(msgDefMid.ErrorCodeMapper, (int)statusCode)
                    };
                }

                break;
            case "csr_ready":
                throw new NotImplementedException("CSR feature is not implemented.");
            case "file-download_complete":
                // This condition is true when either preparing for firmware image download or installing root certificates is completed
                if (Devices.TryGetValue(deviceId, out context))
                {
                    // With a running flow, the result drives the state machine in the background.
                    // Without one, it becomes a plain download alert.
                    if (context.StateMachine is not null)
                    {
                        success = true;
                        _ = Task.Run(async () =>
                        {
                            await HandleStateMachineFileDownloadResultAsync(deviceId, notification, context, metrics)
                                .ConfigureAwait(false);
                        });
                    }
                    else
                    {
                        (alert, success) = GetFileDownloadResult(deviceId, notification, context);
                    }
                }
                else
                {
                    Log.Warn($"Unexpected notification {notification.Method} from device {deviceId}. No Context found. Ignored.");
                }

                break;
            case "file-apply_firmware_failure":
                // If firmware install fails, the final file-apply_firmware in the chain is used to send failure alert
                // Process failure alert, Clear context
                var statusCp = notification.Parameters["status_code"];
                var applyFirmwareError = new MqttRpcAlert
                {
                    Id = "Firmware Installation_Fail",
                    Type = "Error",
                    Timestamp = DateTime.UtcNow,
                    Description =
                        $"Installation failed.{MqttRpcHelper.GetError(MqttRpcApi.FileAndFirmwareErrorCodeMapper, (int)statusCp)}; {notification.Parameters["installer_log"]}"
                };
                alert = applyFirmwareError;
                // Upon command error, Clear context
                if (Devices.TryGetValue(deviceId, out var c))
                {
                    c.ClearMessageAndStateContext();
                }
                else
                {
                    Log.Warn($"Unexpected notification {notification.Method} from device: {deviceId}");
                }

                break;
            default:
                Log.Warn($"Unknown notification {notification.Method}, from device:{deviceId}. Ignored.");
                break;
        }

        // A notification counts as processed if it produced an alert, or if it was handed to a
        // background flow.
        return (alert, alert is not null || success);
    }

    /// <summary>
    /// Handles state transition as a background task for firmware update result processing.
    /// </summary>
    /// <param name="deviceId">Device Id</param>
    /// <param name="notification">Notification which triggers the state transition</param>
    /// <param name="context">Device context</param>
    /// <param name="metrics"></param>
    /// <remarks>
    /// This method handles state transition for firmware update result processing.
    /// By doing so, we get the PA to respond to HandleMessageAsync(xxx) immediately 
    /// and avoid sending duplicate responses for the same transaction Id.
    /// Current result is sent after all pending responses are sent.
    /// </remarks>
    private async Task HandleStateMachineFirmwareUpdateResultAsync(string deviceId, JsonRpcRequest notification,
        DeviceBasicInfo context, PAtoMSMessageMetrics metrics)
    {
        try
        {
            MqttRpcAlert? alertToSend =
                await HandleStateTransitionAsync(deviceId, notification, context, applyFirmwareSuccessfulReboot: true)
                    .ConfigureAwait(false);
            // If no alert came back from the transition, a success alert is still sent for the
            // reboot with the new version.
            if (alertToSend is null)
            {
                Log.Warn(
                    $"State machine for applying firmware to device {deviceId} does not exist - creating new alert to send to the Management Server");
                alertToSend = CreateFirmwareUpdateSuccessAlert(context.Version);
            }

            SendAlertToMS(alertToSend, deviceId, context.DeviceType, metrics);
        }
        catch (Exception e)
        {
            Log.Error($"Exception when handling firmware update result for device {deviceId}", e);
        }
    }

    /// <summary>
    /// Handles state transition as a background task for file download result processing.
    /// </summary>
    /// <param name="deviceId">Device Id</param>
    /// <param name="notification">Notification which triggers the state transition</param>
    /// <param name="context">Device context</param>
    /// <param name="metrics"></param>
    /// <remarks>
    /// This method handles state transition for file download result processing.
    /// By doing so, we get the PA to respond to HandleMessageAsync(xxx) immediately 
    /// and avoid sending duplicate responses for the same transaction Id.
    /// Current result is sent after all pending responses are sent.
    /// </remarks>
    private async Task HandleStateMachineFileDownloadResultAsync(string deviceId, JsonRpcRequest notification,
        DeviceBasicInfo context, PAtoMSMessageMetrics metrics)
    {
        try
        {
            MqttRpcAlert? alertToSend =
                await HandleStateTransitionAsync(deviceId, notification, context).ConfigureAwait(false);
            if (alertToSend is not null)
            {
                SendAlertToMS(alertToSend, deviceId, context.DeviceType, metrics);
            }
        }
        catch (Exception e)
        {
            Log.Error($"Exception when handling file download result for device {deviceId}", e);
        }
    }

    #region

    /// <summary>
    /// Processes a connect event (an MQTT message) for a device.
    /// </summary>
    /// <remarks>
    /// 'Connect' and 'Disconnect' message are sent very frequently and all at once to the PAs. 
    /// This leads to contention inside CHM. 
    /// To improve situation we send device discovery notifications to CHM only once for every 'new' device.
    /// </remarks>
    /// <param name="msg">Input message received on the MQTT connection.</param>
    /// <param name="topicTokens">Array of tokens splitted with '/' from a message.</param>
    /// <param name="deviceId">Device ID that was parsed from the topic.</param>
    private async Task ProcessConnectedMessageAsync(string deviceId, ConnectedMessageInfo msg,
        string[] topicTokens)
    {
        Log.Debug(
            $"Received message from device:{deviceId}, type:Zebra@@{msg.DeviceProductName}@@{msg.ApiVersion} and connected state:{msg.Connected}");

        var strippedModelName = StripModelVariants(msg.DeviceProductName);
        var type =
            $"Zebra@@{strippedModelName}@@{msg.ApiVersion}";

        if (msg.Connected)
        {
            // A context is created on connect, except on an active secondary server. The device
            // type is recorded, and the version becomes the baseline for detecting firmware
            // changes.
            if (!Devices.TryGetValue(deviceId, out var deviceInfo))
            {
                // Create missing Device Context if not in a cluster OR if in a cluster and assigned as a SecondaryServer
                if (MqttRpcStateObject.Instance.ClusterSettings is null ||
                    MqttRpcStateObject.Instance.ClusterSettings is
                        { ClusterRole: not ClusterPaRole.Worker })
                {
                    // Don't add the device context if we're on a ActiveSecondaryServer to preserve native PA behaviour,
                    // since device context is only used for file downloads or state machines
                    Devices[deviceId] = new DeviceBasicInfo(type) { Version = msg.ApplName };
                }
            }

            // Send device discovery notification
            var newDevice = new DiscoveredDevice(deviceId, type)
            {
                ApiId = MqttRpcStateObject.Instance.Definitions.Id, // Set DRATAVO Connect Core API Id
                ApiInstanceAddress = MqttRpcStateObject.Instance.GetSettings().ApiIpAddress
            };
            // Both connect and disconnect events go through the new device helper, which reports
            // each new device once instead of on every presence message.
            await NewDeviceHelper.WriteDeviceToChannelAsync(newDevice, MainHandlerCts.Token).ConfigureAwait(false);
        }

        if (!msg.Connected)
        {
            var newDevice = new DiscoveredDevice(deviceId, type, MqttRpcStateObject.Instance.Definitions.Id, true)
            {
                ApiInstanceAddress = MqttRpcStateObject.Instance.GetSettings().ApiIpAddress
            };
            
            await NewDeviceHelper.WriteDeviceToChannelAsync(newDevice, MainHandlerCts.Token).ConfigureAwait(false);
        }
    }

    #endregion

    /// <summary>
    /// Strips model variants from device name.
    /// </summary>
    /// <param name="model">Device model.</param>
    /// <returns>Initial device name without "Plus", "PlusOrg" or other variants.</returns>
    private static string StripModelVariants(string model)
    {
        var splittedDeviceName = model.Split(' ');

        var originalEndIdx = 0;
        // This counts the non-digit characters at the end of the first word. Example: "ZT411R
        // Plus" strips "R" to give "ZT411", then adds " Plus" back, giving "ZT411 Plus". A first
        // word with no digits is stripped completely.
        for (var i = splittedDeviceName[0].Length - 1; i >= 0; i--)
        {
            if (char.IsNumber(model[i])) break;
            originalEndIdx++;
        }

        var baseModelName = originalEndIdx > 0
            ? splittedDeviceName[0].Remove(splittedDeviceName[0].Length - originalEndIdx)
            : splittedDeviceName[0];


        return splittedDeviceName.Any(x => x == "Plus") ? baseModelName + " Plus" : baseModelName;
    }

    /// <summary>
    /// Processes new device entities and registers device alerts.
    /// </summary>
    /// <param name="newDevices">Collection of new devices to be processed.</param>
    private void RegisterDeviceAlertsForNewDevices(IEnumerable<DiscoveredDevice>? newDevices)
    {
        if (newDevices is null)
        {
            return;
        }
        
        foreach (var device in newDevices)
        {
            RegisterDeviceAlertsNoWaiting(device.Id, device.Type);
        }
    }

    private NewDeviceHelper BuildNewDeviceHelper()
    {
        return new NewDeviceHelper(
            MqttRpcStateObject.Instance.NewDeviceSettings,
            ProcessNewDevicesHelper,
            TimeProvider.System,
            RegisterDeviceAlertsForNewDevices
        );
    }

    /// <summary>
    /// Checks if the raw data of a notification exceeds the configured maximum size,
    /// and truncates it if necessary.
    /// </summary>
    /// <param name="notification">The JSON-RPC request notification</param>
    private static void EnsureMaxSizeForPrintEventRawData(JsonRpcRequest? notification)
    {
        // The limit is in kilobytes times 1024 and is compared with the string length in
        // characters. Example: 4 gives 4096.
        var maxPrintEventRawDataSizeBytes = MqttRpcStateObject.Instance.MaxPrintEventRawDataSizeKb * 1024;

        if (notification?.Data != null &&
            notification.Data.TryGetPropertyValue("RawPrintStringData", out var rawPrintString) &&
            rawPrintString is JsonValue rawPrintStringValue &&
            rawPrintStringValue.TryGetValue<string>(out var str) &&
            str.Length > maxPrintEventRawDataSizeBytes)
        {
            Log.Debug($"Print event with ID {notification.Id} has raw data larger than the limit of {maxPrintEventRawDataSizeBytes} characters, truncating");

            notification.Data["RawPrintStringData"] =
                JsonValue.Create(str.TruncateTo(maxPrintEventRawDataSizeBytes));
        }
    }

    private class FileDownloadData
    {
        [JsonPropertyName("filename")]
        public string Filename { get; set; }

        [JsonPropertyName("web_address")]
        public string WebAddress { get; set; }

        [JsonPropertyName("digest")]
        public string Digest { get; set; }

        [JsonPropertyName("size")]
        public int Size { get; set; }

        [JsonPropertyName("ca_file")]
        public string CaFile { get; set; }

        /// <summary>
        /// The default of 2 matches the plain file type used for non-firmware downloads.
        /// </summary>
        [JsonPropertyName("type")]
        public int Type { get; set; } = 2;
    }
}
