/*
 * Bridges a JSON-RPC-over-MQTT device protocol into the shared message-handler pipeline.
 * Registration settings create and connect one MQTT client, and topic subscriptions then follow
 * the cluster role: presence and notification topics when primary or unclustered, notification
 * topics only when standby. Device actions are sent as JSON-RPC requests on
 * "<tenant>/<device>/command", with replies published back to the core later. Incoming "connected"
 * and "notification" messages become discovered-device records and alerts. Multi-step actions
 * (firmware, certificate downloads, MQTT settings) keep a per-device state machine in Devices that
 * advances as file-download_complete notifications arrive. Init must run before Start, because
 * Start's worker tasks drain the retained-message channel that Init creates.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using BlushingPenguin.JsonPath;
using MQTTnet.Protocol;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Base.JsonParser;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Base.Statistics;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities.Definitions;
using Dratavo.IoT.Protocols.Stacks.MqttRpc.Utilities;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.Connections;
using Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser;
using MSJsonSerializerUtilities = Dratavo.IoT.Common.Json.JsonSerializerUtilities;
using Extensions = Dratavo.IoT.Common.Extensions.Extensions;
using System.Text.Json;
using Dratavo.IoT.Common;
using System.Diagnostics;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc
{
    /// <inheritdoc />
    /// <summary>
    /// MqttRpc message handler.
    /// </summary>
    public class MqttRpcMessageHandler : BaseMessageHandler<MqttRpcApi, MqttRpcMessageDefinition>, IMessageHandler<MqttResponseData>
    {
        /// <summary>
        /// Delay FinalizeCreatingRegistrationResponse waits before subscribing to topics. The timer
        /// is one-shot, so subscriptions are applied once, 3000 ms after the registration response
        /// is built.
        /// </summary>
        private const int WaitTimeBeforeApplyingRegistrationDefsMs = 3000;
        /// <summary>
        /// Key in a message's AdditionalBatchItems where ExecuteRegularCommandAsync stores the
        /// rendered JSON payload and later looks it up, so running the same message again reuses
        /// the first rendering instead of re-evaluating the template.
        /// </summary>
        private const string ExistingPayloadTokenKey = "ExistingPayloadToken";
        /// <summary>
        /// Tenant segment of last resort. GetTenantIdOrDefault returns it when no fallback, legacy
        /// or configured tenant applies, and GetCommandTopic uses it when no settings are
        /// registered at all.
        /// </summary>
        internal const string DefaultTenantId = "zebra";
        /// <summary>
        /// Final segment of every command topic. GetCommandTopic builds
        /// "&lt;tenant&gt;/&lt;device&gt;/command" with it.
        /// </summary>
        internal const string CommandTopicSuffix = "command";

        protected const string NewDevicesMessageId = "NewDevices";
        /// <summary>
        /// Key under which GetRegistrationSettingsFromInitializeMessage finds the serialized
        /// settings list inside an initialize message.
        /// </summary>
        protected const string RegisterSettingsMessageId = "RegisterAPISettings";
        protected const string RegisterSettingsJsonSegmentId = "RegisterAPISettingsJson";
        /// <summary>
        /// Message id given to every alert that SendAlertToMS forwards to the core.
        /// </summary>
        protected const string AlertMessageId = "ZebraAlert";
        /// <summary>
        /// Message id given to the per-connection alert registration commands built in
        /// RegisterDeviceAlertsNoWaiting.
        /// </summary>
        protected const string RegisterAlertsMessageId = "ZebraRegisterAlerts";
        protected const string DeleteLocalStorageMessageId = "DeleteLocalStorage";

        protected const string GetHealthState = "GetHealthState";
        protected const string HealthState = "HealthState";

        protected const string DeployCert = "DeployCertificate";
        protected const string ActivateCert = "ActivateCertificate";
        protected const string CancelActivateCert = "CancelCertificateActivation";

        /// <summary>
        /// Device-side file names for the two MQTT connections. GetMqttFileNameForConnection
        /// chooses between them through the Connection1 and Connection2 lists.
        /// </summary>
        public const string Mqtt1RootCertName = "E:MQTT1_CA.NRD";
        public const string Mqtt1ClientCertName = "E:MQTT1_CERT.NRD";
        public const string Mqtt1ClientKeyName = "E:MQTT1_KEY.NRD";
        public const string Mqtt2RootCertName = "E:MQTT2_CA.NRD";
        public const string Mqtt2ClientCertName = "E:MQTT2_CERT.NRD";
        public const string Mqtt2ClientKeyName = "E:MQTT2_KEY.NRD";

        /// <summary>
        /// Device-side Wi-Fi file names. The root and client certificate names are picked in the
        /// ChangeWifiCerts flow, and the key name in the DownloadWifiKey state action.
        /// </summary>
        public const string WifiRootCertName = "E:CACERTSV.NRD";
        public const string WifiClientCertName = "E:CERTCLN.NRD";
        public const string WifiClientKeyName = "E:PRIVKEY.NRD";

        protected const string WiredRootCertName = " E:WIRED_CA.NRD";
        protected const string WiredClientCertName = "E:WIRED_CERT.NRD";
        protected const string WiredClientKeyName = "E:WIRED_KEY.NRD";

        /// <summary>
        /// Property of an action resource that holds the File Store object (url, size, sha256Hash)
        /// in the FileDownload flow.
        /// </summary>
        protected const string FileJsonKey = "File";
        /// <summary>
        /// Keys looked up under the resource's "Certificates" object by
        /// GetCertificateDataFromResource; they are also what the flows use to decide whether a
        /// root cert, client cert or client key was supplied.
        /// </summary>
        public const string CaCertJsonKey = "root-cert";
        public const string CertJsonKey = "client-cert";
        public const string CertKeyJsonKey = "client-key";
        /// <summary>
        /// If the resource's "Settings" object contains this key, GetMqttFileNameForConnection
        /// chooses the connection 1 file names; if it does not, it chooses connection 2.
        /// </summary>
        protected const string Connection1AddrJsonKey = "mqtt-conn1-server_address";

        /// <summary>
        /// Both lists are ordered root cert, client cert, client key, and
        /// GetMqttFileNameForConnection indexes them with 0, 1 and 2 in that order. Reordering them
        /// would write downloaded content to the wrong device file.
        /// </summary>
        protected static List<string> Connection1 = new List<string> { Mqtt1RootCertName, Mqtt1ClientCertName, Mqtt1ClientKeyName };
        protected static List<string> Connection2 = new List<string> { Mqtt2RootCertName, Mqtt2ClientCertName, Mqtt2ClientKeyName };

        /// <summary>
        /// Admits one DisconnectAndClearAllClientInfoAsync at a time, so a registration and a Close
        /// cannot interleave the client teardown, the cache clearing and the NewDeviceHelper
        /// rebuild.
        /// </summary>
        private readonly SemaphoreSlim disconnectionLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Per-device state keyed by device id: type, last known firmware version, and the
        /// in-flight action message with its state machine. Filled by connected messages (except on
        /// a standby adapter) and by custom commands in clustered setups; cleared on disconnect and
        /// when leaving the primary role.
        /// </summary>
        private ConcurrentDictionary<string, DeviceBasicInfo> Devices { get; } =
            new ConcurrentDictionary<string, DeviceBasicInfo>();

		/// <summary>
		/// Maps a download's SHA-256 hash to its file name. ExecuteFileDownloadCommandAsync writes
		/// it, and GetFileDownloadResult reads it through the notification's "digest" to name the
		/// file in alerts. A repeated hash overwrites the entry, and this class never removes
		/// entries.
		/// </summary>
		private ConcurrentDictionary<string, string> Files { get; } =
            new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Retained-message worker tasks created by StartQueueProcessingTasks. Close clears this
        /// list without awaiting the tasks.
        /// </summary>
        private List<Task> QueueTasks { get; } = new List<Task>();
        /// <summary>
        /// Guards the creation and start of a device state machine in ProcessCustomCommandAsync.
        /// The initial count of 1 makes it a mutex.
        /// </summary>
        private SemaphoreSlim TransitionsSem { get; } = new SemaphoreSlim(1);

        /// <summary>
        /// Keeps track of topics this handler is currently subscribed to.
        /// </summary>
        private ConcurrentDictionary<string, MqttConnectionType> CurrentlySubscribedTopics { get; } = new ConcurrentDictionary<string, MqttConnectionType>();

        /// <summary>
        /// Initializes an instance of <see cref="MqttRpcMessageHandler"/>.
        /// </summary>
        /// <param name="numRetainedMessageProcessingTasks">The pre-set number of thread(s) used for retained message processing.</param>
        public MqttRpcMessageHandler(int numRetainedMessageProcessingTasks) : base(MqttRpcStateObject.Instance)
        {
            // Read by StartQueueProcessingTasks. A value of zero starts no workers, so retained
            // messages would pile up unread in the unbounded channel.
            NumRetainedMessageProcessingTasks = numRetainedMessageProcessingTasks;
        }

        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private MqttConnection MqttConnection { get; set; }
        /// <summary>
        /// Gets json rpc handler.
        /// </summary>
        private JsonRpcHandler JsonRpcHandler { get; set; }

        /// <summary>
        /// Gets the pre-set number of thread(s) used for retained message processing.
        /// </summary>
        private int NumRetainedMessageProcessingTasks { get; }

        /// <summary>
        /// Gets the channel used for retained message processing.
        /// </summary>
        private Channel<MqttResponseData> RetainedMessageChannel { get; set; }

        /// <summary>
        /// Timer for delayed application of registration definitions.
        /// </summary>
        private System.Timers.Timer ApplyRegistrationDefsTimer { get; set; }

        private NewDeviceHelper NewDeviceHelper { get; set; }

        /// <summary>
        /// Creates the retained-message channel. It must exist before Start launches the readers
        /// and before HandleMessageAsync receives a retained message, since both dereference it.
        /// </summary>
        public override void Init()
        {
            base.Init();

            RetainedMessageChannel = Channel.CreateUnbounded<MqttResponseData>();
        }

        public override void Start()
        {
            base.Start();

            // Any helper left from an earlier Start is disposed before a fresh one is built, so
            // repeated Start calls do not stack helpers.
            NewDeviceHelper?.Dispose();
            NewDeviceHelper = BuildNewDeviceHelper();
            // Workers read with MainHandlerCts.Token, so they stop when the base handler cancels
            // that source.
            StartQueueProcessingTasks();
        }

        public override void Close()
        {
            base.Close();

            // wait for the disconnection task to complete, before disposing the main handler cancellation token below
            DisconnectAndClearAllClientInfoAsync().ConfigureAwait(false).GetAwaiter().GetResult();

            // The disconnect above has already stopped the timer, so disposing it here cannot
            // leave a pending subscription callback.
            ApplyRegistrationDefsTimer?.Dispose();
            NewDeviceHelper?.Dispose();

            // TryComplete returns false instead of throwing on a second Close. After completion,
            // writes from HandleMessageAsync fail rather than queue.
            RetainedMessageChannel?.Writer.TryComplete();
            // Only the references are dropped; the workers exit on their own once they observe
            // cancellation or disposal.
            QueueTasks.Clear();
        }

        /// <summary>
        /// Tears down the MQTT client and every cache tied to it under disconnectionLock. Both
        /// registration paths and Close call it before a new client is created or the handler is
        /// disposed.
        /// </summary>
        private async Task DisconnectAndClearAllClientInfoAsync()
        {
            await disconnectionLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // Stops a pending registration-subscription timer so it cannot subscribe on the
                // client being torn down.
                ApplyRegistrationDefsTimer?.Stop();
                await MqttConnection.DisconnectAndClearAllClientInfoAsync().ConfigureAwait(false);
                // The topic cache must be emptied together with the client; otherwise
                // SubscribeAsync would treat topics on the next client as already subscribed and
                // skip them.
                CurrentlySubscribedTopics.Clear();
                Devices.Clear();

                // A fresh helper replaces the old one, so devices queued for the previous client
                // are not reported against the new one.
                NewDeviceHelper?.Dispose();
                NewDeviceHelper = BuildNewDeviceHelper();
            }
            finally
            {
                disconnectionLock.Release();
            }
        }

        /// <summary>
        /// Passes acks from the central system and transaction-engine reconnects to
        /// NewDeviceHelper, then always lets the base handler process the event as well.
        /// </summary>
        public override Task<bool> HandleMessageAsync(TransactionEngineConnectionEvent data, IListenerManager sender)
        {
            if (data.EventType == TransactionEngineConnectionEventType.CentralSystemAckReceived)
            {
                NewDeviceHelper?.OnAckReceived(data.AckId);
            }
            else if (data.EventType == TransactionEngineConnectionEventType.Connected)
            {
                NewDeviceHelper?.OnTransactionEngineConnectionChange();
            }

            return base.HandleMessageAsync(data, sender);
        }

        /// <summary>
        /// MQTT connections are kept in a local property and all other types go to the base class.
        /// The cast throws InvalidCastException if an Mqtt-typed connection is not an
        /// MqttConnection.
        /// </summary>
        public override void AddConnection(IConnection connection, ConnectionType type = default)
        {
            switch (type)
            {
                case ConnectionType.Mqtt:
                    MqttConnection = (MqttConnection)connection;
                    return;
                default:
                    base.AddConnection(connection, type);
                    return;
            }
        }

        /// <summary>
        /// Mirrors AddConnection: the MQTT type resolves to the local property, and everything else
        /// is delegated.
        /// </summary>
        public override IConnection GetConnection(ConnectionType type = default)
        {
            return type switch
            {
                ConnectionType.Mqtt => MqttConnection,
                _ => base.GetConnection(type)
            };
        }

        public override void RemoveConnection(ConnectionType type = default)
        {
            switch (type)
            {
                case ConnectionType.Mqtt:
                    MqttConnection = null;
                    return;
                default:
                    base.RemoveConnection(type);
                    return;
            }
        }

        /// <summary>
        /// The handler set here is what ExecuteCommandAsync publishes through. If it is still null,
        /// the resulting exception is caught there and reported as a generic RPC failure.
        /// </summary>
        public void SetJsonRpcHandler(JsonRpcHandler handler)
        {
            JsonRpcHandler = handler;
        }

        /// <summary>
        /// Batches without device ids pass through unchanged; the others have their resource
        /// numbers wrapped in quotes before handling.
        /// </summary>
        protected override InputNG ModifyBatchInputMessageBeforeHandling(InputNG batchMsg)
        {
            if (batchMsg.DeviceIdList == null || batchMsg.DeviceIdList.Length == 0)
            {
                return batchMsg;
            }

            batchMsg.WrapResourceNumbersWithQuotes();
            return batchMsg;
        }

        /// <summary>
        /// Adds the MQTT connection's health entry under its component id, replacing any entry
        /// already stored under that key.
        /// </summary>
        protected override async Task<ConcurrentDictionary<string, HealthCheckState>> FinalizeBuildingHealthCheckStateAsync(
            ConcurrentDictionary<string, HealthCheckState> state)
        {
            var mqttHealthState = MqttConnection.GetHealthState();
            state[mqttHealthState.ComponentId] = mqttHealthState;

            return state;
        }

        protected override BaseClusterSettingsNG GetClusterSettingsFromClusterRoleChangeMessage(InputNG msg)
        {
            return SettingsParsingUtilities.ParseClusterSettings<MqttRpcClusterSettings>(msg);
        }

        /// <summary>
        /// The switch is on the role being left. Leaving standby subscribes to the presence topic
        /// that carries retained device messages. Leaving primary unsubscribes from it and forgets
        /// all devices. Any other previous role, or any exception, reports failure.
        /// </summary>
        protected override async Task<bool> TryChangeClusterRoleAsync(BaseClusterSettingsNG newClusterSettings, ClusterPaRole previousRole)
        {
            try
            {
                switch (previousRole)
                {
                    case ClusterPaRole.Stand_By:
                        await SubscribeToAllRetainedMessagesAsync().ConfigureAwait(false);
                        break;
                    case ClusterPaRole.Primary:
                        await UnsubscribeFromAllRetainedMessagesAsync().ConfigureAwait(false);
                        Devices.Clear();
                        break;
                    default:
                        // The log shows the new role even though the switch tested the previous
                        // one.
                        Log.Error($"Unrecognized cluster protocol adapter role: {newClusterSettings.ClusterRole}");
                        return false;
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Exception when changing cluster role", e);
                return false;
            }
        }

        /// <summary>
        /// Unsubscribes from the response topics of devices reassigned away from this adapter.
        /// Without devices to remove, or without registered settings, it reports success without
        /// touching the broker.
        /// </summary>
        protected override async Task<InputNG> ProcessAssignedDeviceChangeAsync(ClusterAssignedDeviceInfoMessage assignedDeviceInfo)
        {
            var protocolDefs = MqttRpcStateObject.Instance.Definitions;
            var settings = MqttRpcStateObject.Instance.GetSettings(); // Primary- we assume a single API instance (one set of MQTT settings)
            if (assignedDeviceInfo.DevicesToRemove?.Count > 0 && settings != null)
            {
                // need to unsubscribe from device topics before removing from dictionary
                bool success = await UnsubscribeFromDeviceResponseTopicsAsync(protocolDefs, settings, assignedDeviceInfo.DevicesToRemove).ConfigureAwait(false);
                if (!success)
                {
                    return Error("Failed to unsubscribe from device topics", false);
                }
            }

            return Success("Successfully unsubscribed from device topics");
        }

        /// <summary>
        /// Only the first settings entry is used, because this adapter serves one MQTT API
        /// instance. A missing or empty list yields null.
        /// </summary>
        protected override object GetRegistrationSettingsFromInitializeMessage(InitializeProtocolMessage initializeMsg, InputNG msg)
        {
            if (initializeMsg == null)
            {
                return null;
            }

            List<MqttRpcSettings> apiSettingsList = initializeMsg.GetAndDeserializeListOfSerializedItemsAs<MqttRpcSettings>(RegisterSettingsMessageId);
            return apiSettingsList?.FirstOrDefault();
        }

        protected override BaseClusterSettingsNG GetClusterSettingsFromInitializeMessage(InitializeProtocolMessage initializeMsg, InputNG msg)
        {
            return initializeMsg.GetItemAs<MqttRpcClusterSettings>("ClusterSettings");
        }

        /// <summary>
        /// Initialize-time registration. Null settings mean nothing to register. Otherwise the
        /// client id and tenant are fixed, the settings and rate limiting are recorded, any
        /// existing client is torn down, and a new client is created and connected.
        /// </summary>
        protected override async Task<AddInstanceCredentialsResult> ValidateAndAddInstanceCredentialsDuringInitializationAsync(InputNG msg, MqttRpcApi apiDefinitions, object registrationSettings)
        {
            var result = new AddInstanceCredentialsResult();

            var registerApiSettings = (MqttRpcSettings)registrationSettings;
            if (registerApiSettings == null)
            {
                result.NoInstancesToRegister = true;
                return result;
            }

            // The client id is always overwritten with the component id, and the tenant is
            // resolved through GetTenantIdOrDefault before the settings are stored.
            registerApiSettings.ClientId = MqttRpcStateObject.Instance.ComponentId;
            registerApiSettings.TenantId = GetTenantIdOrDefault(registerApiSettings);
            MqttRpcStateObject.Instance.AddOrUpdateSettings(msg.ApiId, registerApiSettings.ApiIpAddress, registerApiSettings);

            MqttRpcStateObject.Instance.RateLimitingModule.OnApiInstanceRegister(
                msg.ApiId,
                registerApiSettings.ApiIpAddress,
                apiDefinitions.RateLimitingOptions);

            if (MqttConnection.HasExistingClient)
            {
                await DisconnectAndClearAllClientInfoAsync();
            }

            // A client that cannot be built from the settings marks the instance format invalid,
            // and connection is not attempted.
            bool success = MqttConnection.CreateClient(registerApiSettings);
            if (!success)
            {
                Log.Error("Failed to create MQTT client from API instance settings");
                result.InstancesHaveValidFormat = false;
                return result;
            }

            result.InstancesHaveValidFormat = true;
            // A failed connect does not fail initialization: the instance stays valid-format and
            // its address is reported unreachable, so reconnection can follow.
            success = await MqttConnection.ConnectClientAsync(true).ConfigureAwait(false);
            if (!success)
            {
                Log.Warn("Failed to connect to existing MQTT client during initialization, will attempt to reconnect");
                result.UnreachableApiInstanceAddresses = new[] { registerApiSettings.ApiIpAddress };
            }

            Log.Debug("MQTT RPC PA initialization success");
            return result;
        }

        protected override async Task FinalizeInitializingProtocolAsync(InputNG msg, MqttRpcApi apiDefinitions, object registrationSettings, BaseClusterSettingsNG clusterSettings)
        {
            // Subscriptions are applied at once here only when a client exists; the registration
            // path defers them through the timer instead.
            if (MqttConnection.HasExistingClient)
            {
                var registrationSettingsTyped = (MqttRpcSettings)registrationSettings;
                await SubscribeToTopicsByClusterRoleAsync(registrationSettingsTyped, apiDefinitions).ConfigureAwait(false);
            }
        }

        protected override SettingsNG GetRegistrationSettingsFromRegistrationMessage(InputNG msg, MqttRpcApi apiDefinitions)
        {
            var settingsResource = msg.GetValue<JsonNode>("Settings");
            // A missing "Settings" node yields null settings rather than an exception.
            return settingsResource != null ? JsonSerializer.Deserialize<MqttRpcSettings>(settingsResource, JsonSerializerOptions) : null;
        }

        protected override async Task<bool> ValidateRegistrationAsync(InputNG msg, MqttRpcApi apiDefinitions, SettingsNG registrationSettings)
        {
            var settings = (MqttRpcSettings)registrationSettings;

            // Clustered adapters reject loopback broker addresses before any client is touched;
            // unclustered ones may register a loopback address.
            if (MqttRpcStateObject.Instance.ClusterSettings != null
                && !string.IsNullOrWhiteSpace(settings.ApiIpAddress)
                && URIHelper.IsLoopback(settings.ApiIpAddress))
            {
                Log.Error("An MQTT server registered with a loopback address (localhost or 127.0.0.1) is not supported for protocol adapter clustering. Please use the fully qualified domain name (FQDN) when registering the server in DRATAVO Connect.");
                return false;
            }

            settings.ClientId = MqttRpcStateObject.Instance.ComponentId;
            settings.TenantId = GetTenantIdOrDefault(settings);

            if (MqttConnection.HasExistingClient)
            {
                await DisconnectAndClearAllClientInfoAsync().ConfigureAwait(false);
            }

            // Unlike the initialize path, a connect failure here fails the whole registration.
            bool success = MqttConnection.CreateClient(settings);
            if (success)
            {
                success = await MqttConnection.ConnectClientAsync(false).ConfigureAwait(false);
            }

            return success;
        }

        protected override InputNG FinalizeCreatingRegistrationResponse(InputNG msg, MqttRpcApi apiDefinitions,
            SettingsNG registrationSettings, InputNG rmsg)
        {
            // The registration response echoes the resolved settings, including the overwritten
            // client id and tenant.
            var settings = (MqttRpcSettings)registrationSettings;
            rmsg.Resource = JsonSerializer.SerializeToNode(settings, JsonSerializerOptions);

            // topic subscription
            Log.Debug($"Applying registration definitions after {WaitTimeBeforeApplyingRegistrationDefsMs}ms");
            // The reset disposes the previous timer together with its handler, so if registrations
            // arrive within 3000 ms of each other, only the latest one's subscriptions run.
            ResetApplyRegistrationDefsTimer();
            ApplyRegistrationDefsTimer.Elapsed += (_, _) => OnApplyRegistrationDefsTimerElapsedAsync(msg.ApiId, settings);
            ApplyRegistrationDefsTimer.Start();

            return rmsg;
        }

        /// <summary>
        /// The method is async void, so its own try/catch is the only thing that stops an exception
        /// from escaping onto the timer's thread.
        /// </summary>
        private async void OnApplyRegistrationDefsTimerElapsedAsync(string apiId, MqttRpcSettings settings)
        {
            try
            {
                Log.Debug("Applying registration definitions after timer event");
                await SubscribeToTopicsByClusterRoleAsync(settings, MqttRpcStateObject.Instance.Definitions).ConfigureAwait(false);
                Log.Info("Successfully applied registration definitions");
            }
            catch (Exception e)
            {
                Log.Error("Exception when applying registration definitions", e);
            }
        }

        /// <summary>
        /// Replaces the timer with a new one-shot (AutoReset false) timer. The caller must attach
        /// Elapsed and call Start.
        /// </summary>
        private void ResetApplyRegistrationDefsTimer()
        {
            ApplyRegistrationDefsTimer?.Stop();
            ApplyRegistrationDefsTimer?.Dispose();

            ApplyRegistrationDefsTimer = new System.Timers.Timer
            {
                AutoReset = false,
                Interval = WaitTimeBeforeApplyingRegistrationDefsMs
            };
        }

        /// <summary>
        /// Devices appear through their own "connected" messages, so discovery and search requests
        /// succeed without any broker traffic.
        /// </summary>
        protected override async Task<InputNG> ProcessDiscoverDevicesAsync(InputNG msg, MqttRpcApi apiDefinitions)
        {
            return Success("All new MQTT devices are discovered automatically");
        }

        protected override async Task<InputNG> ProcessSearchNewDevicesAsync(InputNG msg, MqttRpcApi apiDefinitions)
        {
            return Success("All new MQTT devices are discovered automatically");
        }

        /// <summary>
        /// Subscribes to the device's response topic before sending, so the reply cannot arrive
        /// ahead of the subscription. Work then moves to a background task and null is returned;
        /// the outcome reaches the core later through SendDeviceActionResponseAsync.
        /// </summary>
        protected override async Task<InputNG> ProcessDeviceActionAsync(InputNG msg, MqttRpcApi apiDefinitions, MqttRpcMessageDefinition messageDefinition)
        {
            var msgDefs = apiDefinitions.GetMessageDefinition(msg.MessageId);
            // A missing device id or an unknown message id is rejected synchronously, before
            // anything is subscribed or sent.
            if (string.IsNullOrEmpty(msg.DeviceId) || msgDefs == null)
            {
                return Error("Unknown message " + msg.MessageId + ", no processing info found.", false);
            }

            var settings = MqttRpcStateObject.Instance.GetSettings();
            // Primary- we assume a single API instance (one set of MQTT settings)
            await SubscribeToDeviceResponseTopicAsync(apiDefinitions, settings, msg).ConfigureAwait(false);

            // A non-default request flow marks a multi-step custom action (file, firmware,
            // certificate or MQTT settings) that needs device state; everything else is a single
            // RPC.
            if (msgDefs.RequestFlow != default(RequestProcessingFlow))
            {
                _ = Task.Run(async () =>
                {
                    await ExecuteCustomCommandFlowAsync(msg, msgDefs);
                });
                // Don't send response back to the core. Follow up messages will be sent later.
                return null;
            }

            _ = Task.Run(async () =>
            {
                await ExecuteRegularCommandFlowAsync(msg, msgDefs);
            });
            // Don't send response back to the core. Follow up messages will be sent later.
            return null;
        }

        /// <summary>
        /// Runs a custom action and publishes its result. Exceptions are only logged, so a failure
        /// at this level sends no response.
        /// </summary>
        private async Task ExecuteCustomCommandFlowAsync(InputNG msg, MqttRpcMessageDefinition msgDefs)
        {
            try
            {
                var result = await ProcessCustomCommandAsync(msg, msgDefs);
                await SendDeviceActionResponseAsync(result, msg);
            }
            catch (Exception ex)
            {
                Log.Error($"Unexpected exception occured while executing custom command", ex);
            }
        }

        /// <summary>
        /// Runs a single-RPC action and publishes its result. Exceptions are only logged, so a
        /// failure at this level sends no response.
        /// </summary>
        private async Task ExecuteRegularCommandFlowAsync(InputNG msg, MqttRpcMessageDefinition msgDefs)
        {
            try
            {
                var result = await ExecuteRegularCommandAsync(msg, msgDefs);
                await SendDeviceActionResponseAsync(result, msg);
            }
            catch (Exception ex)
            {
                Log.Error($"Unexpected exception occured while executing regular command", ex);
            }
        }

        /// <summary>
        /// Builds the JSON-RPC request from the message and definitions and publishes it to the
        /// device's command topic. A non-null deviceIdForAlertRegistration marks an alert
        /// registration call, for which ExecuteCommandAsync returns null.
        /// </summary>
        private async Task<InputNG> ExecuteRegularCommandAsync(InputNG msg, MqttRpcMessageDefinition msgDefs, string deviceIdForAlertRegistration = null)
        {
            var payloadObjList = new List<BaseParserObject> { msg };
            var jsonRpcTopic = GetCommandTopic(msg.DeviceId);
            // A payload stored on the message by an earlier run takes precedence over rendering
            // the template again.
            var resource = msg.GetBatchValue<JsonNode>(ExistingPayloadTokenKey);

            JsonNode obj;
            if (resource != null)
            {
                obj = resource;   
            }
            else
            {
                // Renders the payload from the definition's template and parameters, using the
                // message itself as the only value source.
                using var payloadData = JsonParserUtilsNG.GetPayloadBytes(payloadObjList, msgDefs.PayloadParams, msgDefs.PayloadTemplate, msgDefs.PayloadHandlingFlag);
                if (payloadData == null || payloadData.DataSegment == null)
                {
                    return Error("Can't produce a payload for message " + msg.MessageId);
                }
                
                obj = JsonNode.Parse(
                    payloadData.DataSegment);
                // Stored under the key looked up above. TryAdd keeps the first stored payload if
                // one already exists.
                msg.AdditionalBatchItems.TryAdd(ExistingPayloadTokenKey, obj);                
            }         

            // The transaction id doubles as the JSON-RPC request id, which is how a reply is
            // matched back to this message.
            var jsonRpcRequest = new JsonRpcRequest(msg.TransactionId, msgDefs.RpcMethodId, obj);
            try
            {
                var commandResult = await ExecuteCommandAsync(jsonRpcTopic, jsonRpcRequest, msg, msgDefs, deviceIdForAlertRegistration).ConfigureAwait(false);
                return commandResult;
            }
            catch (Exception e)
            {
                return Error("Exception when executing command", e);
            }
        }

        /// <summary>
        /// Execute jsonrpc command.
        /// </summary>
        /// <param name="topic">The MQTT topic to which to publish.</param>
        /// <param name="request">Jsonrpc request.</param>
        /// <param name="msg">Dcf input message.</param>
        /// <param name="msgDefs">Mqttrpc message defs.</param>
        /// <param name="deviceIdForAlertRegistration">An optional value, indicating, this is a custom alert registration command.</param>
        /// <returns>Dcf message.</returns>
        private async Task<InputNG> ExecuteCommandAsync(string topic, JsonRpcRequest request, InputNG msg, MqttRpcMessageDefinition msgDefs, string deviceIdForAlertRegistration = null)
        {
            // An alert registration call is made for the side effect only, and no result message
            // is built for it.
            var isAlertRegistrationRequest = !string.IsNullOrWhiteSpace(deviceIdForAlertRegistration);
            var requestTimeSw = Stopwatch.StartNew();
            // The wait for the device reply comes from the message's expiry time, so a command
            // never waits past the transaction's own deadline.
            var rpcCommandTimeout = MqttRpcStateObject.Instance.CalculateTransactionTransportTimeout(msg.UnixTransactionExpiryTime);
            JsonRpcResponse response = null;
            MqttRpcErrorType errorType;
            try
            {
                // Start and complete are signalled as a pair: the complete and timing signals
                // below run whether the publish succeeded, returned an error or threw.
                StatisticsService.Instance.SignalApiInstanceRequestStart();
                // Primary- we assume a single API instance (one set of MQTT settings)
                (response, errorType) = await JsonRpcHandler.PublishAndWaitAsync(topic, request, rpcCommandTimeout, deviceIdForAlertRegistration, MqttQualityOfServiceLevel.ExactlyOnce).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error($"Exception when executing RPC method {request.Method} from message {msg.MessageId}; with trid {msg.TransactionId} failed", e);
                // A thrown exception is reduced to the Exception error type, which falls to the
                // generic failure message below.
                errorType = MqttRpcErrorType.Exception;
            }

            requestTimeSw.Stop();
            StatisticsService.Instance.SignalApiInstanceRequestComplete();
            StatisticsService.Instance.SignalApiInstanceRequestTime(Extensions.TotalMilliseconds(requestTimeSw));

            // Returns before the metrics stopwatch starts, so alert registration produces no
            // message and no metrics.
            if (isAlertRegistrationRequest)
            {
                return null;
            }

            var metrics = new PAtoMSMessageMetrics();
            metrics.SignalResponseOrAlertMessageProcessingStart();

            InputNG result;
            // A null reply and any non-None error type both count as failure. Timeouts and broker
            // disconnections get their own connection status; everything else becomes a generic
            // failure.
            if (response == null || errorType != MqttRpcErrorType.None)
            {
                result = errorType switch
                {
                    MqttRpcErrorType.PATimeout => Error($"Action with trid {msg.TransactionId} timed out while waiting for message.", ConnectionStatusEvent.Timeout),
                    MqttRpcErrorType.MqttDisconnected => Error($"Action with trid {msg.TransactionId} failed. PA is not connected to the MQTT broker.", ConnectionStatusEvent.TransportUnreachable),
                    _ => Error($"Rpc method {request.Method} from message {msg.MessageId}; with trid {msg.TransactionId} failed"),
                };
            }
            else
            {
                // Only a reply with no transport error reaches response interpretation.
                result = await ProcessCommandResponseAsync(msg, request, response, msgDefs).ConfigureAwait(false);
            }

            // The result inherits missing routing properties (transaction, device and so on) from
            // the request, so errors are still routed to the right transaction.
            result.AssignMissingPropertiesFromIncomingMessage(msg);
            // The processing time measured since metrics start moves into the result's own metrics
            // object.
            metrics.TransferStopwatchTo(result.PAtoMSMessageMetrics);
            return result;
        }

        /// <summary>
        /// Turns a JSON-RPC reply into a result message. A reply error becomes an error with an
        /// optional mapped explanation. Otherwise the definition's response flow decides the
        /// resource, and the connection status is set to Connected.
        /// </summary>
        private async Task<InputNG> ProcessCommandResponseAsync(InputNG msg, JsonRpcRequest request, JsonRpcResponse response, MqttRpcMessageDefinition msgDefs)
        {
            if (response == null)
            {
                return Error($"Rpc method {request.Method} from message {msg.MessageId}; with trid {msg.TransactionId} failed");
            }

            if (response.Error != null)
            {
                var resultMsg = "Action " + msg.MessageId + " failed: " + response.Error.Message;
                // Mapping only applies to positive codes. For example, an error code 5 with mapper
                // entry 5 → "X" gives "Action A failed: <message> X", while code 0 or a negative
                // code keeps just the device's message.
                if (response.Error.Code > 0 && msgDefs.ErrorCodeMapper != null)
                {
                    if (msgDefs.ErrorCodeMapper.TryGetValue(response.Error.Code, out var err))
                    {
                        resultMsg += " " + err;
                    }
                }
                return Error(resultMsg, false);
            }

            // The reply message id comes from the definition's ConnectMessageId; the definitions
            // built inside this class use "Success".
            var backMsg = new InputNG(msgDefs.ConnectMessageId);
            switch (msgDefs.ResponseFlow)
            {
                // Raw passes the device's result node through unchanged and requires it to be
                // present.
                case ResponseProcessingFlow.Raw:
                    if (response.Result == null)
                    {
                        return Error("Action " + msg.MessageId + " failed. Result should never be empty");
                    }

                    backMsg.Resource = response.Result;
                    break;
                // For these two flows the result body is ignored and only a fixed text is
                // returned.
                case ResponseProcessingFlow.OkArrayFalseArrayNull:
                    backMsg.Resource = "Action " + msg.MessageId + " success";
                    break;
                case ResponseProcessingFlow.Async:
                    backMsg.Resource = "Action " + msg.MessageId + " started...";
                    break;
                default:
                    return Error("Action " + msg.MessageId + " failed. No processing info found");
            }

            backMsg.SetConnectionStatus(ConnectionStatusEvent.Connected);
            return backMsg;
        }

        /// <summary>
        /// Prepares a multi-step custom action. It checks that the device is known and idle, reads
        /// the download URL, size and hash for the chosen flow, creates the device state machine
        /// when the flow has transitions, and starts the first file download.
        /// </summary>
        private async Task<InputNG> ProcessCustomCommandAsync(InputNG msg, MqttRpcMessageDefinition msgDefs)
        {
            if (!Devices.TryGetValue(msg.DeviceId, out var deviceInfo))
            {
                // if there's no device info in the dictionary and the adapter doesn't have a cluster,
                // then we won't be able to find the device after the reply is received. In that case,
                // we should not send the command.
                // If we do have a cluster, then we can't assume which adapter actually has the device,
                // so we have to try to send the command.
                if (MqttRpcStateObject.Instance.ClusterSettings == null)
                {
                    return Error("No information for device " + msg.DeviceId + " action " + msg.MessageId + " is found", false);
                }
                // GetOrAdd keeps any entry another thread added in the meantime instead of
                // overwriting it.
                deviceInfo = Devices.GetOrAdd(msg.DeviceId, new DeviceBasicInfo(msg.DeviceType));
            }

            // Only one stateful action runs per device; a second action is rejected until the
            // state machine is cleared or expires.
            if (deviceInfo.StateMachine != null)
            {
                var busyTime = deviceInfo.StateMachine.GetRemainingExpirationTimeInMinutes();
                // The wording follows the remaining time: busyTime 1 gives "1 minute", busyTime 3
                // gives "3 minutes".
                return Error($"Device {msg.DeviceId} is busy processing action {deviceInfo.Message?.MessageId}. Please wait for the command to finish, or try again in {busyTime} minute{(busyTime == 1 ? string.Empty : "s")}", false);
            }

            Dictionary<MqttRpcCommandsStateMachine.StateTransition, State> transitions = null;
            string filename = null;
            var size = 0;
            var isFirmware = false;
            string url;
            string hash;

            var msgResource = msg.Resource;
            if (msgResource == null)
            {
                return Error("No data for processing action " + msg.MessageId);
            }

            (string Url, int Size, string Hash)? certData;
            switch (msgDefs.RequestFlow)
            {
                // The filename comes from a "filename" anywhere in the resource, else from the
                // rendered payload, else from the File Store item name. It is then prefixed with
                // an optional "drive" and upper-cased; for example drive "e:" and "logo.png" give
                // "E:LOGO.PNG". This flow sets no transitions and so creates no state machine.
                case RequestProcessingFlow.FileDownload:
                    var (urlFile, sizeFile, hashFile) = GetDataFromFileStoreObject(msgResource[FileJsonKey]);
                    var urlFilename = GetTokenFromResource(msgResource, "$..filename") ?? GetTokenFromPayload(msgDefs, "$..filename", msg);
                    var drive = GetTokenFromResource(msgResource, "$..drive");
                    filename = urlFilename?.ToString();

                    if (string.IsNullOrWhiteSpace(filename))
                    {
                        Log.Debug("Filename override not defined in resource body or payload template, using name of File Store item instead");
                        filename = msgResource[FileJsonKey]?["name"]?.ToString();
                    }
                    filename = (drive?.ToString() ?? string.Empty).ToUpperInvariant() + filename?.ToUpperInvariant();

                    (url, size, hash) = (urlFile, sizeFile, hashFile);
                    break;
                // Firmware passes no filename, so ExecuteFileDownloadCommandAsync leaves the name
                // to the URL, and the firmware transition table drives the following steps.
                case RequestProcessingFlow.FirmwareUpdate:
                    isFirmware = true;
                    (var urlFirmware, var sizeFirmware, var hashFirmware) = GetDataFromFileStoreObject(msgResource["firmware"]);
                    (url, size, hash) = (urlFirmware, sizeFirmware, hashFirmware);
                    transitions = MqttRpcCommandsStateMachine.FirmwareUpdateTransitions;
                    break;
                // A supplied root certificate takes precedence and is downloaded first. Without a
                // root, the client certificate and the key must both be present; otherwise the
                // action is rejected.
                case RequestProcessingFlow.ChangeWifiCerts:
                    certData = GetCertificateDataFromResource(msgResource, CaCertJsonKey);
                    var wifiClientCert = GetCertificateDataFromResource(msgResource, CertJsonKey);
                    var wifiClientKey = GetCertificateDataFromResource(msgResource, CertKeyJsonKey);
                    if (certData.HasValue)
                    {
                        (url, size, hash) = certData.Value;
                        filename = WifiRootCertName;
                        transitions = MqttRpcCommandsStateMachine.WifiRootCertificateUpdateTransitions;
                        break;
                    }

                    if (wifiClientCert.HasValue && wifiClientKey.HasValue)
                    {
                        (url, size, hash) = wifiClientCert.Value;
                        filename = WifiClientCertName;
                        transitions = MqttRpcCommandsStateMachine.WifiCertificateUpdateTransitions;
                        break;
                    }

                    return Error("Missing certs data for processing action " + msg.MessageId);
                // Any client certificate or key requires a root certificate, and a client
                // certificate and key must come as a pair. With no certificates at all, only the
                // settings are sent, in one step with no state machine.
                case RequestProcessingFlow.ChangeMqttConnectionInfo:
                    certData = GetCertificateDataFromResource(msgResource, CaCertJsonKey);
                    var hasClientCert = GetCertificateDataFromResource(msgResource, CertJsonKey).HasValue;
                    var hasClientKey = GetCertificateDataFromResource(msgResource, CertKeyJsonKey).HasValue;
                    if (certData.HasValue)
                    {
                        if (hasClientCert != hasClientKey)
                        {
                            return Error($"Invalid certificate selection: A client {(hasClientCert ? "certificate" : "key")} file was provided with the action, but the corresponding client {(hasClientKey ? "certificate" : "key")} file is missing", true);
                        }

                        transitions = MqttRpcCommandsStateMachine.MqttSettingsTransitions;
                        (url, size, hash) = certData.Value;
                        // Index 0 selects the root certificate name of whichever connection the
                        // settings target.
                        filename = GetMqttFileNameForConnection(msg, 0);
                    }
                    else
                    {
                        if (hasClientCert || hasClientKey)
                        {
                            return Error("Invalid certificate selection: A root certificate file must be provided with the action, if a client certificate or client key file were provided", true);
                        }

                        InputNG result = await ExecuteMqttSettingChangeCommandAsync(msg).ConfigureAwait(false);
                        // The settings-only path also reports its outcome as an alert, success or
                        // failure, besides returning the result.
                        SendChangeMqttSettingsAlert(result, deviceInfo);
                        return result;
                    }
                    break;
                default:
                    return Error($"Unexpected flow {msgDefs.ResponseFlow} in state transitions");
            }


            // The state machine is created and started under the semaphore, so a transition
            // running on another thread never sees a half-built machine.
            await TransitionsSem.WaitAsync().ConfigureAwait(false);
            if (transitions != null)
            {
                // Starts in Ready, and Command.Start moves it into the first step of the table.
                // The expiry callback clears the device context, so an action that never completes
                // stops blocking the device.
                deviceInfo.StateMachine = new MqttRpcCommandsStateMachine(transitions, () => OnStateMachineExpirationTimerElapsed(deviceInfo), State.Ready);
                deviceInfo.StateMachine.MoveNext(Command.Start);
                deviceInfo.Message = msg;
            }
            TransitionsSem.Release();

            // The first download of every flow uses the URL, size, hash and filename resolved
            // above.
            var result2 = await ExecuteFileDownloadCommandAsync(msg, isFirmware, url, size, hash, filename).ConfigureAwait(false);
            // A download that fails to start clears the context at once, so the device is not
            // reported busy for an action that never began.
            if (result2.MessageId == "Error")
            {
                deviceInfo.ClearMessageAndStateContext();
            }
            else
            {
                Log.Debug("Action " + msg.MessageId + " from device " + msg.DeviceId + " started ...");
                // Marks the start response as received, releasing HandleStateTransitionAsync's
                // wait if the file-download_complete notification came back first.
                deviceInfo.StateMachine?.SetResponseReceived();
            }

            return result2;
        }

        /// <summary>
        /// The type index selects 0 root, 1 client cert, 2 client key; for example, index 1 with
        /// "mqtt-conn1-server_address" in Settings gives the connection 1 client certificate name.
        /// </summary>
        private static string GetMqttFileNameForConnection(InputNG msg, int type)
        {
            JsonObject apiInstanceSettings = msg.Resource?["Settings"] as JsonObject;

            return apiInstanceSettings.ContainsKey(Connection1AddrJsonKey) ? Connection1[type] : Connection2[type];
        }

        /// <summary>
        /// Searches the resource with a JSON path. Any exception, including a null resource, gives
        /// null, so callers can chain fallbacks with ??.
        /// </summary>
        private static JsonNode GetTokenFromResource(JsonNode resource, string token)
        {
            try
            {
                return resource.SelectToken(token, false);
            }
            catch (Exception e)
            {
                Log.Debug($"Unable to find token {token} in resource: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Renders the payload template with the message as value source and searches the result
        /// with a JSON path. Any failure while rendering, parsing or searching gives null.
        /// </summary>
        private static JsonNode GetTokenFromPayload(MqttRpcMessageDefinition msgDefs, string token, InputNG msg = null)
        {
            try
            {
                var payloadParams = new List<BaseParserObject> { msg };
                using var payloadData = JsonParserUtilsNG.GetPayloadBytes(payloadParams, msgDefs.PayloadParams, msgDefs.PayloadTemplate, msgDefs.PayloadHandlingFlag);
                return JsonNode.Parse(
                    payloadData.DataSegment).SelectToken(token, false);
            }
            catch (Exception e)
            {
                Log.Warn($"Unable to find token {token} in payload: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Execute file download command.
        /// </summary>
        /// <param name="msg">Input message.</param>
        /// <param name="isFirmware">Is Firmware or not.</param>
        /// <param name="url">Download url</param>
        /// <param name="size">The size of the file to download.</param>
        /// <param name="hash">The hash of the file to download.</param>
        /// <param name="fileName">The filename the file should be downloaded under, null means the filename is derived from the web address.</param>
        public async Task<InputNG> ExecuteFileDownloadCommandAsync(InputNG msg, bool isFirmware, string url, int size, string hash, string fileName = null)
        {
            // File Store CA data is required because the device receives it as ca_file for the
            // download; without it no request is sent.
            var caFile = MqttRpcStateObject.Instance.FileStoreModule.FsRootCertificateData;
            if (string.IsNullOrWhiteSpace(caFile))
            {
                return Error("Failed to execute file download command: File Store certificate is missing", true);
            }

            // A fixed internal definition. The Async response flow turns an accepted request into
            // "Action <id> started...", and error codes are mapped with the file/firmware table.
            var msgDefs = new MqttRpcMessageDefinition
            {
                RpcMethodId = "file-download",
                ConnectMessageId = "Success",
                ResponseFlow = ResponseProcessingFlow.Async,
                ErrorCodeMapper = MqttRpcApi.FileAndFirmwareErrorCodeMapper
            };

            // Type is 1 for firmware and 2 for any other file.
            var fileInfo = new FileDownloadData
            {
                Type = isFirmware ? 1 : 2,
                CaFile = caFile,
                Digest = hash,
                Filename = fileName,
                Size = size,
                WebAddress = url
            };
            
            // set filename to url filename, if it hasn't been set to some custom value
            if (string.IsNullOrWhiteSpace(fileName))
            {
                // could be just a file name, or could be a file:// URI or a path
                var uri = new Uri(url);
                // Only file URIs yield a name here. fileInfo was already built, so the name
                // derived here only reaches the Files map used for alert descriptions.
                if (uri.IsFile)
                {
                    fileName = Path.GetFileName(uri.LocalPath); // Note that GetFileName already removes the path
                }
            }

            // Recording hash → name lets GetFileDownloadResult name the file when the completion
            // notification arrives carrying only the digest.
            if (!string.IsNullOrWhiteSpace(hash))
            {
                Files[hash] = fileName;
            }

            // Primary- we assume a single API instance (one set of MQTT settings)
            var topic = GetCommandTopic(msg.DeviceId);
            // The request params are the serialized FileDownloadData, and the request id is again
            // the message's transaction id.
            var resource = JsonSerializer.SerializeToNode(fileInfo, JsonSerializerOptions);
            var request = new JsonRpcRequest(msg.TransactionId, msgDefs.RpcMethodId, resource);
            var result = await ExecuteCommandAsync(topic, request, msg, msgDefs).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Sends the resource's "Settings" object to the device as the "settings" RPC. The object's
        /// JSON text serves as a payload template with template handling.
        /// </summary>
        private async Task<InputNG> ExecuteMqttSettingChangeCommandAsync(InputNG msg)
        {
            JsonNode settings = msg.Resource?["Settings"];

            var msgDefs = new MqttRpcMessageDefinition
            {
                RpcMethodId = "settings",
                ConnectMessageId = "Success",
                ResponseFlow = ResponseProcessingFlow.Raw,
                ErrorCodeMapper = MqttRpcApi.RpcErrorCodeMapper,
                PayloadHandlingFlag = PayloadHandlingFlag.Template,
                PayloadTemplate = settings?.ToString()
            };

            // Goes through ExecuteRegularCommandAsync, so the rendered payload is stored on the
            // message, and a second call for the same message reuses it.
            InputNG result = await ExecuteRegularCommandAsync(msg, msgDefs).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// For example, tenant "t1" and device "d7" give "t1/d7/command". With no registered
        /// settings, the default tenant is used instead.
        /// </summary>
        private static string GetCommandTopic(string deviceId)
        {
            // Primary- we assume a single API instance (one set of MQTT settings)
            var settings = MqttRpcStateObject.Instance.GetSettings();
            var topic = $"{settings?.TenantId ?? DefaultTenantId}/{deviceId}/{CommandTopicSuffix}";
            return topic;
        }

        /// <summary>
        /// A null resource, a missing "Certificates" object or a missing key all give null rather
        /// than an exception.
        /// </summary>
        private static (string Url, int Size, string Hash)? GetCertificateDataFromResource(JsonNode resource, string certJsonKey)
        {
            JsonNode certData = resource?["Certificates"]?[certJsonKey];
            if (certData == null)
            {
                return null;
            }

            return GetDataFromFileStoreObject(certData);
        }

        /// <summary>
        /// Reads url, size and sha256Hash from a File Store object. A missing key raises
        /// NullReferenceException, and a non-numeric size raises FormatException; for example, size
        /// "1024" gives 1024.
        /// </summary>
        private static (string Url, int Size, string Hash) GetDataFromFileStoreObject(JsonNode obj)
        {
            var url = obj["url"].ToString();
            var size = Convert.ToInt32(obj["size"].ToString());
            var hash = obj["sha256Hash"].ToString();

            return (Url: url, Size: size, Hash: hash);
        }

        /// <summary>
        /// The custom behavior to be executed upon expiration of the state machine.
        /// </summary>
        /// <param name="deviceContext">A device information object, containing the state machine to be expired.</param>
        private static void OnStateMachineExpirationTimerElapsed(DeviceBasicInfo deviceContext)
        {
            // Runs when an action outlives its state machine timer. The context is cleared so the
            // device accepts new actions again.
            Log.Error($"Expiring state machine for message {deviceContext?.Message?.MessageId ?? "<unknown>"} for device {deviceContext?.Message?.DeviceId ?? "<unknown>"} with current state: {deviceContext?.StateMachine?.CurrentState}");
            deviceContext?.ClearMessageAndStateContext();
        }

        /// <summary>
        /// Sends an alert message to the MS indicating the outcome of the MQTT change setting operation.
        /// </summary>
        /// <param name="result">Represents the outcome of the operation.</param>
        /// <param name="context">Representing the device context.</param>
        private void SendChangeMqttSettingsAlert(InputNG result, DeviceBasicInfo context)
        {
            // The outcome is read from the result's message id, and the result's resource text
            // becomes the alert description.
            MqttRpcAlert alert;
            if (result.MessageId == "Error")
            {
                alert = new MqttRpcAlert
                {
                    Id = "Mqtt Connection Setup_Fail",
                    Type = "Error",
                    Timestamp = DateTime.UtcNow,
                    Description = result.Resource?.ToString()
                };
            }
            else
            {
                alert = new MqttRpcAlert
                {
                    Id = "Mqtt Connection Setup_Success",
                    Type = "Notification",
                    Timestamp = DateTime.UtcNow,
                    Description = result.Resource?.ToString()
                };
            }
            // Alerts are tagged as out-of-order responses, since they reach the core outside any
            // request/response pair.
            var metrics = new PAtoMSMessageMetrics
            {
                PAToMSMessageType = PAToMSMessageType.OutOfOrderResponse
            };

            SendAlertToMS(alert, result.DeviceId, context.DeviceType, metrics);
        }

        /// <summary>
        /// Sends an alert to the Management Server.
        /// </summary>
        /// <param name="alert">MqttRpcAlert alert.</param>
        /// <param name="deviceId">The device associated with the alert.</param>
        /// <param name="metrics">The metrics object of <see cref="PAtoMSMessageMetrics"/> to be associated with the created message.</param>
        private void SendAlertToMS(MqttRpcAlert alert, string deviceId, string deviceType, PAtoMSMessageMetrics metrics)
        {
            // Wraps an alert in an alert message for the registered API instance, with a new
            // transaction id, and sends it to the transaction engine. A device whose state machine
            // has reached Exit has its action context cleared first.
            if (alert == null)
            {
                Log.Error("Unable to send an undefined alert to the MS");
                return;
            }

            var batchMsg = new InputNG(AlertMessageId, ConnectionInfo.Default)
            {
                ApiId = MqttRpcStateObject.Instance.Definitions.Id,
                ApiInstanceId = MqttRpcStateObject.Instance.GetSettings().ApiIpAddress,
                TransactionId = TransactionHelper.GetTransactionId(),
                DeviceId = deviceId,
                DeviceType = deviceType,
                Resource = JsonSerializer.SerializeToNode(alert, JsonSerializerOptions),
                PAtoMSMessageMetrics = metrics
            };

            // The send is the last step of a finished action, so a state machine that has reached
            // Exit is cleared here, letting the device accept new actions.
            if (Devices.TryGetValue(deviceId, out var context))
            {
                if (context.StateMachine?.CurrentState == State.Exit)
                {
                    context.ClearMessageAndStateContext();
                }
            }

            SendToTEConnectionHandler(batchMsg, this);
        }

        /// <summary>
        /// Creates a payload to be used during custom alert registration, based on the connection id.
        /// </summary>
        /// <param name="connId">The connection id to be used in the payload.</param>
        /// <returns>The created payload.</returns>
        private static string CreateAlertRegistrationPayload(uint connId)
        {
            // For example, connId 2 gives {"alerts-add": "ALL MESSAGES,MQTT,Y,Y,2,0,N,"}. Only the
            // connection id varies.
            return $"{{\"alerts-add\": \"ALL MESSAGES,MQTT,Y,Y,{connId},0,N,\"}}";
        }

        /// <summary>
        /// Formats an MQTT topic by prepending it with a tenant ID (slash-separated).
        /// Used for SaaS.
        /// </summary>
        private static string PrependTopicWithTenantId(string topic, string tenantId)
        {
            // For example, tenant "t1" and topic "a/b" give "t1/a/b". A blank tenant leaves the
            // topic unchanged.
            if (string.IsNullOrWhiteSpace(tenantId))
            {
                return topic;
            }

            return tenantId + "/" + topic;
        }

        /// <summary>
        /// Subscribe to the given topic.
        /// </summary>
        /// <param name="topic">The topic can be the one defined in registry or the sub topic with device id.</param>
        /// <param name="qos">The specified MQTT qos.</param>
        /// <param name="connectionType">The type of connection the subscription is intended for.</param>
        private async Task SubscribeAsync(string topic, int qos, MqttConnectionType connectionType)
        {
            // No need to check subscription status if the client isn't connected (may have been disconnected after handling started)
            if (!MqttConnection.IsClientConnected(connectionType))
            {
                // The topic is not recorded when the client is disconnected, so a later reconnect
                // can still subscribe to it.
                Log.Warn($"Unable to subscribe to {topic}: {connectionType} client is disconnected");
                return;
            }

            // This blocks duplicate topic subscription, should they occur in the same cluster
            // Possible on standby activation if there were async tasks hanging across cluster settings boundaries
            // But doesn't prevent separate adapters (e.g. in a fail-over cluster) from having the same subscription in their separate brokers
            else if (!CurrentlySubscribedTopics.TryAdd(topic, connectionType))
            {
                // TryAdd both tests and records the topic, so two concurrent callers cannot both
                // reach the broker for the same topic.
                Log.Debug($"Already subscribe to topic {topic}");
                return;
            }

            // The topic is recorded before the broker call completes; UnsubscribeAsync and
            // disconnect handling are what remove it again.
            await MqttConnection.SubscribeAsync(topic, qos, connectionType).ConfigureAwait(false);
        }

        /// <summary>
        /// Subscribe to the device response topic.
        /// </summary>
        /// <param name="apiDefs">Mqtt rpc api.</param>
        /// <param name="settings">The instance of <see cref="MqttRpcSettings"/>.</param>
        /// <param name="msg">Input message. </param>
        public async Task SubscribeToDeviceResponseTopicAsync(MqttRpcApi apiDefs, MqttRpcSettings settings, InputNG msg)
        {
            // The response topic comes from the API's template, with values taken from the message
            // and the settings and the tenant applied. It is subscribed with QoS 1 on the command
            // connection.
            var topic = MqttDataParser.GetTopic(new List<BaseParserObject> { msg, settings }, apiDefs.RpcResponseTopicTemplate, apiDefs.RpcResponseTopicParams, settings.TenantId);
            await SubscribeAsync(topic, 1, MqttConnectionType.Command).ConfigureAwait(false);
        }

        private async Task SubscribeToTopicsByClusterRoleAsync(MqttRpcSettings settings, MqttRpcApi apiDefs)
        {
            // Primary and unclustered adapters take presence and notifications. A standby adapter
            // takes only device alerts, so it neither discovers devices nor sends device lists.
            if (MqttRpcStateObject.Instance.ClusterSettings == null || MqttRpcStateObject.Instance.ClusterSettings.ClusterRole == ClusterPaRole.Primary)
            {
                await SubscribeToAllPresenceAndNotificationTopicsAsync(apiDefs, settings).ConfigureAwait(false);
            }
            else
            {
                await SubscribeToAllDeviceAlertsAsync().ConfigureAwait(false);
            }
        }

        public async Task SubscribeToAllPresenceAndNotificationTopicsAsync(MqttRpcApi apiDefs, MqttRpcSettings settings)
        {
            var tenantId = settings.TenantId;
            const byte qos = 1;

            // Presence and notification topics use different connection types, and both
            // subscriptions run concurrently.
            var presenceTask = SubscribeAsync(PrependTopicWithTenantId(apiDefs.ZebraPresenceTopic, tenantId), qos, MqttConnectionType.Subscription);
            var notifcationTask = SubscribeAsync(PrependTopicWithTenantId(apiDefs.RpcNotifcationTopic, tenantId), qos, MqttConnectionType.Notification);

            await Task.WhenAll(presenceTask, notifcationTask).ConfigureAwait(false);
        }

        /// <summary>
        /// Subscribes to the presence topic alone. Nothing happens without registered settings and
        /// definitions.
        /// </summary>
        private async Task SubscribeToAllRetainedMessagesAsync()
        {
            // Primary- we assume a single API instance (one set of MQTT settings)
            var settings = MqttRpcStateObject.Instance.GetSettings();
            var apiDefs = MqttRpcStateObject.Instance.Definitions;
            if (settings == null || apiDefs == null)
            {
                return;
            }

            Log.Debug("Subscribing to retained message topic");

            var tenantId = settings.TenantId;
            var topic = PrependTopicWithTenantId(apiDefs.ZebraPresenceTopic, tenantId);
            await SubscribeAsync(topic, 1, MqttConnectionType.Subscription).ConfigureAwait(false);

            Log.Info("Finished subscribing to retained message topic");
        }

        /// <summary>
        /// Subscribes to the notification topic alone, which is all a standby adapter listens to.
        /// Nothing happens without registered settings and definitions.
        /// </summary>
        private async Task SubscribeToAllDeviceAlertsAsync()
        {
            // Primary- we assume a single API instance (one set of MQTT settings)
            var settings = MqttRpcStateObject.Instance.GetSettings();
            var apiDefs = MqttRpcStateObject.Instance.Definitions;
            if (settings == null || apiDefs == null)
            {
                return;
            }

            Log.Debug("Subscribing to device alert topic");

            var tenantId = settings.TenantId;
            var topic = PrependTopicWithTenantId(apiDefs.RpcNotifcationTopic, tenantId);
            await SubscribeAsync(topic, 1, MqttConnectionType.Notification).ConfigureAwait(false);

            Log.Info("Finished subscribing to device alert topic");
        }

        private async Task UnsubscribeAsync(string[] topics, MqttConnectionType connectionType)
        {
            if (topics == null)
            {
                return;
            }

            // The broker is unsubscribed first, then the topics are dropped from tracking. If the
            // broker call throws, tracking keeps the topics.
            await MqttConnection.UnsubscribeAsync(topics, connectionType).ConfigureAwait(false);
            foreach (var topic in topics)
            {
                if (CurrentlySubscribedTopics.TryRemove(topic, out _))
                {
                    Log.Info($"Successfully unsubscribed from topic {topic}");
                }
            }
        }

        private Task UnsubscribeAsync(string topic, MqttConnectionType connectionType)
        {
            return UnsubscribeAsync(new[] { topic }, connectionType );
        }

        /// <summary>
        /// Unsubscribes from the response topics of every known device but keeps them in Devices.
        /// </summary>
        private async Task UnsubscribeFromAllDeviceResponsesAsync()
        {
            // Primary- we assume a single API instance (one set of MQTT settings)
            var settings = MqttRpcStateObject.Instance.GetSettings();
            var apiDefs = MqttRpcStateObject.Instance.Definitions;
            if (settings == null || apiDefs == null)
            {
                return;
            }

            await UnsubscribeFromDeviceResponseTopicsAsync(apiDefs, settings, Devices.Keys, false).ConfigureAwait(false);
        }

        /// <summary>
        /// One response topic per device is built from a minimal message carrying only the device
        /// id, and all topics are unsubscribed in one broker call. A device with an active state
        /// machine stays in Devices even when removal is requested. Any exception is logged and
        /// gives false.
        /// </summary>
        private async Task<bool> UnsubscribeFromDeviceResponseTopicsAsync(MqttRpcApi apiDefs, MqttRpcSettings settings, ICollection<string> devicesToRemove, bool removeDevicesFromDictionary = true)
        {
            Log.Debug($"Unsubscribing from device response topics for {devicesToRemove.Count} devices");
            try
            {
                var topics = new List<string>();
                foreach (var deviceId in devicesToRemove)
                {
                    var obj = new InputNG("Unsubscribe")
                    {
                        DeviceId = deviceId
                    };
                    var topic = MqttDataParser.GetTopic(new List<BaseParserObject> { obj, settings }, apiDefs.RpcResponseTopicTemplate, apiDefs.RpcResponseTopicParams, settings.TenantId);
                    topics.Add(topic);

                    if (removeDevicesFromDictionary && Devices.TryGetValue(deviceId, out var context))
                    {
                        if (context?.StateMachine == null)
                        {
                            Devices.TryRemove(deviceId, out _);
                        }
                    }
                }

                // One batched request covers every device; when the list is empty, only the
                // tracking loop runs.
                await UnsubscribeAsync(topics.ToArray(), MqttConnectionType.Command).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error($"Exception when unsubscribing from device response topics: {e.Message}");
                return false;
            }

            Log.Info($"Finished unsubscribing from device response topics for {devicesToRemove.Count} devices");
            return true;
        }

        private async Task UnsubscribeFromAllDeviceAlertsAsync()
        {
            // Primary- we assume a single API instance (one set of MQTT settings)
            var settings = MqttRpcStateObject.Instance.GetSettings();
            var apiDefs = MqttRpcStateObject.Instance.Definitions;
            if (settings == null || apiDefs == null)
            {
                return;
            }

            Log.Debug("Unsubscribing from device alert topic");

            var tenantId = settings.TenantId;
            var topic = PrependTopicWithTenantId(apiDefs.RpcNotifcationTopic, tenantId);
            await UnsubscribeAsync(topic, MqttConnectionType.Notification).ConfigureAwait(false);

            Log.Info("Finished unsubscribing from device alert topic");
        }

        private async Task UnsubscribeFromAllRetainedMessagesAsync()
        {
            // Primary- we assume a single API instance (one set of MQTT settings)
            var settings = MqttRpcStateObject.Instance.GetSettings();
            var apiDefs = MqttRpcStateObject.Instance.Definitions;
            if (settings == null || apiDefs == null)
            {
                return;
            }

            Log.Debug("Unsubscribing from retained message topic");

            var tenantId = settings.TenantId;
            var topic = PrependTopicWithTenantId(apiDefs.ZebraPresenceTopic, tenantId);
            await UnsubscribeAsync(topic, MqttConnectionType.Subscription).ConfigureAwait(false);

            Log.Info("Finished unsubscribing from retained message topic");
        }

        /// <summary>
        /// Tenant precedence: a non-blank fallback tenant from the state object, then the legacy
        /// tenant setting, then the state object's tenant when UseTenantId is set, then
        /// DefaultTenantId.
        /// </summary>
        private static string GetTenantIdOrDefault(MqttRpcSettings settings)
        {
            // Check if there is a fallback value to use
            var fallbackTenantId = MqttRpcStateObject.Instance.FallbackTenantId;
            if (!string.IsNullOrWhiteSpace(fallbackTenantId))
            {
                return fallbackTenantId;
            }

            // Otherwise, use normal logic:
            // Get tenant ID fromm legacy registration setting
            if (!string.IsNullOrWhiteSpace(settings.TenantIdLegacy))
            {
                return settings.TenantIdLegacy;
            }

            // Get tenant ID from settings
            if (settings.UseTenantId)
            {
                return MqttRpcStateObject.Instance.TenantId;
            }

            // Use default tenant ID
            return DefaultTenantId;
        }

        /// <summary>
        /// Starts the configured number of readers on the shared retained-message channel. The
        /// channel hands each message to exactly one reader, so retained messages are handled in
        /// parallel and their order is not kept.
        /// </summary>
        private void StartQueueProcessingTasks()
        {
            Log.Info($"Starting {NumRetainedMessageProcessingTasks} retained message queue processing task(s)");
            for (int i = 0; i < NumRetainedMessageProcessingTasks; i++)
            {
                Task queueTask = Task.Run( async () => await ProcessInQueueAsync(RetainedMessageChannel, MainHandlerCts.Token).ConfigureAwait(false) );
                QueueTasks.Add( queueTask );
            }
        }

        /// <summary>
        /// Reads and handles messages until cancelled. Cancellation and disposal end the loop, and
        /// NotSupportedException is logged while the loop keeps reading.
        /// </summary>
        private async Task ProcessInQueueAsync(ChannelReader<MqttResponseData> queue, CancellationToken ct)
        {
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
                catch (NotSupportedException ex)
                {
                    Log.Error($"Failed to process a message; no more threads {ex}, queue size {queue.Count}");
                }
            }

            Log.Info($"Stopping to read from a queue of incoming messages. queue size {queue.Count}");
        }

        /// <summary>
        /// Retained messages, which can arrive in large bursts on subscription, are queued for the
        /// workers, and true then means queued rather than handled. Live messages are handled
        /// inline on the caller's task.
        /// </summary>
        public async Task<bool> HandleMessageAsync(MqttResponseData data, IListenerManager sender)
        {
            if (data.IsRetainedMessage)
            {
                // On an unbounded channel the write does not wait for capacity.
                await RetainedMessageChannel.Writer.WriteAsync(data).ConfigureAwait(false);
                Log.Info($"Received topic: {data.Topic}, number of message bytes: {data.Message.Length}, queue size (retained): {RetainedMessageChannel.Reader.Count}");
                return true;
            }

            return await HandleReceivedMqttMessageAsync(data).ConfigureAwait(false);
        }

        /// <summary>
        /// Parses one MQTT message as a JSON-RPC request and dispatches on the topic's last
        /// segment: "connected" updates the device list and firmware tracking, "notification"
        /// produces alerts. Failures are logged and give false.
        /// </summary>
        private async Task<bool> HandleReceivedMqttMessageAsync(MqttResponseData data)
        {
            byte[] bytes = data.Message;
            var topic = data.Topic;
            var paToMsMessageMetrics = new PAtoMSMessageMetrics
            {
                PAToMSMessageType = PAToMSMessageType.OutOfOrderResponse
            };
            paToMsMessageMetrics.SignalResponseOrAlertMessageProcessingStart();
            try
            {
                string log = null;
                // The payload is decoded to text only when debug logging is on, to avoid the cost
                // otherwise.
                if (Log.IsDebugEnabled)
                {
                    log = System.Text.Encoding.UTF8.GetString(bytes);
                }

                if (bytes == null || string.IsNullOrEmpty(topic))
                {
                    Log.Error("Empty payload or topic in a received message");
                    return false;
                }

                Log.Debug("Received = " + log + " on topic " + topic);

                // The device id is the second-to-last segment. For example,
                // "t1/dev42/notification" gives device "dev42" and kind "notification"; a topic
                // without a slash is rejected.
                var topicTokens = topic.Split('/');
                if (topicTokens.Length < 2)
                {
                    Log.Error("Can't process topic " + topic + ", ignored.");
                    return false;
                }

                var deviceId = topicTokens[topicTokens.Length - 2];
                var deviceType = string.Empty;
                if (Devices.TryGetValue(deviceId, out var info))
                {
                    deviceType = info.DeviceType;
                }

                // The valid JSON is located inside the raw bytes as a start offset (Item1) and a
                // length (Item2), and only that span is deserialized.
                var validIndex = MSJsonSerializerUtilities.FindValidJsonIndex(bytes);
                var notification = JsonSerializer.Deserialize<JsonRpcRequest>(bytes.AsSpan(validIndex.Item1, validIndex.Item2),
                    JsonSerializerOptions);
                if (notification == null)
                {
                    Log.Error($"Invalid JSON-RPC request received on topic {topic}. Ignored.");
                    return false;
                }

                var lastTopicToken = topicTokens[topicTokens.Length - 1];
                switch (lastTopicToken)
                {
                    case "connected":
                        var msg = JsonSerializer.Deserialize<ConnectedMessageInfo>(notification.Parameters,
                            JsonSerializerOptions);
                        // Device registration and discovery reporting run before the firmware
                        // check, so a device seen for the first time already has an entry with its
                        // version.
                        await ProcessConnectedMessageAsync(deviceId, msg, topicTokens).ConfigureAwait(false);
                        if (msg.Connected && Devices.TryGetValue(deviceId, out var mInfo))
                        {
                            // Device firmware version management
                            if (string.IsNullOrWhiteSpace(mInfo.Version))
                            {
                                // A device with no stored version adopts the reported one, so a
                                // first sighting never looks like a firmware change.
                                mInfo.Version = msg.ApplName; // This is the first connected message received from this device indicating an initial version value
                            }

                            // A changed version, or any connected message while firmware is being
                            // applied, counts as the reboot that follows a firmware install. The
                            // result is then handled on a background task.
                            if (mInfo.Version != msg.ApplName || mInfo.StateMachine?.CurrentState == State.ApplyFirmware)
                            {
                                Log.Info($"Firmware version for device {deviceId} updated from {mInfo.Version} to {msg.ApplName}");
                                mInfo.Version = msg.ApplName;

                                _ = Task.Run(async () =>
                                {
                                    await HandleStateMachineFirmwareUpdateResultAsync(deviceId, notification, info, paToMsMessageMetrics).ConfigureAwait(false);
                                });
                            }
                        }

                        return true;
                    case "notification":
                        var (response, sendResponse) = await ProcessNotificationAsync(deviceId, notification, paToMsMessageMetrics).ConfigureAwait(false);
                        if (sendResponse)
                        {
                            // sendResponse with a null alert means the notification was accepted
                            // but its alert will be sent later by a background state-machine task.
                            if (response != null)
                            {
                                Log.Debug($"Message from topic {topic} from {deviceId} processed successfully");
                                SendAlertToMS(response, deviceId, deviceType, paToMsMessageMetrics);
                            }
                            else
                            {
                                Log.Debug($"Message from topic {topic} from {deviceId} received successfully, alert processing will continue asynchronously");
                            }
                            return true;
                        }

                        break;
                    default:
                        // Topics ending in anything else are logged and dropped.
                        Log.Debug($"Unknown message {log} from topic {topic}.");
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

        /// <summary>
        /// Maps a notification method to an alert. The flag is true when an alert exists or when a
        /// background task took over. An unhandled method gives neither, and "csr_ready" throws.
        /// </summary>
        private async Task<(MqttRpcAlert response, bool sendResponse)> ProcessNotificationAsync(string deviceId, JsonRpcRequest notification, PAtoMSMessageMetrics metrics)
        {
            MqttRpcAlert alert = null;
            var sendResponse = false;
            switch (notification.Method)
            {
                case "alert":
                    // The alert id joins condition_id and condition_state with "_"; for example
                    // "c1" and "on" give "c1_on". The time stamp must match "yyyy-MM-dd HH:mm:ss"
                    // exactly, or ParseExact throws and the caller drops the message.
                    alert = new MqttRpcAlert
                    {
                        Id = $"{notification.Parameters["condition_id"]}_{notification.Parameters["condition_state"]}",
                        Type = notification.Parameters["type_id"].ToString(),
                        Timestamp = DateTime.ParseExact(notification.Parameters["time_stamp"].ToString(), "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                    };
                    alert.Description = alert.Type + " " + alert.Id;
                    break;
                case "error":
                {
                    // An error notification without a "code" produces no alert.
                    var msgDefs = MqttRpcStateObject.Instance.Definitions.GetMessageDefinition(notification.Method);
                    var code = notification.Parameters["code"];
                    if (code == null)
                    {
                        break;
                    }

                    alert = new MqttRpcAlert
                    {
                        Id = "InternalError",
                        Type = "Error",
                        Timestamp = DateTime.UtcNow,
                        Description = "General during RPC command processing. " + MqttRpcHelper.GetError(msgDefs.ErrorCodeMapper, (int)code)
                    };
                    break;
                }
                case "csr_ready":
                    // Throws on purpose; HandleReceivedMqttMessageAsync catches it and logs the
                    // message as ignored.
                    throw new NotImplementedException("CSR feature is not implemented.");
                case "file-download_complete":
                    // With an active state machine, the result advances that machine on a
                    // background task. A known device without one gets a plain download alert at
                    // once, and an unknown device is ignored.
                    if (Devices.TryGetValue(deviceId, out var context))
                    {
                        if (context.StateMachine != null)
                        {
                            sendResponse = true;
                            _ = Task.Run(async () =>
                            {
                                await HandleStateMachineFileDownloadResultAsync(deviceId, notification, context, metrics).ConfigureAwait(false);
                            });
                            break;
                        }
                    } 
                    else
                    {
                        Log.Warn($"Unexpected notification {notification.Method} from device {deviceId}. No Context found. Ignored.");
                        break;
                    }

                    (alert, _) = GetFileDownloadResult(deviceId, notification, context);
                    break;
                case "file-apply_firmware_failure":
                    // A firmware install failure ends the action: the alert carries the mapped
                    // status code and the installer log, and the device context is cleared.
                    var errorCode = notification.Parameters["status_code"];
                    alert = new MqttRpcAlert
                    {
                        Id = "Firmware Installation_Fail",
                        Type = "Error",
                        Timestamp = DateTime.UtcNow,
                        Description = $"Installation failed." +
                                      $"{MqttRpcHelper.GetError(MqttRpcApi.FileAndFirmwareErrorCodeMapper, (int)errorCode)}; " +
                                      $"{notification.Parameters["installer_log"]}"
                    };

                    if (Devices.TryGetValue(deviceId, out var deviceContext))
                    {
                        deviceContext.ClearMessageAndStateContext();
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

            return (response: alert, sendResponse: alert != null || sendResponse);
        }

        /// <summary>
        /// A state machine executor for firmware update result.
        /// If the state machine does not exist, assumes this is the first communication since the device has come back online post firmware update.
        /// A corresponding alert will be sent to MS.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <param name="notification">The MQTT notification containing the message.</param>
        /// <param name="context">The device basic info.</param>
        /// <param name="metrics">The PA to MS message metrics.</param>
        private async Task HandleStateMachineFirmwareUpdateResultAsync(string deviceId, JsonRpcRequest notification, DeviceBasicInfo context, PAtoMSMessageMetrics metrics)
        {
            // Runs after a post-install reconnect. The state machine is driven with a successful
            // reboot. With no machine, for example after expiry or on another adapter, a success
            // alert for the stored version is still sent.
            try
            {
                var alert = await HandleStateTransitionAsync(deviceId, notification, context, null, true).ConfigureAwait(false);
                if (alert == null)
                {
                    Log.Warn($"State machine for applying firmware to device {deviceId} does not exist - creating new alert to send to the Management Server");
                    alert = CreateFirmwareUpdateSuccessAlert(context.Version);
                }
                SendAlertToMS(alert, deviceId, context.DeviceType, metrics);
            }
            catch (Exception e)
            {
                Log.Error($"Exception when handling firmware update result for device {deviceId}", e);
            }
        }

        /// <summary>
        /// Handles a given state machine for file download result.
        /// An appropriate alert, if any, will be generated as well.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <param name="notification">The MQTT notification containing the message.</param>
        /// <param name="context">The device basic info.</param>
        /// <param name="metrics">The PA to MS message metrics.</param>
        private async Task HandleStateMachineFileDownloadResultAsync(string deviceId, JsonRpcRequest notification, DeviceBasicInfo context, PAtoMSMessageMetrics metrics)
        {
            // Advances a device's state machine with a download completion and sends whatever
            // alert the step produced.
            try
            {
                var alert = await HandleStateTransitionAsync(deviceId, notification, context).ConfigureAwait(false);
                if (alert != null)
                {
                    SendAlertToMS(alert, deviceId, context.DeviceType, metrics);
                }
            }
            catch (Exception e)
            {
                Log.Error($"Exception when handling file download result for device {deviceId}", e);
            }
        }

        /// <summary>
        /// Reports a device as connected or disconnected to the discovery helper. The type string
        /// joins a fixed prefix, the stripped product name and the API version with "@@". Only
        /// adapters not on standby keep connected devices in Devices.
        /// </summary>
        private async Task ProcessConnectedMessageAsync(string deviceId, ConnectedMessageInfo msg, string[] topicTokens)
        {
            Log.Debug($"Received message from device:{deviceId}, type:Zebra@@{msg.DeviceProductName}@@{msg.ApiVersion} and connected state:{msg.Connected}");
            var deviceTypeNameWithVariant = StripModelVariants(msg.DeviceProductName);
            var deviceType = $"Zebra@@{deviceTypeNameWithVariant}@@{msg.ApiVersion}";

            if (msg.Connected)
            {
                // Cluster filtering: in standby, don't save device lists to internal used ConcurrentDictionary and sending them to CMS
                if (!Devices.ContainsKey(deviceId) && MqttRpcStateObject.Instance.ClusterSettings?.ClusterRole != ClusterPaRole.Stand_By)
                {
                    // An existing entry is not replaced, so a reconnect keeps the stored version
                    // and any in-flight action.
                    Devices[deviceId] = new DeviceBasicInfo(deviceType) { Version = msg.ApplName }; // Initial version set on first connected message
                }

                var message = new DiscoveredDevice(deviceId, deviceType)
                {
                    ApiId = MqttRpcStateObject.Instance.Definitions.Id,
                    ApiInstanceAddress = MqttRpcStateObject.Instance.GetSettings().ApiIpAddress
                };
                await NewDeviceHelper.WriteDeviceToChannelAsync(message, MainHandlerCts.Token).ConfigureAwait(false);
            }
            else
            {
                // Disconnected devices are reported with the removal flag set, and their Devices
                // entry stays in place.
                var message = new DiscoveredDevice(deviceId, deviceType, MqttRpcStateObject.Instance.Definitions.Id, true)
                {
                    ApiInstanceAddress = MqttRpcStateObject.Instance.GetSettings().ApiIpAddress
                };
                await NewDeviceHelper.WriteDeviceToChannelAsync(message, MainHandlerCts.Token).ConfigureAwait(false);
            }
        }

        // trims the variant suffix if its present.
        private static string StripModelVariants(string model)
        {
            // Drops trailing non-digit characters from the first word and keeps a "Plus" word. For
            // example, "AB123X Plus" gives "AB123 Plus", and a first word with no digits is
            // emptied entirely.
            var modelTokens = model.Split(' ');
            var numSuffixes = 0;
            for (var i = modelTokens[0].Length - 1; i >= 0; i--)
            {
                if (char.IsNumber(model[i]))
                {
                    break;
                }

                numSuffixes++;
            }

            var dType = numSuffixes > 0 ? modelTokens[0].Remove(modelTokens[0].Length - numSuffixes) : modelTokens[0];
            return modelTokens.Any(x => x == "Plus") ? $"{dType} Plus" : dType;
        }
        /// <summary>
        /// Each newly reported device gets alert registration on both MQTT connections; it is
        /// called back by NewDeviceHelper.
        /// </summary>
        private void RegisterDeviceAlertsForNewDevices(IEnumerable<DiscoveredDevice> newDevices)
        {
            if (newDevices == null)
            {
                return;
            }

            foreach (var newDevice in newDevices)
            {
                RegisterDeviceAlertsNoWaiting(newDevice.Id, newDevice.Type);
            }
        }

        private static MqttRpcAlert CreateFirmwareUpdateSuccessAlert(string newVersion)
        {
            return new MqttRpcAlert
            {
                Id = "Firmware Installation_Success",
                Type = "Notification",
                Timestamp = DateTime.UtcNow,
                Description = "Firmware updated to " + newVersion
            };
        }

        /// <summary>
        /// Advances a device's state machine by one step and returns the alert to send, if any.
        /// Success comes from the download notification, from a sent command's result, or from the
        /// reboot flag. When a step yields no alert and the machine has not exited, the next
        /// state's action is started. The context is cleared on exit.
        /// </summary>
        private async Task<MqttRpcAlert> HandleStateTransitionAsync(string deviceId, JsonRpcRequest notification, DeviceBasicInfo context, 
            InputNG nonFileDownloadCommandResult = null, bool? applyFirmwareSuccessfulReboot = null)
        {
            MqttRpcAlert alert = null;
            MqttRpcAlert rAlert = null;
            var stateMachine = context.StateMachine;
            if (stateMachine == null)
            {
                Log.Warn($"Unexpected notification {notification.Method} from device " + deviceId +
                         ". No transitions found. Ignored.");
                return null;
            }

            bool success;
            // Three sources of success: no command result and no reboot flag means a download
            // notification, parsed into rAlert; a reboot flag is taken as given; a command result
            // succeeds unless its id is "Error".
            if (nonFileDownloadCommandResult == null)
            {
                if (!applyFirmwareSuccessfulReboot.HasValue)
                {
                    (rAlert, success) = GetFileDownloadResult(deviceId, notification, context);
                }
                else
                {
                    success = applyFirmwareSuccessfulReboot.Value;
                }
            }
            else
            {
                success = nonFileDownloadCommandResult.MessageId != "Error";
            }

            // For file download commands, we want to always wait for a file-download_complete notification, otherwise we have a race condition
            // in which we take lengthy disconnect actions like re-creating the MQTT connection instance before the "file-download" POST response can be read form the MQTT broker
            // This happens only when we try to handle disconnection events, which we only do in coupled cluster adapter setups for now (e.g. comm error alerts)
            // But we want all handling, including application of these false errors, to be consistent and thread-safe to maintain/enhance going forward.
            // The above sort of edge case also depends on the speed of the MQTT broker and the device, short connections are more exposed, and servers use good broker not the PA integrated test broker
            if (!(applyFirmwareSuccessfulReboot.GetValueOrDefault(false)) && success)
            {
                // Pairs with the SetResponseReceived calls made after a send returns. A
                // notification that overtakes its own send response waits here, so the machine
                // never moves before the send has finished.
                await stateMachine.WaitUntilResponseReceivedAsync().ConfigureAwait(false);
            }

            switch (stateMachine.CurrentState)
            {
                // A failed firmware download reuses the parsed download alert under the
                // install-failure id. On success no alert is set, so the next state's action runs
                // below.
                case State.DownloadFirmware:
                {
                    if (!success)
                    {
                        rAlert.Id = "Firmware Installation_Fail";
                        alert = rAlert;
                    }

                    stateMachine.MoveNext(success ? Command.Success : Command.Error);
                    break;
                }
                // On success the root-certificate success alert is sent at once. With neither
                // client cert nor key present, the client steps are skipped. With only one of
                // them, a client-certificate failure alert is sent and the machine takes Error
                // with a setup-failure alert.
                case State.DownloadMqttRootCert:
                {
                    var skipClientCerts = false;
                    if (!success)
                    {
                        var type = GetCertificateTypeNameFromState(stateMachine.CurrentState);
                        rAlert.Id = $"Mqtt {type} Download_Fail";
                        alert = rAlert;
                    }
                    else
                    {
                        var type = GetCertificateTypeNameFromState(stateMachine.CurrentState);
                        var successAlert = new MqttRpcAlert
                        {
                            Id = $"Mqtt {type} Download_Success",
                            Type = "Notification",
                            Timestamp = DateTime.UtcNow,
                            Description = $"Mqtt Root Certificate downloaded Successfully."
                        };
                        _ = Task.Run(async () =>
                        {
                            SendAlertToMS(successAlert, deviceId, context.DeviceType,
                                new PAtoMSMessageMetrics { PAToMSMessageType = PAToMSMessageType.OutOfOrderResponse });
                        });

                        // The client certificate and key are looked up in the original action's
                        // resource, which the context keeps.
                        var hasDataForCertTrypeState = GetCertificateDataFromResource(context.Message.Resource, CertJsonKey).HasValue;
                        var hasDataForKeyTrypeState = GetCertificateDataFromResource(context.Message.Resource, CertKeyJsonKey).HasValue;
                        if (!hasDataForCertTrypeState && !hasDataForKeyTrypeState)
                        {
                            stateMachine.MoveNext(Command.Skip);
                            skipClientCerts = true;
                        }
                        else if (hasDataForCertTrypeState != hasDataForKeyTrypeState)
                        {
                            var failClientCert = new MqttRpcAlert
                            {
                                Id = $"Mqtt {GetCertificateTypeNameFromState(State.DownloadMqttCert)} Download_Fail",
                                Type = "Notification",
                                Timestamp = DateTime.UtcNow,
                                Description = rAlert.Description,
                            };
                            _ = Task.Run(async () =>
                            {
                                SendAlertToMS(failClientCert, deviceId, context.DeviceType,
                                    new PAtoMSMessageMetrics { PAToMSMessageType = PAToMSMessageType.OutOfOrderResponse });
                            });

                            rAlert = new MqttRpcAlert
                            {
                                Id = "Mqtt Connection Setup_Fail",
                                Type = "Error",
                                Timestamp = DateTime.UtcNow,
                                Description = $"Invalid certificate selection: A client {(hasDataForCertTrypeState ? "certificate" : "key")} file was provided with the action, but the corresponding client {(hasDataForKeyTrypeState ? "certificate" : "key")} file was missing",
                            };
                            alert = rAlert;


                            // The explicit Error move replaces the generic move below, which
                            // skipClientCerts suppresses.
                            stateMachine.MoveNext(Command.Error);
                            skipClientCerts = true;
                        }
                    }

                    if (!skipClientCerts)
                    {
                        stateMachine.MoveNext(success ? Command.Success : Command.Error);
                    }

                    break;
                }
                // The client certificate and the key share one branch. A success alert is sent
                // only after the key, the last file of the pair; any failure reuses the parsed
                // download alert.
                case State.DownloadMqttCert:
                case State.DownloadMqttKey:
                {
                    var type = GetCertificateTypeNameFromState(stateMachine.CurrentState);
                    if (!success)
                    {
                        // state machine will be cleared. So alert failure here itself with the success.
                        _ = stateMachine.CurrentState;
                        rAlert.Id = $"Mqtt {type} Download_Fail";
                        alert = rAlert;
                    }
                    if (success &&
                        stateMachine.CurrentState == State.DownloadMqttKey)
                    {
                        var successAlert = new MqttRpcAlert
                        {
                            Id = $"Mqtt {type} Download_Success",
                            Type = "Notification",
                            Timestamp = DateTime.UtcNow,
                            Description = $"Mqtt Client Certificates downloaded Successfully."
                        };

                        // Send asynchronously
                        _ = Task.Run(async () =>
                        {
                            SendAlertToMS(successAlert, deviceId, context.DeviceType,
                                new PAtoMSMessageMetrics { PAToMSMessageType = PAToMSMessageType.OutOfOrderResponse });
                        });
                    }
                    stateMachine.MoveNext(success ? Command.Success : Command.Error);
                    break;
                }
                // A root certificate that ends the machine produces the final success alert. If
                // the machine continues, no alert is set and the next action runs.
                case State.DownloadWifiRootCert:
                {
                    var type = GetCertificateTypeNameFromState(stateMachine.CurrentState);
                    if (!success)
                    {
                        rAlert.Id = $"WiFi {type} Download_Fail";
                        alert = rAlert;
                    }
                    stateMachine.MoveNext(success ? Command.Success : Command.Error);
                    if (success &&
                        stateMachine.CurrentState == State.Exit)
                    {
                        alert = new MqttRpcAlert
                        {
                            Id = $"WiFi {type} Download_Success",
                            Type = "Notification",
                            Timestamp = DateTime.UtcNow,
                            Description = $"Wifi Root Certificate downloaded Successfully."
                        };
                    }

                    break;
                }
                // After the key, the per-pair success alert is sent at once; if the machine then
                // exits, the overall Wi-Fi setup success alert is returned as well.
                case State.DownloadWifiCert:
                case State.DownloadWifiKey:
                {
                    var type = GetCertificateTypeNameFromState(stateMachine.CurrentState);
                    if (!success)
                    {
                        // state machine will be cleared. So alert failure here itself with the success.
                        _ = stateMachine.CurrentState;
                        rAlert.Id = $"WiFi {type} Download_Fail";

                        alert = rAlert;
                    }
                    if (success &&
                         stateMachine.CurrentState == State.DownloadWifiKey)
                    {
                        var successAlert = new MqttRpcAlert
                        {
                            Id = $"WiFi {type} Download_Success",
                            Type = "Notification",
                            Timestamp = DateTime.UtcNow,
                            Description = $"Wifi Client Certificates downloaded Successfully."
                        };

                        // Send asynchronously
                        _ = Task.Run(async () =>
                        {
                            SendAlertToMS(successAlert, deviceId, context.DeviceType,
                                new PAtoMSMessageMetrics { PAToMSMessageType = PAToMSMessageType.OutOfOrderResponse });
                        });
                    }

                    stateMachine.MoveNext(success ? Command.Success : Command.Error);

                    if (success &&
                        stateMachine.CurrentState == State.Exit)
                    {
                        alert = new MqttRpcAlert
                        {
                            Id = $"WiFi Connection Setup_Success",
                            Type = "Notification",
                            Timestamp = DateTime.UtcNow,
                            Description = $"All certificate file downloads to the device from the latest action completed successfully"
                        };
                    }
                    break;
                }
                // A failed install command gives a failure alert. A reboot-confirmed success gives
                // the success alert. A successful send on a primary or unclustered adapter returns
                // early without moving the machine, so it stays in ApplyFirmware until the
                // reboot's connected message arrives.
                case State.ApplyFirmware:
                {
                    if (!success)
                    {
                        alert = new MqttRpcAlert
                        {
                            Id = "Firmware Installation_Fail",
                            Type = "Error",
                            Timestamp = DateTime.UtcNow,
                            Description = nonFileDownloadCommandResult?.Resource?.ToString()
                        };
                    }
                    else if (applyFirmwareSuccessfulReboot.HasValue)
                    {
                        alert = CreateFirmwareUpdateSuccessAlert(context.Version);
                    }
                    else if (MqttRpcStateObject.Instance.ClusterSettings == null
                             || MqttRpcStateObject.Instance.ClusterSettings.ClusterRole != ClusterPaRole.Stand_By)
                    {
                        return null;
                    }

                    stateMachine.MoveNext(success ? Command.Success : Command.Error);
                    break;
                }
                // The outcome of the settings command becomes a setup success or failure alert
                // carrying the command's result text, and the machine is moved on.
                case State.ApplyMqttSettings:
                {
                    if (!success)
                    {
                        alert = new MqttRpcAlert
                        {
                            Id = "Mqtt Connection Setup_Fail",
                            Type = "Error",
                            Timestamp = DateTime.UtcNow,
                            Description = nonFileDownloadCommandResult?.Resource?.ToString()
                        };
                    }
                    else
                    {
                        alert = new MqttRpcAlert
                        {
                            Id = "Mqtt Connection Setup_Success",
                            Type = "Notification",
                            Timestamp = DateTime.UtcNow,
                            Description = nonFileDownloadCommandResult?.Resource?.ToString()
                        };
                    }

                    stateMachine.MoveNext(success ? Command.Success : Command.Error);

                    break;
                }
                default:
                    Log.Debug("Unexpected state " + stateMachine.CurrentState + " for device " + deviceId +
                              " notification: " + notification.Method);
                    break;
            }

            // No alert and not finished means the next step's command is due. It runs on the
            // thread pool and can return its own alert.
            if (alert == null && stateMachine.CurrentState != State.Exit)
            {
                alert = await Task.Run(async () => { return await ExecuteStateActionAsync(deviceId, notification, context).ConfigureAwait(false); }).ConfigureAwait(false);
            }
            else if (alert != null)
            {
                Log.Debug($"state is {stateMachine.CurrentState}, but alert {alert.Description} is created");
            }

            // The context is cleared on exit, or when the alert id is exactly "Error", so the
            // device accepts new actions.
            if (alert?.Id == "Error" || stateMachine.CurrentState == State.Exit)
            {
                context.ClearMessageAndStateContext();
            }

            return alert;
        }

        /// <summary>
        /// Reads digest and status_code from a completion notification. Codes 0 and 73 count as
        /// success, as does a missing code; any other code gives a failure alert with the mapped
        /// text. The file name comes from Files through the digest and stays null if no entry
        /// exists.
        /// </summary>
        private (MqttRpcAlert, bool) GetFileDownloadResult(string deviceId, JsonRpcRequest notification, DeviceBasicInfo context)
        {
            var errMap = MqttRpcApi.FileAndFirmwareErrorCodeMapper;
            var digest = (string)notification.Parameters["digest"];
            Files.TryGetValue(digest, out var name);
            var errCode = notification.Parameters["status_code"];
            if (errCode != null)
            {
                var errCodeInt = errCode.GetValue<int>();
                if (errCodeInt == 0 || errCodeInt == 73)
                {
                    errCode = null;
                }
            }

            if (errCode != null)
            {
                return (new MqttRpcAlert
                {
                    Id = "File Download_Fail",
                    Type = "Error",
                    Timestamp = DateTime.UtcNow,
                    Description = $"File {name} download to device {deviceId} failed.{MqttRpcHelper.GetError(errMap, (int)errCode)}"
                }, false);
            }

            return (new MqttRpcAlert
            {
                Id = "File Download_Success",
                Type = "Notification",
                Timestamp = DateTime.UtcNow,
                Description = $"File {name} download to device {deviceId} success."
            }, true);
        }

        /// <summary>
        /// Gives the certificate kind used in alert ids. The key states share the
        /// client-certificate label, and any other state gives an empty string.
        /// </summary>
        private static string GetCertificateTypeNameFromState(State currentState)
        {
            switch (currentState)
            {
                case State.DownloadMqttRootCert:
                case State.DownloadWifiRootCert:
                    return "RootCertificate";
                case State.DownloadMqttCert:
                case State.DownloadMqttKey:
                case State.DownloadWifiCert:
                case State.DownloadWifiKey:
                    return "ClientCertificate";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Sends the command for the state the machine is now in: the MQTT client cert or key, the
        /// Wi-Fi key, the settings change, or the firmware install. A missing certificate or a send
        /// that fails to start gives a failure alert instead.
        /// </summary>
        private async Task<MqttRpcAlert> ExecuteStateActionAsync(string deviceId, JsonRpcRequest notification,
            DeviceBasicInfo context)
        {
            MqttRpcAlert alert = null;
            var stateMachine = context.StateMachine;
            if (stateMachine == null)
            {
                Log.Error(
                    $"Unable to execute state action for notification {notification.Method} from device {deviceId}. No state machine found. Ignored.");
                return null;
            }

            var message = context.Message;
            if (message == null)
            {
                Log.Error(
                    $"No context for notification {notification.Method} from device {deviceId}. Ignored.");
                return null;
            }

            var resource = message.Resource;
            switch (stateMachine.CurrentState)
            {
                case State.DownloadMqttCert:
                {
                    var certData = GetCertificateDataFromResource(resource, CertJsonKey);
                    var certType = GetCertificateTypeNameFromState(stateMachine.CurrentState);
                    if (!certData.HasValue)
                    {
                        alert = new MqttRpcAlert
                        {
                            Id = $"Mqtt {certType} Download_Fail",
                            Type = "Error",
                            Timestamp = DateTime.UtcNow,
                            Description = "No mqtt client certificate is provided."
                        };
                    }
                    else
                    {
                        (var url, var size, var hash) = certData.Value;
                        var filename = GetMqttFileNameForConnection(message, 1);
                        var result = await ExecuteFileDownloadCommandAsync(message, false, url, size, hash, filename).ConfigureAwait(false);
                        // Marks the send as answered whether or not it succeeded, so a completion
                        // notification waiting in HandleStateTransitionAsync is released.
                        stateMachine.SetResponseReceived();

                        if (result.MessageId != "Error")
                        {
                            Log.Debug($"Action {message.MessageId} from device {message.DeviceId} accepted ...");
                        }
                        else
                        {
                            alert = new MqttRpcAlert
                            {
                                Id = $"Mqtt {certType} Download_Fail",
                                Type = "Error",
                                Timestamp = DateTime.UtcNow,
                                Description = $"File {filename} download to device {deviceId} failed to start."
                            };
                        }
                    }

                    break;
                }
                case State.DownloadMqttKey:
                {
                    var certData = GetCertificateDataFromResource(resource, CertKeyJsonKey);
                    var certType = GetCertificateTypeNameFromState(stateMachine.CurrentState);
                    if (!certData.HasValue)
                    {
                        alert = new MqttRpcAlert
                        {
                            Id = $"Mqtt {certType} Download_Fail",
                            Type = "Error",
                            Timestamp = DateTime.UtcNow,
                            Description = "No mqtt client key is provided."
                        };
                    }
                    else
                    {
                        (var url, var size, var hash) = certData.Value;
                        var filename = GetMqttFileNameForConnection(message, 2);
                        var dMqttResult = await ExecuteFileDownloadCommandAsync(message, false, url, size, hash, filename)
                            .ConfigureAwait(false);

                        stateMachine.SetResponseReceived();
                        if (dMqttResult.MessageId != "Error")
                        {
                            Log.Debug($"Action {message.MessageId} from device {message.DeviceId} accepted ...");
                        }
                        else
                        {
                            alert = new MqttRpcAlert
                            {
                                Id = $"Mqtt {certType} Download_Fail",
                                Type = "Error",
                                Timestamp = DateTime.UtcNow,
                                Description = $"File {filename} download to device {deviceId} failed to start.",
                            };
                        }
                    }

                    break;
                }
                // The Wi-Fi key is the only Wi-Fi step sent from here; the key's device file name
                // is fixed, not chosen per connection.
                case State.DownloadWifiKey:
                {
                    var certData = GetCertificateDataFromResource(resource, CertKeyJsonKey);
                    var certType = GetCertificateTypeNameFromState(stateMachine.CurrentState);
                    if (!certData.HasValue)
                    {
                        alert = new MqttRpcAlert
                        {
                            Id = $"WiFi {certType} Download_Fail",
                            Type = "Error",
                            Timestamp = DateTime.UtcNow,
                            Description = $"No wifi client key is provided."
                        };
                    }
                    else
                    {
                        (var url, var size, var hash) = certData.Value;
                        var filename = WifiClientKeyName;
                        var result = await ExecuteFileDownloadCommandAsync(message, false, url, size, hash, filename).ConfigureAwait(false);
                        stateMachine.SetResponseReceived();

                        if (result.MessageId != "Error")
                        {
                            Log.Debug($"Action {message.MessageId} from device {message.DeviceId} accepted ...");
                        }
                        else
                        {
                            alert = new MqttRpcAlert
                            {
                                Id = $"WiFi {certType} Download_Fail",
                                Type = "Error",
                                Timestamp = DateTime.UtcNow,
                                Description = $"File {filename} download to device {deviceId} failed to start."
                            };
                        }
                    }

                    break;
                }
                // The settings command's result is fed straight back into
                // HandleStateTransitionAsync, which turns it into the setup alert and moves the
                // machine. SetResponseReceived must come first, or that call would wait on itself.
                case State.ApplyMqttSettings:
                    {
                        var result = await ExecuteMqttSettingChangeCommandAsync(message).ConfigureAwait(false);
                        stateMachine.SetResponseReceived();

                        // Generate failure alert here in case HandleStateTransitionAsync fails to execute the next
                        // state transition after ApplyMqttSettings
                        alert = await HandleStateTransitionAsync(deviceId, notification, context, result).ConfigureAwait(false);
                        break;
                    }
                // The install request carries the digest from the completion notification that
                // finished the download. Its result is fed back into HandleStateTransitionAsync in
                // the same way as the settings step.
                case State.ApplyFirmware:
                    {
                        var digest = (string)notification.Parameters["digest"];
                        var msgDefs = new MqttRpcMessageDefinition
                        {
                            RpcMethodId = "file-apply_firmware",
                            ConnectMessageId = "Success",
                            RequestFlow = RequestProcessingFlow.FirmwareUpdate,
                            ResponseFlow = ResponseProcessingFlow.Async,
                            ErrorCodeMapper = MqttRpcApi.FileAndFirmwareErrorCodeMapper,
                        };
                        var jsonRpcTopic = GetCommandTopic(message.DeviceId);
                        var jsonRpcResource = new JsonObject { { "digest", JsonValue.Create(digest) } };
                        var jsonRpcErr = new JsonRpcRequest(message.TransactionId, msgDefs.RpcMethodId, jsonRpcResource);
                        var result2 = await ExecuteCommandAsync(jsonRpcTopic, jsonRpcErr, message, msgDefs).ConfigureAwait(false);
                        stateMachine.SetResponseReceived();

                        // Generate failure alert here in case HandleStateTransitionAsync fails to execute the next
                        // state transition after ApplyFirmware.
                        alert = await HandleStateTransitionAsync(deviceId, notification, context, result2).ConfigureAwait(false);
                        break;
                    }
                default:
                    Log.Debug("Unexpected state " + stateMachine.CurrentState + " for device " + deviceId +
                              " notification: " + notification.Method);
                    break;
            }

            return alert;
        }

        /// <summary>
        /// Sends one alert registration command for each of connection ids 1 and 2 on background
        /// tasks, without waiting. Their results are discarded, and only failures while building
        /// the commands are logged.
        /// </summary>
        private void RegisterDeviceAlertsNoWaiting(string deviceId, string deviceType)
        {
            var connectionIds = new uint[] { 1, 2 }; // currently MQTT supports two connection ids, 1 and 2

            try
            {
                foreach (var connId in connectionIds)
                {
                    var msg = new InputNG(RegisterAlertsMessageId)
                    {
                        // MQTT only has one API instance
                        ApiId = MqttRpcStateObject.Instance.Definitions.Id,
                        ApiInstanceId = MqttRpcStateObject.Instance.GetSettings().ApiIpAddress,
                        TransactionId = connId, // The transaction ID gets assigned a connection ID
                        DeviceId = deviceId,
                        DeviceType = deviceType
                    };

                    var msgDefs = new MqttRpcMessageDefinition
                    {
                        RpcMethodId = "settings",
                        ConnectMessageId = "Success",
                        ResponseFlow = ResponseProcessingFlow.Raw,
                        ErrorCodeMapper = MqttRpcApi.RpcErrorCodeMapper,
                        PayloadTemplate = CreateAlertRegistrationPayload(connId)
                    };

                    Log.Debug($"Registering alerts for {deviceId}, connection {connId}...");
                    // Passing the device id marks the call as alert registration, so
                    // ExecuteCommandAsync returns null instead of a response message.
                    _ = Task.Run(async () => await ExecuteRegularCommandAsync(msg, msgDefs, msg.DeviceId).ConfigureAwait(false));
                    Log.Debug($"Started sending alert registration request to device {deviceId}, connection {connId}");
                }
            }
            catch (Exception e)
            {
                Log.Error("Alerts setup failed. " + e.Message);
            }
        }

        /// <summary>
        /// Forgets the tracked topics of the disconnected connection type, so the subscriptions
        /// after a reconnect are not skipped as duplicates. Alerts are sent only on the first
        /// disconnection of a series.
        /// </summary>
        public async Task OnClientDisconnectAsync(IListenerManager sender, EventArgs e)
        {
            if (e is not MqttDisconnectOrReconnectEventArgs disconnectEventArgs)
            {
                Log.Error("Unable to interpret disconnect event arguments: " + e);
                return;
            }

            // clear all state for this connection type
            // so that if the adapter becomes standby later, it won't be confused by leftover state
            // (in particular, we don't want unsubscribing from device response topics to be attempted)
            RemoveIncomingMessageHandlingInfoByConnectionType(disconnectEventArgs.ConnectionType);

            // Repeated disconnect events within one outage do not send repeated alerts.
            if (disconnectEventArgs.IsFirstDisconnection)
            {
                SendClientDisconnectOrReconnectAlertsAsync(true);
            }
        }

        /// <summary>
        /// Removing entries while enumerating the lazy query is allowed, because
        /// ConcurrentDictionary enumeration tolerates concurrent changes.
        /// </summary>
        private void RemoveIncomingMessageHandlingInfoByConnectionType(MqttConnectionType connectionType)
        {
            var topics = CurrentlySubscribedTopics
                .Where(kvp => kvp.Value == connectionType)
                .Select( kvp => kvp.Key );
            foreach (var topic in topics)
            {
                CurrentlySubscribedTopics.TryRemove(topic, out _);
            }
        }

        /// <summary>
        /// Re-subscribes by cluster role after every reconnect, because the broker may have dropped
        /// the session. Only the last reconnection of a series sends the reconnect alerts.
        /// </summary>
        public async Task OnClientReconnectAsync(IListenerManager sender, EventArgs e)
        {
            if (e is not MqttDisconnectOrReconnectEventArgs reconnectEventArgs)
            {
                Log.Error("Unable to interpret reconnect event arguments: " + e);
                return;
            }

            // We've reconnected, but we don't know if the sessions are still valid
            // The broker may have possibly cleaned them up during the disconnected time
            // All uses are subject to cluster role, running subscriptions from both roles concurrently is not this module's job design
            await SubscribeToTopicsByClusterRoleAsync(MqttRpcStateObject.Instance.GetSettings(), MqttRpcStateObject.Instance.Definitions).ConfigureAwait(false);

            // Only send alerts if this is the last reconnect attempt (we try a few in specific subscription sets like here)
            if (reconnectEventArgs.IsLastReconnection)
            {
                SendClientDisconnectOrReconnectAlertsAsync(false);
            }
        }

        /// <summary>
        /// Builds one connection alert message per known API definition for the registered instance
        /// address, and sends each to the transaction engine.
        /// </summary>
        private void SendClientDisconnectOrReconnectAlertsAsync(bool isDisconnection)
        {
            var msgs = PACustomAlertHelper.CreateApiInstanceAlertMessages(
                MqttRpcStateObject.Instance.GetSettings()?.ApiIpAddress,
                MqttRpcStateObject.Instance.GetAllApiDefinitions().Select(d => d.Id),
                isDisconnection);
            foreach (var msg in msgs)
            {
                SendToTEConnectionHandler(msg, this);
            }
        }

        /// <summary>
        /// The helper forwards messages to the transaction engine and calls back with newly
        /// reported devices, so alert registration starts for them.
        /// </summary>
        private NewDeviceHelper BuildNewDeviceHelper()
        {
            return new NewDeviceHelper(MqttRpcStateObject.Instance.NewDeviceSettings,
                (InputNG msg) => SendToTEConnectionHandler(msg, this),
                RegisterDeviceAlertsForNewDevices);
        }

        /// <summary>
        /// JSON params of the file-download RPC; the property names are fixed by the
        /// JsonPropertyName attributes and must match what the device expects.
        /// </summary>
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
            /// Defaults to 2, the non-firmware value; ExecuteFileDownloadCommandAsync always sets
            /// it explicitly.
            /// </summary>
            [JsonPropertyName("type")]
            public int Type { get; set; } = 2;
        }
    }
}
