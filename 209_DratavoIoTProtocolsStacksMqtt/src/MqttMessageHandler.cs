/*
 * Receives MQTT messages, matches each to a subscription, turns it into an alert, a response or a
 * device status update, and forwards the result to the transaction engine. Incoming messages are
 * queued on one of two unbounded channels, one for retained messages and one for everything else,
 * and worker tasks drain them through HandleReceivedMqttMessageAsync. Registration and
 * initialization create and connect the MQTT client under a semaphore, then subscribe to the
 * automatic topics and publish presence after a delay. ResponseInterData maps subscribed topics to
 * their definitions and is filled by SubscribeAsync; it is read for every message and is cleared,
 * together with the wildcard cache and the device table, whenever the client is torn down. Init
 * must run before Start, because Start launches readers on the channels that Init creates.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Channels;
using BlushingPenguin.JsonPath;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.RegularExpressions;
using Dratavo.IoT.Protocols.Stacks.Base;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Base.JsonParser;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Base.Statistics;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities.Definitions;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.RemoteControl;
using Timer = System.Timers.Timer;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt
{
    /// <summary>
    /// Handles the base adapter's transaction engine traffic through the inherited overrides, and
    /// raw MQTT deliveries through the IMessageHandler&lt;MqttResponseData&gt; implementation.
    /// </summary>
    public class MqttMessageHandler : BaseMessageHandler<MqttApi, MessageDefinition>, IMessageHandler<MqttResponseData>
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType);
        /// <summary>
        /// API definition IDs in this set send device connect and disconnect statuses through the
        /// buffered status module and add an AgentAndLinkedDeviceInfo object to parsing; every
        /// other API writes statuses straight to NewDeviceHelper.
        /// </summary>
        private static readonly IReadOnlySet<string> MqttApiDefinitionsUsingBufferedStatusMessages = new HashSet<string>
        {
            "FD8FDE96-70CF-475A-8672-744C3A46C735"
        };

        /// <summary>
        /// Assigned by AddConnection when the type is Mqtt. Registration, initialization, device
        /// actions and health checks dereference it directly, so it must be set before any of them
        /// run.
        /// </summary>
        private MqttConnection MqttConnection { get; set; }

        /// <summary>
        /// Single-slot semaphore that serializes creating, connecting and tearing down the MQTT
        /// client, so a registration cannot interleave with a disconnect-and-clear.
        /// </summary>
        private readonly SemaphoreSlim _mqttConnectDisconnectLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Holds the reader tasks started by StartQueueProcessingTasks. Close only clears the list
        /// and does not await the tasks.
        /// </summary>
        private List<Task> QueueTasks { get; } = [];
        /// <summary>
        /// Number of readers on the non-retained channel. Any value greater than one lets messages
        /// from that channel be processed concurrently and out of arrival order.
        /// </summary>
        private int NumIncomingMessageProcessingTasks { get; }
        private int NumRetainedMessageProcessingTasks { get; }

        /// <summary>
        /// Maps each subscribed topic filter, which may contain + or # wildcards, to the
        /// definition, API, connection type and optional device that produced it. SubscribeAsync
        /// adds entries and skips topics already present. Entries are removed by unsubscribe, by a
        /// client disconnect of the matching connection type, or by a full clear.
        /// </summary>
        private ConcurrentDictionary<string, IncomingMessageHandlingInfo> ResponseInterData { get; } = new ConcurrentDictionary<string, IncomingMessageHandlingInfo>();
        /// <summary>
        /// Cache from a concrete received topic to the wildcard filter it matched. A stale entry is
        /// harmless, because the lookup still has to find that filter in ResponseInterData before
        /// it is used.
        /// </summary>
        private ConcurrentDictionary<string, string> FullTopicToWildcardTopicMapping { get; } = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Devices reported by device-list notifications, keyed by device ID. The table supplies
        /// device types for outgoing messages, drives alert resubscription after an alert
        /// reconnect, and decides whether a disconnect goes through the buffered module.
        /// </summary>
        private ConcurrentDictionary<string, DeviceInfo> Devices { get; } = new ConcurrentDictionary<string, DeviceInfo>();
        /// <summary>
        /// Compiled client-ID regexes keyed by their pattern text, so each pattern is built only
        /// once for all notifications that share it.
        /// </summary>
        private ConcurrentDictionary<string, Regex> TopicClientIdRegexes { get; } = new ConcurrentDictionary<string, Regex>();

        /// <summary>
        /// Delays applying registration definitions until after the registration response has been
        /// sent. It is replaced on every registration and stopped by teardown.
        /// </summary>
        private Timer ApplyRegistrationDefsTimer { get; set; }
        private const int WaitTimeBeforeApplyingRegistrationDefsMs = 3000;

        /// <summary>
        /// Unbounded channel for non-retained deliveries. It is created in Init, written by
        /// HandleMessageAsync and read by the reader tasks.
        /// </summary>
        private Channel<MqttResponseData> IncomingMessageChannel { get; set; }

        /// <summary>
        /// Unbounded channel for retained deliveries, kept separate so a burst of retained messages
        /// does not queue ahead of live traffic.
        /// </summary>
        private Channel<MqttResponseData> RetainedMessageChannel { get; set; }

        /// <summary>
        /// Forwards device status updates and new-device notices to the transaction engine. It is
        /// rebuilt on Start and after every client teardown, and the previous instance is disposed
        /// first.
        /// </summary>
        private NewDeviceHelper NewDeviceHelper { get; set; }

        private IRemoteControlHandler RemoteControlHandler { get; } = new RemoteControlHandler();

        /// <summary>
        /// Stores the reader counts and wires the buffered status module's release events to
        /// WriteDeviceStatusUpdateAsync, so statuses the module held back reach NewDeviceHelper
        /// once it allows them.
        /// </summary>
        public MqttMessageHandler(int numIncomingMessageProcessingTasks, int numRetainedMessageProcessingTasks) : base(MqttStateObject.Instance)
        {
            NumIncomingMessageProcessingTasks = numIncomingMessageProcessingTasks;
            NumRetainedMessageProcessingTasks = numRetainedMessageProcessingTasks;
            BufferedStatusMessageModule connectionStatusMessageModule = MqttStateObject.Instance.BufferedStatusMsgModule.Value;
            connectionStatusMessageModule.OnConnectedMessageAllowed += async (device) => await WriteDeviceStatusUpdateAsync(device).ConfigureAwait(false);
            connectionStatusMessageModule.OnDisconnectedMessageAllowed += async (device) => await WriteDeviceStatusUpdateAsync(device).ConfigureAwait(false);
        }

        /// <summary>
        /// Creates fresh channels on each Init, so anything still queued in earlier channels is
        /// abandoned.
        /// </summary>
        public override void Init()
        {
            base.Init();
            IncomingMessageChannel = Channel.CreateUnbounded<MqttResponseData>();
            RetainedMessageChannel = Channel.CreateUnbounded<MqttResponseData>();
        }

        /// <summary>
        /// Disposes any previous helper before building a new one, then starts the readers. The
        /// readers capture the current channel instances and the MainHandlerCts token.
        /// </summary>
        public override void Start()
        {
            base.Start();
            NewDeviceHelper?.Dispose();
            NewDeviceHelper = BuildNewDeviceHelper();
            StartQueueProcessingTasks();
        }

        /// <summary>
        /// Tears down the client synchronously by blocking on the async disconnect. It then
        /// disposes the timer and helper and completes both channel writers, so no further messages
        /// can be queued.
        /// </summary>
        public override void Close()
        {
            base.Close();
            DisconnectAndClearAllClientInfoAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            ApplyRegistrationDefsTimer?.Dispose();
            NewDeviceHelper?.Dispose();
            IncomingMessageChannel?.Writer.TryComplete();
            RetainedMessageChannel?.Writer.TryComplete();
            QueueTasks.Clear();
        }

        /// <summary>
        /// Lock-taking entry point for teardown, used by Close, by unregistration and by a failed
        /// delayed application of registration definitions.
        /// </summary>
        private async Task DisconnectAndClearAllClientInfoAsync()
        {
            await _mqttConnectDisconnectLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await DisconnectAndClearAllClientInfoInternalAsync().ConfigureAwait(false);
            }
            finally
            {
                _mqttConnectDisconnectLock.Release();
            }
        }

        /// <summary>
        /// This method must only be called while already running within <see cref="_mqttConnectDisconnectLock"/>
        /// </summary>
        private async Task DisconnectAndClearAllClientInfoInternalAsync()
        {
            // Stops the pending timer first, so a delayed application of registration definitions
            // cannot fire against a client that is about to be cleared.
            ApplyRegistrationDefsTimer?.Stop();
            await MqttConnection.DisconnectAndClearAllClientInfoAsync().ConfigureAwait(false);
            // Subscriptions, cached wildcard matches, known devices and buffered statuses all
            // describe the old client's session, so they are cleared together. Without this,
            // SubscribeAsync would skip topics it believes are already subscribed.
            ResponseInterData.Clear();
            FullTopicToWildcardTopicMapping.Clear();
            Devices.Clear();
            MqttStateObject.Instance.BufferedStatusMsgModule.Value.ClearAll();

            // Replaces the helper so a new session starts without state left over from the
            // previous one.
            NewDeviceHelper?.Dispose();
            NewDeviceHelper = BuildNewDeviceHelper();
        }

        /// <summary>
        /// Passes acknowledgements and connection changes to NewDeviceHelper before the base
        /// handler runs, and ignores every other event type here.
        /// </summary>
        public override Task<bool> HandleMessageAsync(TransactionEngineConnectionEvent data, IListenerManager sender)
        {
            if (data.EventType == TransactionEngineConnectionEventType.AckReceived)
            {
                NewDeviceHelper?.OnAckReceived(data.AckId);
            }
            else if (data.EventType == TransactionEngineConnectionEventType.Change)
            {
                NewDeviceHelper?.OnTransactionEngineConnectionChange();
            }

            return base.HandleMessageAsync(data, sender);
        }

        /// <summary>
        /// An Mqtt connection is kept locally as the concrete MqttConnection; every other type goes
        /// to the base class. The cast throws if an Mqtt-typed connection is not an MqttConnection.
        /// </summary>
        public override void AddConnection(IConnection connection, ConnectionType type = ConnectionType.Default)
        {
            switch (type)
            {
                case ConnectionType.Mqtt:
                    MqttConnection = (MqttConnection)connection;
                    break;
                default:
                    base.AddConnection(connection, type);
                    break;
            }
        }

        /// <summary>
        /// Mirrors AddConnection: only the Mqtt type is answered locally.
        /// </summary>
        public override IConnection GetConnection(ConnectionType type = ConnectionType.Default)
        {
            if (type == ConnectionType.Mqtt)
            {
                return MqttConnection;
            }

            return base.GetConnection(type);
        }

        /// <summary>
        /// Clearing the Mqtt connection leaves MqttConnection null, and later MQTT operations in
        /// this class dereference it.
        /// </summary>
        public override void RemoveConnection(ConnectionType type = ConnectionType.Default)
        {
            switch (type)
            {
                case ConnectionType.Mqtt:
                    MqttConnection = null;
                    break;
                default:
                    base.RemoveConnection(type);
                    break;
            }
        }

        /// <summary>
        /// UTF-8 bytes of the exact text "Id": "TSCPrinterState", with one space after the colon. A
        /// payload that spaces it differently does not match.
        /// </summary>
        private readonly byte[] TSCMsgIdentifier = Encoding.UTF8.GetBytes("\"Id\": \"TSCPrinterState\"");

        /// <summary>
        /// A byte search avoids decoding every payload. Only matching payloads are decoded into a
        /// string, so RemoveDuplicateKey can rewrite them before parsing.
        /// </summary>
        private bool IsMessageFromTSCPrinterState(ReadOnlySpan<byte> data, out string msgString)
        {
            if (data.SequenceContains(TSCMsgIdentifier))
            {
                msgString = Encoding.UTF8.GetString(data);
                return true;
            }

            msgString = null;
            return false;
        }
        /// <summary>
        /// working around the limitation of .Net JSON serializer. In 'Printer_Cutter_Counter' resource 
        /// of TSC Alpha 3R 30, 'Printer_Status' is mistakenly repeated twice, causing serializer to throw exception
        /// </summary>
        public string RemoveDuplicateKey(string jsonString)
        {
            // Find the key "Printer_Cutter_Counter"
            int keyIndex = jsonString.IndexOf("\"Printer_Cutter_Counter\"");
            // The offset 24 is the length of the quoted key "Printer_Cutter_Counter", so both
            // searches start just after its first occurrence. The text is rewritten only when the
            // quoted key appears again later and a double quote follows the first key.
            if (keyIndex != -1)
            {
                // Find the first occurrence of '"' start from 24 characters after "Printer"
                int firstDoubleQuoteIndex = jsonString.IndexOf('\"', keyIndex + 24);
                if (jsonString.IndexOf("\"Printer_Cutter_Counter\"", keyIndex + 24) != -1 && firstDoubleQuoteIndex != -1)
                {
                    // return a uncorrupt json string
                    var jsonStr = new StringBuilder(jsonString, 0, keyIndex, jsonString.Length);
                    // The builder already holds everything before the first key. This appends from
                    // the first double quote after that key, so the first key and the text up to
                    // that quote are dropped, and the appended count stops one character before
                    // the end of the input.
                    jsonStr.Append(jsonString, firstDoubleQuoteIndex, jsonString.Length - (firstDoubleQuoteIndex + 1));
                    return jsonStr.ToString();
                }
            }
            // Input without the key, or without a second occurrence of it, is returned unchanged.
            return jsonString;
        }

        #region Override base MessageHandler methods

        /// <summary>
        /// Only the message ID "RemoteControlRequest" is handled here; every other adapter action
        /// goes to the base implementation.
        /// </summary>
        protected override async Task<InputNG> ProcessProtocolAdapterActionAsync(InputNG msg)
        {
            return msg.MessageId == "RemoteControlRequest"
                ? await ProcessRemoteControlRequestAsync(msg).ConfigureAwait(false)
                : await base.ProcessProtocolAdapterActionAsync(msg).ConfigureAwait(false);
        }

        /// <summary>
        /// Deserializes the resource into an HTTP request, runs it through RemoteControlHandler,
        /// and wraps the serialized response in a "RemoteControlResponse" message.
        /// </summary>
        private async Task<InputNG> ProcessRemoteControlRequestAsync(InputNG msg)
        {
            var request = msg.Resource?.Deserialize<RemoteHttpRequestMessage>(JsonSerializerOptions);
            // Covers both a missing resource and a resource that deserializes to null.
            if (request == null)
            {
                return Error("Invalid RemoteControlRequest message input");
            }

            try
            {
                var response = await RemoteControlHandler.ExecuteRemoteHttpRequestAsync(request).ConfigureAwait(false);
                return new InputNG("RemoteControlResponse")
                {
                    Resource = JsonSerializer.SerializeToNode(response, JsonSerializerOptions)
                };
            }
            catch (Exception ex)
            {
                // Any exception from executing the request becomes an error message carrying only
                // the exception text.
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// Adds the MQTT connection's health entry under its component ID, overwriting any earlier
        /// entry with the same ID.
        /// </summary>
        protected override async Task<ConcurrentDictionary<string, HealthCheckState>> FinalizeBuildingHealthCheckStateAsync(ConcurrentDictionary<string, HealthCheckState> state)
        {
            HealthCheckState mqttConnectionHeathState = MqttConnection.GetHealthState();
            state[mqttConnectionHeathState.ComponentId] = mqttConnectionHeathState;
            return state;
        }

        protected override BaseClusterSettingsNG GetClusterSettingsFromClusterRoleChangeMessage(InputNG msg)
        {
            return SettingsParsingUtilities.ParseClusterSettings<MqttClusterSettings>(msg);
        }

        /// <summary>
        /// The switch is on the role being left. Leaving the worker role takes on auto-alert and
        /// retained subscriptions, which only a non-worker holds. Leaving the boss role releases
        /// retained and alert subscriptions and forgets known devices. Any other previous role is
        /// rejected, and the log names the new role.
        /// </summary>
        protected override async Task<bool> TryChangeClusterRoleAsync(BaseClusterSettingsNG newClusterSettings, ClusterPaRole previousRole)
        {
            try
            {
                switch (previousRole)
                {
                    case ClusterPaRole.ClusterWorker:
                        // Alerts are subscribed before retained topics. Both helpers return early
                        // when no settings are registered.
                        await SubscribeToAllAutoAlertsAsync().ConfigureAwait(false);
                        await SubscribeToAllRetainedMessagesAsync().ConfigureAwait(false);
                        break;

                    case ClusterPaRole.ClusterBoss:
                        await UnsubscribeFromAllRetainedMessagesAsync().ConfigureAwait(false);
                        await UnsubscribeFromAllAlertsAsync().ConfigureAwait(false);
                        // Devices are cleared because the boss-only alert subscriptions that
                        // tracked them have just been removed.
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

        /// <summary>
        /// Unsubscribes only device-specific topics of the removed devices, one batch per
        /// connection type. It reports success even when settings are missing or no topic matched.
        /// </summary>
        protected override async Task<InputNG> ProcessAssignedDeviceChangeAsync(ClusterAssignedDeviceInfoMessage assignedDeviceInfo)
        {
            MqttSettings mqttSettings = MqttStateObject.Instance.GetSettings();
            if (assignedDeviceInfo.DevicesToRemove?.Count > 0 && mqttSettings != null)
            {
                // Grouping lets each UnsubscribeAsync call target the client that owns those
                // topics.
                Dictionary<MqttConnectionType, string[]> subscribedTopicsForDevice = GetSubscribedTopicsForDevices(assignedDeviceInfo.DevicesToRemove);
                foreach (KeyValuePair<MqttConnectionType, string[]> topicsForConnectionType in subscribedTopicsForDevice)
                {
                    await UnsubscribeAsync(topicsForConnectionType.Value, topicsForConnectionType.Key).ConfigureAwait(false);
                }
            }
            return Success("Successfully unsubscribed from device topics");
        }

        /// <summary>
        /// Only the first registered settings item is used, because the adapter keeps a single
        /// settings object.
        /// </summary>
        protected override object GetRegistrationSettingsFromInitializeMessage(InitializeProtocolMessage initializeMsg, InputNG msg)
        {
            if (initializeMsg == null)
            {
                return null;
            }

            List<MqttSettings> settingsList = initializeMsg.GetAndDeserializeListOfSerializedItemsAs<MqttSettings>(InitializeProtocolMessage.RegisterAPISettingsKey);
            return settingsList?.FirstOrDefault();
        }

        protected override BaseClusterSettingsNG GetClusterSettingsFromInitializeMessage(InitializeProtocolMessage initializeMsg, InputNG msg)
        {
            return initializeMsg.GetItemAs<MqttClusterSettings>("ClusterSettings");
        }

        /// <summary>
        /// Stores the settings and rate limits for the instance, then rebuilds the client under the
        /// lock. A client that cannot be created marks the format as invalid. A client that is
        /// created but cannot connect still counts as valid, and its address is reported as
        /// unreachable.
        /// </summary>
        protected override async Task<AddInstanceCredentialsResult> ValidateAndAddInstanceCredentialsDuringInitializationAsync(
            InputNG msg,
            MqttApi apiDefinitions,
            object registrationSettings)
        {
            var result = new AddInstanceCredentialsResult();
            var registerApiSettings = (MqttSettings)registrationSettings;
            if (registerApiSettings == null)
            {
                result.NoInstancesToRegister = true;
                return result;
            }

            // The client ID always comes from the component ID, whatever the incoming settings
            // contain.
            registerApiSettings.ClientId = MqttStateObject.Instance.ComponentId;
            registerApiSettings.TenantId = GetTenantIdOrEmpty(registerApiSettings);

            // State and rate limiting are updated before the lock is taken, so they change even
            // when client creation fails afterwards.
            MqttStateObject.Instance.AddOrUpdateSettings(msg.ApiId, registerApiSettings.ApiIpAddress, registerApiSettings);
            MqttStateObject.Instance.RateLimitingModule.OnApiInstanceRegister(msg.ApiId, registerApiSettings.ApiIpAddress, apiDefinitions.RateLimitingOptions);
            await _mqttConnectDisconnectLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // Any existing client is torn down with the non-locking variant, because this code
                // already holds the semaphore.
                if (MqttConnection.HasExistingClient)
                {
                    await DisconnectAndClearAllClientInfoInternalAsync().ConfigureAwait(false);
                }

                if (!MqttConnection.CreateClient(registerApiSettings))
                {
                    Log.Error("Failed to create MQTT client from API instance settings");
                    result.InstancesHaveValidFormat = false;
                    return result;
                }

                result.InstancesHaveValidFormat = true;
                // A connect failure does not end initialization; the warning notes that
                // reconnection will be attempted.
                if (!await MqttConnection.ConnectClientAsync(true))
                {
                    Log.Warn("Failed to connect to existing MQTT client during initialization, will attempt to reconnect");
                    result.UnreachableApiInstanceAddresses = [registerApiSettings.ApiIpAddress];
                }

                Log.Debug($"Generic MQTT PA initialization success for API definition {apiDefinitions.Id}");
                return result;
            }
            finally
            {
                _mqttConnectDisconnectLock.Release();
            }
        }

        /// <summary>
        /// Removes the legacy tenant flag once, builds the notification lookup tables for every
        /// subscribe definition, and applies registration definitions when a client already exists.
        /// </summary>
        protected override async Task FinalizeInitializingProtocolAsync(InputNG msg, MqttApi apiDefinitions, object registrationSettings, BaseClusterSettingsNG clusterSettings)
        {
            if (MqttStateObject.Instance.UseTenantIdLegacy != null)
            {
                Log.Info("Removing legacy tenant ID flag from app settings");
                GlobalConfigHelper.Instance.DeleteConfigValue("useConnectTenantId");
                MqttStateObject.Instance.UseTenantIdLegacy = null;
            }

            // Each subscribe definition needs its tag-path list and tag map filled before incoming
            // messages for it can be matched to a notify definition.
            foreach (MessageDefinition definition in apiDefinitions.MessageDefinitionsById.Values)
            {
                if (definition is SubscribeDefinition subscribeDef)
                {
                    InitializeSubscribeDefinitionMappings(subscribeDef, apiDefinitions);
                }
            }

            if (MqttConnection.HasExistingClient && registrationSettings != null)
            {
                // If connection to MQTT broker was established in AddApiInstanceCredentials (eg. MQTT PA was already registered in another role and we are swapping cluster roles)
                // then the message definitions for the API being initialized haven't been applied yet, so apply them here.
                await ApplyRegistrationDefsOnlyForRegisteredApiDefsAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Fills the subscribe definition's list of tag paths and its tag-to-notify map, which
        /// GetNotificationDefinition uses when a subscription has several possible notifications.
        /// IDs that are missing or that are not notify definitions are skipped with a warning.
        /// </summary>
        private static void InitializeSubscribeDefinitionMappings(SubscribeDefinition subscribeDef, MqttApi apiDefinitions)
        {
            foreach (string notifyDefinitionId in subscribeDef.Notifications)
            {
                if (!apiDefinitions.MessageDefinitionsById.TryGetValue(notifyDefinitionId, out MessageDefinition definition)
                    || definition is not NotifyDefinition notifyDef)
                {
                    Log.Warn($"Unable to find notify definition {notifyDefinitionId} for subscribe definition {subscribeDef.Name}");
                    continue;
                }

                subscribeDef.AllNotifyDefinitionMessageTagPaths.Add(notifyDef.MessageTagPath);
                // Indexer assignment means a later notify definition with the same tag replaces an
                // earlier one.
                subscribeDef.MessageTagsToNotifyDefinitions[notifyDef.MessageTag] = notifyDef;
            }
        }

        /// <summary>
        /// Reads the "Settings" node of the registration message and deserializes it with the
        /// handler's shared serializer options.
        /// </summary>
        protected override SettingsNG GetRegistrationSettingsFromRegistrationMessage(InputNG msg, MqttApi apiDefinitions)
        {
            return msg.GetValue<JsonNode>("Settings")
                .Deserialize<MqttSettings>(JsonSerializerOptions);
        }

        /// <summary>
        /// Drops all earlier settings, rejects loopback addresses when the adapter is clustered,
        /// sets the client and tenant IDs, and then replaces the client under the lock. The result
        /// is true only if the client is both created and connected.
        /// </summary>
        protected override async Task<bool> ValidateRegistrationAsync(InputNG msg, MqttApi apiDefinitions, SettingsNG registrationSettings)
        {
            if (MqttStateObject.Instance.GetSettings() != null)
            {
                Log.Debug("Removing all previous MQTT settings from state on new registration");
                MqttStateObject.Instance.ApiSettingsDictionary.Clear();
            }

            MqttSettings settings = (MqttSettings)registrationSettings;

            // In a cluster, any address that URIHelper.IsLoopback accepts is refused. A blank
            // address skips this check.
            if (MqttStateObject.Instance.IsPartOfCluster && !string.IsNullOrWhiteSpace(settings.ApiIpAddress) && URIHelper.IsLoopback(settings.ApiIpAddress))
            {
                Log.Error("An MQTT server registered with a loopback address (localhost or 127.0.0.1) is not supported for protocol adapter clustering. " +
                    "Please use the fully qualified domain name (FQDN) when registering the server in DRATAVO Connect.");
                return false;
            }

            settings.ClientId = MqttStateObject.Instance.ComponentId;
            settings.TenantId = GetTenantIdOrEmpty(settings);

            await _mqttConnectDisconnectLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (MqttConnection.HasExistingClient)
                {
                    // We only keep track of 1 settings object, so implicitly treat each registration like a new registration that overwrites existing settings and credentials
                    await DisconnectAndClearAllClientInfoInternalAsync().ConfigureAwait(false);
                }

                // The connect attempt runs only after successful creation, so a creation failure
                // returns false without trying to connect.
                bool configured = MqttConnection.CreateClient(settings);
                if (configured)
                {
                    configured = await MqttConnection.ConnectClientAsync(false).ConfigureAwait(false);
                }

                return configured;
            }
            finally
            {
                _mqttConnectDisconnectLock.Release();
            }
        }

        /// <summary>
        /// Removes the previous instance's settings from every API definition, then stores the new
        /// settings under every known API definition, not only the one named in the message.
        /// </summary>
        protected override void AddRegistrationCredentialsToStateObject(InputNG msg, MqttApi apiDefinitions, SettingsNG registrationSettings)
        {
            MqttSettings previousSettings = MqttStateObject.Instance.GetSettings();
            if (previousSettings != null)
            {
                RemoveMqttSettings(MqttStateObject.Instance.GetAllApiDefinitions(), previousSettings.ApiIpAddress);
            }

            foreach (MqttApi apiDef in MqttStateObject.Instance.GetAllApiDefinitions())
            {
                base.AddRegistrationCredentialsToStateObject(msg, apiDef, registrationSettings);
            }
        }

        /// <summary>
        /// Serializes the settings into the response, schedules registration definitions to be
        /// applied WaitTimeBeforeApplyingRegistrationDefsMs later (3000 ms), and announces the
        /// registration for the other API definitions.
        /// </summary>
        protected override InputNG FinalizeCreatingRegistrationResponse(InputNG msg, MqttApi apiDefinitions, SettingsNG registrationSettings, InputNG rmsg)
        {
            MqttSettings settings = (MqttSettings)registrationSettings;

            // Return the regular settings without the client ID and generated settings in the response.
            rmsg.Resource = JsonSerializer.SerializeToNode(settings, JsonSerializerOptions);

            Log.Debug($"Applying registration definitions after {WaitTimeBeforeApplyingRegistrationDefsMs}ms");
            ResetApplyRegistrationDefsTimer();
            // The timer is freshly created just above, so this handler is the only one attached to
            // it, and only the latest registration's settings are applied.
            ApplyRegistrationDefsTimer.Elapsed += (_, _) => { OnApplyRegistrationDefsTimerElapsedAsync(settings); };
            ApplyRegistrationDefsTimer.Start();

            // The API being registered receives the response itself; every other known API
            // definition gets an API-registered message carrying the same serialized settings.
            SendApiRegisteredAlertsForRemainingApiDefinitions(apiDefinitions, settings, rmsg.Resource);

            return rmsg;
        }

        /// <summary>
        /// Runs on the timer's thread as an async void handler. If applying the definitions fails,
        /// the client is torn down through the locking teardown.
        /// </summary>
        private async void OnApplyRegistrationDefsTimerElapsedAsync(MqttSettings settings)
        {
            Log.Debug("Applying registration definitions after timer event");

            if (!await ApplyRegistrationDefsForAllApiDefsAsync(settings).ConfigureAwait(false))
            {
                Log.Error("Failed to apply registration definitions after sending registration response, closing client connection");
                await DisconnectAndClearAllClientInfoAsync().ConfigureAwait(false);
            }

            Log.Info("Successfully applied registration definitions");
        }

        /// <summary>
        /// Sends an API-registered message for each known API definition except the one being
        /// registered, using the registration's address and serialized settings.
        /// </summary>
        private void SendApiRegisteredAlertsForRemainingApiDefinitions(MqttApi apiDefinitionBeingRegistered, MqttSettings settings, JsonNode settingsSerialized)
        {
            IEnumerable<MqttApi> apiDefinitionsRemotelyRegistered = MqttStateObject.Instance.GetAllApiDefinitions()
                .Where(mqttApiDef => mqttApiDef.Id != apiDefinitionBeingRegistered.Id);

            foreach (MqttApi apiDef in apiDefinitionsRemotelyRegistered)
            {
                SendApiRegisteredMessageToTE(apiDef.Id, settings.ApiIpAddress, settingsSerialized);
            }
        }

        /// <summary>
        /// Stops and disposes the old timer before creating a single-shot one (AutoReset false), so
        /// a queued application from an earlier registration never runs.
        /// </summary>
        private void ResetApplyRegistrationDefsTimer()
        {
            ApplyRegistrationDefsTimer?.Stop();
            ApplyRegistrationDefsTimer?.Dispose();

            // 'ApplyRegistrationDefsTimer' is re-initialized each time so that a pending application of registration
            // definitions from a previous registration is discarded.
            ApplyRegistrationDefsTimer = new Timer { AutoReset = false, Interval = WaitTimeBeforeApplyingRegistrationDefsMs };
        }

        /// <summary>
        /// Subscribes/publishes so that the protocol is fully registered. This will only apply protocol definitions for API instances that have registered with this protocol instance (ie. have settings challenge for the API)
        /// </summary>
        public async Task<bool> ApplyRegistrationDefsOnlyForRegisteredApiDefsAsync()
        {
            try
            {
                bool success = true;
                foreach (KeyValuePair<(string apiId, string apiInstanceId), SettingsNG> kvp in MqttStateObject.Instance.ApiSettingsDictionary)
                {
                    (string apiId, _) = kvp.Key;
                    if (kvp.Value is not MqttSettings settings)
                    {
                        Log.Error($"Registered settings for API ID {apiId} are not valid MQTT settings");
                        continue;
                    }

                    MqttApi apiDefinitions = MqttStateObject.Instance.GetApiDefinitions(apiId);
                    if (apiDefinitions == null)
                    {
                        Log.Error($"Failed to get API definitions with ID {apiId}");
                        continue;
                    }

                    // The result is combined with &=, so one failure makes the overall result
                    // false while later APIs are still processed; for example, with three entries
                    // where the second fails, the third is still applied and false is returned.
                    success &= await ApplyRegistrationDefsAsync(settings, apiDefinitions).ConfigureAwait(false);
                }

                return success;
            }
            catch (Exception e)
            {
                Log.Error("Exception when applying registration definitions", e);
                return false;
            }
        }

        /// <summary>
        /// Subscribes/publishes so that the protocol is fully registered. Unlike <see cref="ApplyRegistrationDefsOnlyForRegisteredApiDefsAsync"/>, this will apply the definitions for all known API definitions.
        /// </summary>
        public async Task<bool> ApplyRegistrationDefsForAllApiDefsAsync(MqttSettings settings)
        {
            try
            {
                if (settings == null)
                {
                    Log.Error("Unable to apply registration definitions: Settings object is not found");
                    return false;
                }

                bool success = true;
                IEnumerable<MqttApi> apis = MqttStateObject.Instance.GetAllApiDefinitions();
                foreach (MqttApi apiDef in apis)
                {
                    success &= await ApplyRegistrationDefsAsync(settings, apiDef).ConfigureAwait(false);
                }

                return success;
            }
            catch (Exception ex)
            {
                Log.Error("Exception when applying registration definitions", ex);
                return false;
            }
        }

        /// <summary>
        /// Subscribes to automatic topics before publishing presence. Presence is published only
        /// when subscribing did not fail, so no announcement goes out before the adapter can
        /// receive replies.
        /// </summary>
        private async Task<bool> ApplyRegistrationDefsAsync(MqttSettings settings, MqttApi defs)
        {
            try
            {
                Log.Debug($"Applying registration definitions for API ID {defs.Id}");

                // SubscribeToAutoTopicsAsync returns true on every path shown, so this step fails
                // only through an exception, which the catch below turns into false.
                if (!await SubscribeToAutoTopicsAsync(settings, defs).ConfigureAwait(false))
                {
                    Log.Error("PA can't subscribe to default topics.");
                    return false;
                }

                if (!await PublishClientConnectedAsync(settings, defs).ConfigureAwait(false))
                {
                    Log.Error("PA can't publish its presence.");
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Warn($"Exception when applying registration definitions for API definition {defs.Id}: {e.Message}. " +
                    $"If this happened during protocol initialization, the initialization of a new protocol will apply the definitions for {defs.Id}");
                return false;
            }
        }

        /// <summary>
        /// Removes this instance's settings from every other API definition, then tears down the
        /// client and all subscription state.
        /// </summary>
        protected override async Task FinalizeUnregistrationAsync(InputNG msg, MqttApi apiDefinitions, SettingsNG removedSettings)
        {
            RemoveMqttSettings(MqttStateObject.Instance.GetAllApiDefinitions().Where(mqttApiDef => mqttApiDef.Id != apiDefinitions.Id), msg.ApiInstanceId);
            await DisconnectAndClearAllClientInfoAsync().ConfigureAwait(false);
        }

        private static void RemoveMqttSettings(IEnumerable<MqttApi> apiDefinitions, string apiInstanceId)
        {
            RemoveMqttSettings(apiDefinitions.Select(apiDef => apiDef.Id), apiInstanceId);
        }

        /// <summary>
        /// The rate limiter is notified for every API ID, even when no settings were stored for
        /// that instance.
        /// </summary>
        private static void RemoveMqttSettings(IEnumerable<string> apiIds, string apiInstanceId)
        {
            foreach (string apiId in apiIds)
            {
                bool removed = MqttStateObject.Instance.TryRemoveApiSettings(apiId, apiInstanceId, out _);
                MqttStateObject.Instance.RateLimitingModule.OnApiInstanceUnregister(apiId, apiInstanceId);
                if (removed)
                {
                    Log.Debug($"API instance {apiId}:{apiInstanceId} removed");
                }
            }
        }

        /// <summary>
        /// Devices are learned from device-list notifications, so discovery requests only return
        /// success.
        /// </summary>
        protected override async Task<InputNG> ProcessDiscoverDevicesAsync(InputNG msg, MqttApi apiDefinitions)
        {
            return Success("All new MQTT devices are discovered automatically");
        }

        protected override async Task<InputNG> ProcessSearchNewDevicesAsync(InputNG msg, MqttApi apiDefinitions)
        {
            return Success("All new MQTT devices are discovered automatically");
        }

        /// <summary>
        /// Rejects requests without a device ID, a definition or a client. Publish and request
        /// definitions first subscribe to any linked response topics, then publish and return null,
        /// because the reply arrives later as a notification. Subscribe definitions return the
        /// subscription result, and any other type is an error.
        /// </summary>
        protected override async Task<InputNG> ProcessDeviceActionAsync(InputNG msg, MqttApi apiDefinitions, MessageDefinition messageDefinition)
        {
            if (string.IsNullOrEmpty(msg.DeviceId) || messageDefinition == null)
            {
                return Error("Unknown message " + msg.MessageId);
            }

            if (!MqttConnection.HasExistingClient)
            {
                return Error("Unable to execute device action: MQTT client is disconnected");
            }

            MqttSettings setting = MqttStateObject.Instance.GetSettings();

            // MqttData for message parsing: input message values, settings, and state
            List<BaseParserObject> objList = [msg, setting, MqttStateObject.Instance];

            InputNG rmsg = null;
            switch (messageDefinition.MessageType)
            {
                case MessageType.Publish:
                case MessageType.Request:
                    var publishDef = messageDefinition as PublishDefinition;
                    if (publishDef == null)
                    {
                        return Error("No message processing definition for message " + msg.MessageId + " found");
                    }

                    // Subscribing before publishing means a fast device reply has a matching entry
                    // in ResponseInterData and is not dropped as an unknown topic.
                    if (!await TrySubscribeForDeviceSuccessAndErrorDefinitionsAsync(msg, apiDefinitions, publishDef, objList, setting).ConfigureAwait(false))
                    {
                        return Error("Failed to subscribe for success/error response topics for device " + msg.DeviceId + " and message " + msg.MessageId);
                    }

                    await PublishMessageAsync(publishDef, objList, setting, msg.TransactionId).ConfigureAwait(false);
                    break;

                case MessageType.Subscribe:
                    var subscribeDef = messageDefinition as SubscribeDefinition;
                    rmsg = await SubscribeToMsgAsync(msg, subscribeDef, objList, msg.DeviceId, setting).ConfigureAwait(false);
                    break;

                default:
                    return Error($"Can't process {msg}, unknown operation");
            }

            return rmsg;
        }

        /// <summary>
        /// No message definition is needed for publishing unless you need to log of add additional information for error.
        /// </summary>
        private async Task PublishAsync(string topic, IList<byte> payloadBytes, int qos, bool retain)
        {
            await MqttConnection.PublishAsync(topic, payloadBytes, qos, retain).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the topic from the definition's template, then the payload. An empty topic, an
        /// empty payload template or a payload without data all return without publishing, and the
        /// caller is not told.
        /// </summary>
        private async Task PublishMessageAsync(PublishDefinition msgDefs, List<BaseParserObject> objects, MqttSettings settings, uint requestId = 0)
        {
            string topic = MqttDataParser.GetTopic(objects, msgDefs.TopicTemplate, msgDefs.TopicParams, settings.TenantId);
            if (string.IsNullOrEmpty(topic))
            {
                Log.Error("Topic is empty");
                return;
            }

            if (!string.IsNullOrEmpty(msgDefs.PayloadTemplate))
            {
                // The payload wrapper is disposed after publishing, so its memory is released only
                // once the send has completed.
                using (BytesMemoryWrapper payloadBytes = JsonParserUtilsNG.GetPayloadBytes(objects, msgDefs.PayloadParams, msgDefs.PayloadTemplate, msgDefs.PayloadHandlingFlag))
                {
                    if (payloadBytes?.DataSegment is not null)
                    {
                        var elapsed = Stopwatch.StartNew();
                        await PublishAsync(topic, payloadBytes.DataSegment, msgDefs.QOS, msgDefs.RetainFlag).ConfigureAwait(false);
                        elapsed.Stop();

                        // Debug logging adds the measured publish time, rounded to three decimals;
                        // otherwise a shorter line is logged at info level.
                        if (Log.IsDebugEnabled)
                        {
                            Log.Debug($"Published {payloadBytes.Length} bytes to topic {topic}, request ID {requestId}, retained {msgDefs.RetainFlag}, real time taken to publish: {Math.Round(elapsed.TotalMilliseconds(), 3)}ms");
                        }
                        else
                        {
                            Log.Info($"Published {payloadBytes.Length} bytes to topic {topic}, request ID {requestId}, retained {msgDefs.RetainFlag}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requires a connected publish client and a presence definition, and publishes with only
        /// the settings and state available for topic and payload parameters.
        /// </summary>
        private async Task<bool> PublishClientConnectedAsync(MqttSettings settings, MqttApi apiDefs)
        {
            // need to be connected in order to publish presence
            if (!MqttConnection.IsClientConnected(MqttConnectionType.Publish))
            {
                Log.Warn("Unable to publish presence: Request client is disconnected");
                return false;
            }

            // MqttData for message parsing: settings, and state
            var objList = new List<BaseParserObject> { settings, MqttStateObject.Instance };

            MessageDefinition definitions = apiDefs.GetPublishMessageDef(RequestProcessingFlag.Presence);
            if (definitions == null)
            {
                Log.Error("No Register definition is found.");
                return false;
            }

            // The as-cast gives null when the presence definition is not a PublishDefinition.
            var msgDefs = definitions as PublishDefinition;
            if (!await PublishPresenceAsync(msgDefs, objList, settings).ConfigureAwait(false))
            {
                Log.Error("Failed to publish presence");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same topic and payload steps as PublishMessageAsync, but each outcome is reported as a
        /// result: true only after a completed publish, false for an empty topic, a missing payload
        /// or a publish exception.
        /// </summary>
        private async Task<bool> PublishPresenceAsync(PublishDefinition msgDefs, List<BaseParserObject> objects, MqttSettings settings)
        {
            string topic = MqttDataParser.GetTopic(objects, msgDefs.TopicTemplate, msgDefs.TopicParams, settings.TenantId);
            if (string.IsNullOrEmpty(topic))
            {
                Log.Error("Topic is empty");
                return false;
            }

            if (!string.IsNullOrEmpty(msgDefs.PayloadTemplate))
            {
                using (BytesMemoryWrapper payloadBytes = JsonParserUtilsNG.GetPayloadBytes(objects, msgDefs.PayloadParams, msgDefs.PayloadTemplate, msgDefs.PayloadHandlingFlag))
                {
                    if (payloadBytes?.DataSegment is not null)
                    {
                        try
                        {
                            await PublishAsync(topic, payloadBytes.DataSegment, msgDefs.QOS, msgDefs.RetainFlag).ConfigureAwait(false);
                            return true;
                        }
                        catch (Exception e)
                        {
                            Log.Error($"Failed to publish presence to {topic}: {e.Message}");
                            return false;
                        }
                    }
                }
            }

            Log.Error($"Unable to publish presence: Payload is empty for message definition {msgDefs.Name}");
            return false;
        }

        /// <summary>
        /// Subscriptions are keyed by topic alone, so the first definition registered for a topic
        /// wins and later ones are skipped. The handling entry is recorded before the broker
        /// subscribe is awaited, so a message that arrives at once can already be matched.
        /// </summary>
        private async Task SubscribeAsync(string apiId, SubscribeDefinition def, string topic, string deviceId)
        {
            if (ResponseInterData.ContainsKey(topic))
            {
                Log.Debug($"Already subscribed to topic {topic}");
                return;
            }

            // The definition's flags decide which client owns the subscription; see
            // GetMqttConnectionTypeForDefinition.
            MqttConnectionType connectionType = GetMqttConnectionTypeForDefinition(def);
            if (!MqttConnection.IsClientConnected(connectionType))
            {
                Log.Error($"Unable to subscribe to {topic}: {connectionType} client is disconnected");
                return;
            }

            // Retained topics, and automatic alert topics not tied to a device, are
            // client-monitoring subscriptions that only a non-worker adapter holds. Such entries
            // are stored without a device ID.
            if (def.Retained || (def.AlertsSubsctiption && def.AutoSubscribe && string.IsNullOrWhiteSpace(deviceId)))
            {
                if (IsClusterWorkerPa())
                {
                    Log.Warn($"PA cluster member is not the boss of the MQTT cluster, will not subscribe to client monitoring topics");
                    return;
                }

                ResponseInterData[topic] = new IncomingMessageHandlingInfo
                {
                    MsgDef = def,
                    ApiId = apiId,
                    ConnectionType = connectionType
                };

                // Subscribe to client monitoring
                await MqttConnection.SubscribeAsync(topic, def.QOS, connectionType).ConfigureAwait(false);
                return;
            }

            // Device-specific entries keep the device ID, so GetSubscribedTopicsForDevices can
            // find them when the device is reassigned.
            ResponseInterData[topic] = new IncomingMessageHandlingInfo
            {
                MsgDef = def,
                ApiId = apiId,
                ConnectionType = connectionType,
                DeviceId = deviceId
            };

            await MqttConnection.SubscribeAsync(topic, def.QOS, connectionType).ConfigureAwait(false);
        }

        private Task UnsubscribeAsync(string topic, MqttConnectionType connectionType)
        {
            return UnsubscribeAsync([topic], connectionType);
        }

        /// <summary>
        /// Unsubscribes at the broker first and only then forgets the handling entries. A null
        /// array is a no-op, and topics with no entry are left out of the log.
        /// </summary>
        private async Task UnsubscribeAsync(string[] topics, MqttConnectionType connectionType)
        {
            if (topics == null)
            {
                return;
            }

            await MqttConnection.UnsubscribeAsync(topics, connectionType).ConfigureAwait(false);

            // clear the incoming request handling informations
            foreach (string topic in topics)
            {
                if (ResponseInterData.TryRemove(topic, out IncomingMessageHandlingInfo info))
                {
                    Log.Info($"Successfully unsubscribed from topic {topic}, API id {info.ApiId}, msg def {info.MsgDef.Name}");
                }
            }
        }

        /// <summary>
        /// Resolves each auto-subscribe definition's topic from the settings and state, and
        /// subscribes without a device. A cluster worker skips all of them and still reports
        /// success.
        /// </summary>
        private async Task<bool> SubscribeToAutoTopicsAsync(MqttSettings settings, MqttApi apidefs)
        {
            // MqttData for message parsing: settings, and state
            var objList = new List<BaseParserObject> { settings, MqttStateObject.Instance };

            if (IsClusterWorkerPa())
            {
                Log.Debug($"Cluster protocol adapter is a cluster worker, will not subscribe for automatic topics");
                return true;
            }

            IEnumerable<SubscribeDefinition> defs = apidefs.GetSubscribeDefinitions().Where(s => s.AutoSubscribe);
            foreach (SubscribeDefinition def in defs)
            {
                string topic = MqttDataParser.GetTopic(objList, def.TopicTemplate, def.TopicParams, settings.TenantId);
                await SubscribeAsync(apidefs.Id, def, topic, null).ConfigureAwait(false);
            }

            return true;
        }

        /// <summary>
        /// Subscribes to the linked success topic, then the linked error topic. Only an explicit
        /// "Error" result fails; a null result, returned when the linked definition
        /// auto-subscribes, counts as success.
        /// </summary>
        private async Task<bool> TrySubscribeForDeviceSuccessAndErrorDefinitionsAsync(InputNG msg, MqttApi apidefs,
            PublishDefinition publishDef, List<BaseParserObject> objList, MqttSettings settings)
        {
            if (!string.IsNullOrEmpty(publishDef.LinkedSuccessSubscribeDefinition))
            {
                InputNG response = await SubscribeForCommandResponseAsync(msg, apidefs, publishDef.LinkedSuccessSubscribeDefinition, objList, settings).ConfigureAwait(false);
                if (response?.MessageId == "Error")
                {
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(publishDef.LinkedErrorSubscribeDefinition))
            {
                InputNG response = await SubscribeForCommandResponseAsync(msg, apidefs, publishDef.LinkedErrorSubscribeDefinition, objList, settings).ConfigureAwait(false);
                if (response?.MessageId == "Error")
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns an error when the name does not resolve to a subscribe definition.
        /// Auto-subscribed definitions are already active, so null is returned for them.
        /// </summary>
        private async Task<InputNG> SubscribeForCommandResponseAsync(InputNG msg, MqttApi apidefs, string subscribeDefName,
            List<BaseParserObject> objList, MqttSettings settings)
        {
            InputNG rmsg = null;
            if (!(apidefs.GetMessageDef(subscribeDefName) is SubscribeDefinition subscribeDef))
            {
                return Error("Empty subscribe definition for message " + msg.MessageId);
            }

            // If auto subscribe is true then no need to subscribe again
            if (!subscribeDef.AutoSubscribe)
            {
                rmsg = await SubscribeToMsgAsync(msg, subscribeDef, objList, msg.DeviceId, settings).ConfigureAwait(false);
            }

            return rmsg;
        }

        /// <summary>
        /// Resolves the topic from the request objects and subscribes it for the given device. An
        /// empty topic is an error.
        /// </summary>
        private async Task<InputNG> SubscribeToMsgAsync(InputNG msg, SubscribeDefinition msgDefs, List<BaseParserObject> objects,
            string deviceId, MqttSettings settings)
        {
            string topic = MqttDataParser.GetTopic(objects, msgDefs.TopicTemplate, msgDefs.TopicParams, settings.TenantId);
            if (string.IsNullOrEmpty(topic))
            {
                return Error($"Empty response subscription topic for message {msg}");
            }

            await SubscribeAsync(msg.ApiId, msgDefs, topic, deviceId).ConfigureAwait(false);
            return Success("Success");
        }

        /// <summary>
        /// Needs registered settings and a connected alert client, then subscribes the automatic
        /// alerts of every API definition. Exceptions are logged and not rethrown.
        /// </summary>
        private async Task SubscribeToAllAutoAlertsAsync()
        {
            try
            {
                Log.Debug("Subscribing to automatic alerts");
                if (MqttStateObject.Instance.GetSettings() == null)
                {
                    Log.Info("No automatic alerts to subscribe for: MQTT server has not been registered");
                    return;
                }

                if (!MqttConnection.IsClientConnected(MqttConnectionType.Alert))
                {
                    Log.Warn("Alert client disconnected when attempting to subscribe to automatic alerts, exiting");
                    return;
                }

                IEnumerable<MqttApi> apiDefinitions = MqttStateObject.Instance.GetAllApiDefinitions();
                foreach (MqttApi apiDef in apiDefinitions)
                {
                    await SubscribeToAutoAlertsAsync(apiDef.Id).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception when subscribing to all automatic alert topics", ex);
            }
        }

        /// <summary>
        /// Topic parameters resolve only against the state object; the tenant ID is passed
        /// separately from the current settings.
        /// </summary>
        private async Task SubscribeToAutoAlertsAsync(string apiId)
        {
            // MqttData for message parsing: state
            var objList = new List<BaseParserObject> { MqttStateObject.Instance };

            MqttSettings settings = MqttStateObject.Instance.GetSettings();
            MqttApi apidefs = MqttStateObject.Instance.GetApiDefinitions(apiId);

            IEnumerable<SubscribeDefinition> defs = apidefs.GetSubscribeDefinitions().Where(s => s.AlertsSubsctiption && s.AutoSubscribe);
            foreach (SubscribeDefinition def in defs)
            {
                string topic = MqttDataParser.GetTopic(objList, def.TopicTemplate, def.TopicParams, settings.TenantId);
                await SubscribeAsync(apidefs.Id, def, topic, null).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds a placeholder alert message carrying only the device ID, so topic templates can
        /// substitute it. It then subscribes every non-automatic alert definition for that device.
        /// </summary>
        private async Task SubscribeToDeviceAlertsAsync(string deviceId, string apiId)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                Log.Debug("Empty device id, subscription request is ignored.");
                return;
            }

            // MqttData for message parsing: device id input, state
            var deviceInput = new InputNG(protocolMessageId: nameof(ProtocolOperationType.Alert))
            {
                DeviceId = deviceId
            };
            var objList = new List<BaseParserObject> { deviceInput, MqttStateObject.Instance };

            MqttSettings settings = MqttStateObject.Instance.GetSettings();
            MqttApi apidefs = MqttStateObject.Instance.GetApiDefinitions(apiId);

            IEnumerable<SubscribeDefinition> defs = apidefs.GetSubscribeDefinitions().Where(s => s.AlertsSubsctiption && !s.AutoSubscribe);
            foreach (SubscribeDefinition def in defs)
            {
                string topic = MqttDataParser.GetTopic(objList, def.TopicTemplate, def.TopicParams, settings.TenantId);
                await SubscribeAsync(apidefs.Id, def, topic, deviceId).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Rechecks the alert client before each device, so a disconnect during the loop stops it
        /// instead of attempting subscriptions that would fail.
        /// </summary>
        private async Task SubscribeToAllDeviceAlertsAsync()
        {
            try
            {
                Log.Info($"Subscribing to device alerts for all {Devices.Count} devices");
                foreach (DeviceInfo device in Devices.Values)
                {
                    if (!MqttConnection.IsClientConnected(MqttConnectionType.Alert))
                    {
                        Log.Warn("Alert client disconnected when attempting to subscribe to device alerts for all devices, exiting");
                        return;
                    }
                    await SubscribeToDeviceAlertsAsync(device.DeviceId, device.ApiId).ConfigureAwait(false);
                }
                Log.Info("Finished subscribing to alerts for all devices");
            }
            catch (Exception ex)
            {
                Log.Error("Exception when subscribing to alerts for all devices", ex);
            }
        }

        /// <summary>
        /// Does nothing until settings are registered. Otherwise it subscribes the auto-subscribed
        /// retained topics of every API definition.
        /// </summary>
        private async Task SubscribeToAllRetainedMessagesAsync()
        {
            MqttSettings settings = MqttStateObject.Instance.GetSettings();
            if (settings == null)
            {
                return;
            }

            Log.Debug("Subscribing to all retained message topics");
            IEnumerable<MqttApi> apidefs = MqttStateObject.Instance.GetAllApiDefinitions();
            foreach (MqttApi apidef in apidefs)
            {
                await SubscribeToRetainedMessagesAsync(settings, apidef).ConfigureAwait(false);
            }

            Log.Info("Finished subscribing to all retained message topics");
        }

        /// <summary>
        /// Only definitions that are subscribe definitions, auto-subscribed and retained are
        /// included. Exceptions are logged per API, so one failing API does not stop the others.
        /// </summary>
        private async Task SubscribeToRetainedMessagesAsync(MqttSettings settings, MqttApi apidefs)
        {
            // MqttData for message parsing: settings, and state
            var objList = new List<BaseParserObject> { settings, MqttStateObject.Instance };

            try
            {
                foreach (MessageDefinition messageDefinition in apidefs.MessageDefinitionsById.Values)
                {
                    if (messageDefinition.MessageType == MessageType.Subscribe &&
                        messageDefinition is SubscribeDefinition def && def.AutoSubscribe && def.Retained)
                    {
                        string topic = MqttDataParser.GetTopic(objList, def.TopicTemplate, def.TopicParams, settings.TenantId);
                        await SubscribeAsync(apidefs.Id, def, topic, null).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception when unsubscribing from retained message topics", ex);
            }
        }

        /// <summary>
        /// Unsubscribes every topic recorded for the request client.
        /// </summary>
        private async Task UnsubscribeFromAllDeviceResponsesAsync()
        {
            Log.Debug("Unsubscribing from all device responses");

            // Unsubscribe from all requests
            string[] topics = GetSubscribedTopicsByType(MqttConnectionType.Request);
            await UnsubscribeAsync(topics, MqttConnectionType.Request).ConfigureAwait(false);

            Log.Info("Finished unsubscribing from all device responses");
        }

        private async Task UnsubscribeFromAllAlertsAsync()
        {
            Log.Debug("Unsubscribing from all alert topics");

            string[] topics = GetSubscribedTopicsByType(MqttConnectionType.Alert);
            await UnsubscribeAsync(topics, MqttConnectionType.Alert).ConfigureAwait(false);

            Log.Info("Finished unsubscribing from all alert topics");
        }

        private async Task UnsubscribeFromAllRetainedMessagesAsync()
        {
            Log.Debug("Unsubscribing from all device responses");

            string[] topics = GetSubscribedTopicsByType(MqttConnectionType.RetainedMessage);
            await UnsubscribeAsync(topics, MqttConnectionType.RetainedMessage).ConfigureAwait(false);

            Log.Info("Finished unsubscribing from all retained message topics");
        }

        /// <summary>
        /// Snapshot of the table's topic keys for one connection type, taken before any unsubscribe
        /// changes the dictionary.
        /// </summary>
        private string[] GetSubscribedTopicsByType(MqttConnectionType connectionType)
        {
            return ResponseInterData.Where(kvp => kvp.Value.ConnectionType == connectionType).Select(kvp => kvp.Key).ToArray();
        }

        /// <summary>
        /// Example: with device-specific entries t1 (Alert, device d1), t2 (Request, d1) and t3
        /// (Alert, d2), removing d1 gives {Alert: [t1], Request: [t2]}. Entries without a device ID
        /// are never included.
        /// </summary>
        private Dictionary<MqttConnectionType, string[]> GetSubscribedTopicsForDevices(ICollection<string> devices)
        {
            return ResponseInterData
                .Where(kvp => !string.IsNullOrWhiteSpace(kvp.Value.DeviceId) && devices.Contains(kvp.Value.DeviceId))
                .GroupBy(kvp => kvp.Value.ConnectionType)
                .ToDictionary(g => g.Key, g => g.Select(kvp => kvp.Key).ToArray());
        }

        /// <summary>
        /// Retained takes precedence over alerts: a definition flagged both retained and alert maps
        /// to RetainedMessage. A non-retained, non-alert definition maps to Request.
        /// </summary>
        private static MqttConnectionType GetMqttConnectionTypeForDefinition(SubscribeDefinition subscribeDef)
        {
            if (subscribeDef.Retained)
            {
                return MqttConnectionType.RetainedMessage;
            }

            if (!subscribeDef.AlertsSubsctiption)
            {
                return MqttConnectionType.Request;
            }

            return MqttConnectionType.Alert;
        }

        /// <summary>
        /// True only for a clustered adapter whose current role is worker; a standalone adapter is
        /// never a worker.
        /// </summary>
        private static bool IsClusterWorkerPa()
        {
            return MqttStateObject.Instance.IsPartOfCluster && MqttStateObject.Instance.ClusterSettings.ClusterRole == ClusterPaRole.ClusterWorker;
        }

        private static bool IsClusterBossPa()
        {
            return MqttStateObject.Instance.IsPartOfCluster && MqttStateObject.Instance.ClusterSettings.ClusterRole == ClusterPaRole.ClusterBoss;
        }

        /// <summary>
        /// Example: with UseTenantId off the result is an empty string. With it on and a fallback
        /// ID "t-1" set, "t-1" is used. With it on and a blank fallback, the state's TenantId is
        /// used.
        /// </summary>
        private static string GetTenantIdOrEmpty(MqttSettings settings)
        {
            if (!settings.UseTenantId)
            {
                return string.Empty;
            }

            string fallbackTenantId = MqttStateObject.Instance.FallbackTenantId;
            if (string.IsNullOrWhiteSpace(fallbackTenantId))
            {
                return MqttStateObject.Instance.TenantId;
            }

            return fallbackTenantId;
        }

        #endregion

        /// <summary>
        /// Each reader is bound to one channel and stops when MainHandlerCts is cancelled. Readers
        /// on the same channel compete for messages.
        /// </summary>
        private void StartQueueProcessingTasks()
        {
            Log.Info($"Starting {NumIncomingMessageProcessingTasks} incoming message queue processing tasks and {NumRetainedMessageProcessingTasks} retained message queue processing tasks");

            // Start incoming message processing tasks
            for (int i = 0; i < NumIncomingMessageProcessingTasks; i++)
            {
                Task task = Task.Run(async () => await ProcessInQueueAsync(IncomingMessageChannel, MainHandlerCts.Token).ConfigureAwait(false));

                QueueTasks.Add(task);
            }

            // Start retained message processing tasks
            for (int i = 0; i < NumRetainedMessageProcessingTasks; i++)
            {
                Task task = Task.Run(async () => await ProcessInQueueAsync(RetainedMessageChannel, MainHandlerCts.Token).ConfigureAwait(false));

                QueueTasks.Add(task);
            }
        }

        /// <summary>
        /// Reads one message at a time and handles it fully before reading the next. Cancellation
        /// and disposal end the loop, while a NotSupportedException is logged and the loop
        /// continues.
        /// </summary>
        private async Task ProcessInQueueAsync(ChannelReader<MqttResponseData> queue, CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    MqttResponseData data = await queue.ReadAsync(ct).ConfigureAwait(false);
                    await HandleReceivedMqttMessageAsync(data.Message, data.Topic).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // exiting loop on purpose.
                    break;
                }
                catch (ObjectDisposedException)
                {
                    // dispose when stop.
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
        /// Only enqueues the message on the channel chosen by its retained flag. Processing happens
        /// later on a reader task, so true means queued, not handled.
        /// </summary>
        public async Task<bool> HandleMessageAsync(MqttResponseData data, IListenerManager sender)
        {
            Channel<MqttResponseData> queue = GetMessageQueue(data.IsRetainedMessage);
            await queue.Writer.WriteAsync(data, MainHandlerCts.Token).ConfigureAwait(false);

            Log.Info($"Received topic: {data.Topic}, number of message bytes: {data.Message.Length}, queue size ({(data.IsRetainedMessage ? "retained" : "incoming")}): {queue.Reader.Count}");

            return true;
        }

        /// <summary>
        /// Flow: look up the subscription for the topic, slice and parse the JSON, pick a notify
        /// definition and apply alert filtering, then parse it into an output message. Parse and
        /// handling exceptions become error messages. Any output is checked for expiry before it is
        /// forwarded.
        /// </summary>
        private async Task HandleReceivedMqttMessageAsync(byte[] msg, string topic)
        {
            InputNG outputMsg = null;
            string apiId = string.Empty;
            PAtoMSMessageMetrics paToMsMessageMetrics = new PAtoMSMessageMetrics();
            // Metrics start before any work is done, so the recorded time covers lookup and
            // parsing.
            paToMsMessageMetrics.SignalResponseOrAlertMessageProcessingStart();
            try
            {
                if (msg == null)
                {
                    Log.Error("Empty payload or topic in a received message");
                    return;
                }

                Log.Debug($"Processing received message on topic {topic} with length {msg.Length} bytes");

                // check the topic and json path
                if (!TryGetMessageHandlingInfo(topic, out IncomingMessageHandlingInfo info))
                {
                    Log.Error($"Message definition for messages from topic {topic} not found.");
                    return;
                }

                // The API ID is captured early so that error messages produced later still carry
                // it.
                apiId = info.ApiId;

                (int idx, int length) = JsonSerializerUtilities.FindValidJsonIndex(msg);
                JsonNode json;
                // Payloads with the TSC identifier are decoded and passed through
                // RemoveDuplicateKey before parsing; all others are parsed straight from the byte
                // span.
                if (IsMessageFromTSCPrinterState(msg.AsSpan(idx, length), out string msgString))
                {
                    json = JsonNode.Parse(RemoveDuplicateKey(msgString));
                }
                else
                {
                    json = JsonNode.Parse(msg.AsSpan(idx, length));
                }

                // A filtered alert stops processing even though a definition was found.
                NotifyDefinition def = GetNotificationDefinition(info, json, out bool filterOutAlert);
                if (filterOutAlert)
                {
                    // this is a valid alert but we are configured to not forward it
                    Log.Debug($"Message received on topic {topic} has been filtered out");
                    return;
                }

                if (def != null)
                {
                    // MqttData for message parsing: alert object, settings from registration, buffered statuses
                    var alertObject = new InputNG(nameof(ProtocolOperationType.Alert));
                    // The empty alert object is filled by the parser and read back later by
                    // PrepareMessageAsync and GetMessageFromNotification. The settings may be null
                    // if none are registered.
                    var objects = new List<BaseParserObject> { alertObject, MqttStateObject.Instance.GetSettings() };
                    if (MqttApiDefinitionsUsingBufferedStatusMessages.Contains(apiId))
                    {
                        objects.Add(new AgentAndLinkedDeviceInfo());
                    }

                    // Parsing also reports any devices listed in the message, which the
                    // device-list processing path consumes.
                    PayloadParser.ResponseState logs = MqttDataParser.Parse(json, def, objects, out List<DiscoveredDevice> newDevices);
                    outputMsg = logs.IsError
                        ? Error(logs.ErrorMsg)
                        : await PrepareMessageAsync(topic, apiId, def, logs, newDevices, objects, paToMsMessageMetrics).ConfigureAwait(false);
                }
                else if (Log.IsDebugEnabled)
                {
                    Log.Debug($"No interpretation is found for the message {Encoding.UTF8.GetString(msg)}");
                }
            }
            catch (JsonException ex)
            {
                outputMsg = Error("Invalid json in response message:", ex);
            }
            catch (Exception ex)
            {
                // Exceptions raised by System.Text.Json that are not JsonException are still
                // reported as JSON parsing failures.
                if (!string.IsNullOrEmpty(ex.Source) && ex.Source == "System.Text.Json")
                {
                    outputMsg = Error("Exception when parsing json response message", ex);
                }
                else
                {
                    outputMsg = Error("Exception when handling response message", ex);
                }
            }

            if (outputMsg != null)
            {
                // A response that arrives after its transaction expired is dropped and counted as
                // a timeout rather than sent.
                if (MessageExpirationHandler.DisposeInfoAndCheckIfExpired(outputMsg.TransactionId, out _))
                {
                    Log.Error($"Dropping transaction {outputMsg.TransactionId} with message ID: {outputMsg.MessageId} from device: {outputMsg.DeviceId} " +
                        $"since the response was received after expiration time");
                    StatisticsService.Instance.SignalTransactionTimeout();
                    return;
                }

                outputMsg.ApiId = apiId;
                SendToTEConnectionHandler(outputMsg, this);
            }
            else
            {
                Log.Debug($"Message from topic {topic} ignored");
            }
        }

        /// <summary>
        /// Chooses by processing flag. Device lists update the device table and statuses and
        /// produce no message. Disconnects produce only a status update. Every other flag becomes
        /// an alert or response message stamped with the instance address.
        /// </summary>
        private async Task<InputNG> PrepareMessageAsync(string topic, string apiId, NotifyDefinition def, PayloadParser.ResponseState state,
            List<DiscoveredDevice> newDevices, List<BaseParserObject> objs, PAtoMSMessageMetrics paToMsMessageMetrics)
        {
            // Return msg is response to ActionRequest message
            InputNG returnMsg = null;

            AgentAndLinkedDeviceInfo agentLinkedDeviceInfo = objs?.FirstOrDefault(o => o is AgentAndLinkedDeviceInfo) as AgentAndLinkedDeviceInfo;

            switch (def.ProcessingFlag)
            {
                case NotificationProcessingFlag.DeviceList:
                    await ProcessNewDeviceListAsync(newDevices, apiId, agentLinkedDeviceInfo).ConfigureAwait(false);
                    break;

                case NotificationProcessingFlag.Disconnect:
                    Log.Debug("Disconnect message received.");

                    // This is the first InputNG in the list, which in the receive path is the
                    // alert object that the parser filled.
                    var inputObject = objs?.FirstOrDefault(o => o is InputNG) as InputNG;
                    if (inputObject != null && !string.IsNullOrEmpty(inputObject.DeviceId))
                    {
                        DiscoveredDevice device = new DiscoveredDevice(inputObject.DeviceId, null, apiId, true)
                        {
                            ApiInstanceAddress = MqttStateObject.Instance.GetSettings().ApiIpAddress
                        };

                        // Buffered handling needs a listed API, linked-device info and a device
                        // already in the table. An unknown device is written directly so its
                        // disconnect is not held back.
                        if (MqttApiDefinitionsUsingBufferedStatusMessages.Contains(apiId) && agentLinkedDeviceInfo != null
                            && Devices.ContainsKey(device.Id))
                        {
                            MqttStateObject.Instance.BufferedStatusMsgModule.Value.ProcessDisconnectedMessage(device.Id, agentLinkedDeviceInfo, device);
                        }
                        else
                        {
                            await WriteDeviceStatusUpdateAsync(device).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        Log.Error($"Message {def.Name} should have a device id, but doesn't.");
                    }
                    break;

                default:
                    returnMsg = GetMessageFromNotification(topic, apiId, def, state, objs, paToMsMessageMetrics);
                    break;
            }

            if (returnMsg != null)
            {
                Log.Debug($"Successfully prepared response for message received on topic {topic}, request ID {returnMsg.TransactionId}");
                returnMsg.ApiInstanceId = MqttStateObject.Instance.GetSettings().ApiIpAddress;
            }

            return returnMsg;
        }

        /// <summary>
        /// Records each valid device, subscribes its alerts and reports it as connected, either
        /// through the buffered module or directly. A failure on one device is logged and the loop
        /// moves to the next.
        /// </summary>
        private async Task ProcessNewDeviceListAsync(List<DiscoveredDevice> newDevices, string apiId, AgentAndLinkedDeviceInfo agentLinkedDeviceInfo)
        {
            if (newDevices == null || newDevices.Count == 0)
            {
                Log.Debug("No new devices to process");
                return;
            }

            // Skipped only when the list holds exactly this adapter's own ID; if the adapter
            // appears among several devices, it is processed like the others.
            if (newDevices.Count == 1 && newDevices[0].Id == MqttStateObject.Instance.ComponentId)
            {
                Log.Debug($"The device {newDevices[0].Id} is PA itself, skip.");
                return;
            }

            foreach (DiscoveredDevice item in newDevices)
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(item.Id))
                    {
                        Log.Error($"Device of type {item.Type} has an invalid device ID");
                        continue;
                    }

                    item.ApiId = apiId;
                    item.ApiInstanceAddress = MqttStateObject.Instance.GetSettings().ApiIpAddress;
                    // Recorded before subscribing, so the device is still in the table for
                    // resubscription even if its alert subscription fails.
                    Devices[item.Id] = new DeviceInfo(item.Id, item.Type, item.ApiId);

                    // Subscribe for new device alert.
                    await SubscribeToDeviceAlertsAsync(item.Id, item.ApiId).ConfigureAwait(false);

                    if (MqttApiDefinitionsUsingBufferedStatusMessages.Contains(apiId) && agentLinkedDeviceInfo != null)
                    {
                        MqttStateObject.Instance.BufferedStatusMsgModule.Value.ProcessConnectedMessage(item.Id, agentLinkedDeviceInfo, item);
                    }
                    else
                    {
                        await WriteDeviceStatusUpdateAsync(item).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Exception when processing new device with ID {item?.Id}, type {item?.Type}", ex);
                }
            }
        }

        private async Task WriteDeviceStatusUpdateAsync(DiscoveredDevice newDevice)
        {
            await NewDeviceHelper.WriteDeviceToChannelAsync(newDevice).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes the transaction, device and operation fields from the parsed alert object,
        /// optionally replaces the device ID from the topic, and decides whether the message is an
        /// alert, a response or an error. It returns null when there is no input object or no
        /// device ID.
        /// </summary>
        private InputNG GetMessageFromNotification(string topic, string apiId, NotifyDefinition def, PayloadParser.ResponseState state, List<BaseParserObject> objs, PAtoMSMessageMetrics paToMsMessageMetrics)
        {
            // Get transaction Id
            uint transactionId = 0;

            // Extract device ID
            string deviceId = string.Empty;

            // configuration message can contain operation id for PA operations such as get/set configuration
            string operationId = null;

            // configuration message can contain operation result for PA operations such as get/set configuration
            string operationResult = null;

            if (objs?.FirstOrDefault(o => o is InputNG) is InputNG msg)
            {
                // The transaction ID is copied only when the parsed object has a message ID;
                // otherwise it stays 0.
                if (msg.MessageId != null)
                {
                    transactionId = msg.TransactionId;
                }

                deviceId = msg.DeviceId;
                operationId = msg.OperationId;
                operationResult = msg.OperationResult;
            }
            else
            {
                Log.Error($"Message {def.Name} should have a transaction id, but doesn't");
                return null;
            }

            if (!string.IsNullOrEmpty(def.TopicClientIdRegex))
            {
                Regex regex = TopicClientIdRegexes.GetOrAdd(def.TopicClientIdRegex, _ => new Regex(def.TopicClientIdRegex, RegexOptions.None, RegexMatchTimeout.Default));
                Match match = regex.Match(topic);
                if (match.Success)
                {
                    // Groups[0] is the whole match, not a capture group: for the topic
                    // "site/dev7/state" and the pattern "dev[0-9]+", the device ID becomes "dev7".
                    // A failed match keeps the device ID from the payload.
                    deviceId = match.Groups[0].Value;
                }
                else
                {
                    Log.Error($"Device id extraction failed; can't match {def.TopicClientIdRegex} against {topic}");
                }
            }

            if (string.IsNullOrEmpty(deviceId))
            {
                Log.Error($"Message {def.Name} should have a originator client id, but doesn't");
                return null;
            }

            PAToMSMessageType responseType = PAToMSMessageType.Alert;
            // Responses get a new transaction ID from TransactionHelper, replacing any value
            // parsed from the payload.
            if (def.ProcessingFlag == NotificationProcessingFlag.Response)
            {
                transactionId = TransactionHelper.GetTransactionId();
                responseType = PAToMSMessageType.Response;
            }

            string messageId = def.Name;
            // A parser error message overrides the type: the message ID becomes "Error" whatever
            // the definition's name.
            if (!string.IsNullOrEmpty(state.ErrorMsg))
            {
                messageId = "Error";
                responseType = PAToMSMessageType.Error;
            }

            paToMsMessageMetrics.PAToMSMessageType = responseType;

            // The device type stays null for devices not present in the table.
            Devices.TryGetValue(deviceId, out DeviceInfo deviceInfo);

            var outputMsg = new InputNG(messageId)
            {
                TransactionId = transactionId,
                DeviceId = deviceId,
                ApiId = apiId,
                DeviceType = deviceInfo?.DeviceType,
                OperationId = operationId,
                OperationResult = operationResult,
                Resource = state.Result,
                PAtoMSMessageMetrics = paToMsMessageMetrics
            };

            // Only successful non-response messages mark the device as connected.
            if (!state.IsError && def.ProcessingFlag != NotificationProcessingFlag.Response)
            {
                // Signal to the TE this device response has connected
                // BUT the device may also be disconnected, since devices may not set and publish a LWT on disconnect.
                outputMsg.SetConnectionStatus(ConnectionStatusEvent.Connected);
            }

            return outputMsg;
        }

        /// <summary>
        /// With exactly one notification the definition is used directly, without reading the
        /// payload. Otherwise each tag path is evaluated in list order, and the first non-blank tag
        /// found in the definition's map wins. No match returns null with filtering off.
        /// </summary>
        private static NotifyDefinition GetNotificationDefinition(IncomingMessageHandlingInfo info, JsonNode json, out bool filterOutAlert)
        {
            filterOutAlert = false;
            MqttApi apiDefinitions = MqttStateObject.Instance.GetApiDefinitions(info.ApiId);

            // If definition has only 1 notification possibility, then use it without further checks.
            if (info.MsgDef.Notifications.Count == 1)
            {
                var def = apiDefinitions.GetMessageDef(info.MsgDef.Notifications[0]) as NotifyDefinition;
                filterOutAlert = AlertShouldBeFilteredOut(def, info.MsgDef, json);
                return def;
            }

            // concern: the alert json will be traversed as many times as there are notification definitions.
            foreach (string messageTagJsonPath in info.MsgDef.AllNotifyDefinitionMessageTagPaths)
            {
                string messageTag = json.SelectToken(messageTagJsonPath)?.ToString();
                if (!string.IsNullOrWhiteSpace(messageTag) && info.MsgDef.MessageTagsToNotifyDefinitions.TryGetValue(messageTag, out NotifyDefinition selectedDefinition))
                {
                    Log.Debug($"Selected {selectedDefinition.MessageTagPath} from message");
                    filterOutAlert = AlertShouldBeFilteredOut(selectedDefinition, info.MsgDef, json);
                    return selectedDefinition;
                }
            }

            return null;
        }

        /// <summary>
        /// Filtering needs an alert-ID path on the notification, a non-empty filter set on the
        /// subscription and a parsed payload. The alert is dropped only when the value at that path
        /// is non-blank and is in the filter set.
        /// </summary>
        private static bool AlertShouldBeFilteredOut(NotifyDefinition notification, SubscribeDefinition subscribeDefinition, JsonNode json)
        {
            if (!string.IsNullOrWhiteSpace(notification.FilterableAlertIdPath) && subscribeDefinition.AlertIdFilter != null && subscribeDefinition.AlertIdFilter.Count > 0 && json != null)
            {
                string alertId = json.SelectToken(notification.FilterableAlertIdPath)?.ToString();
                if (!string.IsNullOrWhiteSpace(alertId) && subscribeDefinition.AlertIdFilter.Contains(alertId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Retained deliveries go to the retained channel, all others to the incoming channel.
        /// </summary>
        private Channel<MqttResponseData> GetMessageQueue(bool isForRetainedMessages)
        {
            return isForRetainedMessages ? RetainedMessageChannel : IncomingMessageChannel;
        }

        /// <summary>
        /// MQTT allows for wildcards in subscription definitions. This method uses a cache internally to avoid costly wildcard topic comparisons.
        /// </summary>
        private bool TryGetMessageHandlingInfo(string topic, out IncomingMessageHandlingInfo info)
        {
            if (ResponseInterData.TryGetValue(topic, out info))
            {
                return true;
            }

            if (FullTopicToWildcardTopicMapping.TryGetValue(topic, out string wildcardTopic) && ResponseInterData.TryGetValue(wildcardTopic, out info))
            {
                return true;
            }

            var results = new List<IncomingMessageHandlingInfo>();
            foreach (KeyValuePair<string, IncomingMessageHandlingInfo> kvp in ResponseInterData)
            {
                // Filters without + or # can only match exactly, which the first stage already
                // checked.
                if (!kvp.Key.Contains('#') && !kvp.Key.Contains('+'))
                {
                    // Fixed topic not equal anyway
                    continue;
                }
                // A lone # matches every topic, so it is counted without calling the matcher.
                if (kvp.Key.Equals("#"))
                {
                    // '#' should be single character without any other characters
                    results.Add(kvp.Value);
                    wildcardTopic = kvp.Key;
                    continue;
                }

                if (MqttHelper.IsMatchingTopic(topic, kvp.Key))
                {
                    results.Add(kvp.Value);
                    wildcardTopic = kvp.Key;
                }
            }

            if (results.Count == 1)
            {
                info = results[0];
                FullTopicToWildcardTopicMapping.AddOrUpdate(topic, wildcardTopic, (_, _) => wildcardTopic);
                return true;
            }

            if (results.Count > 1)
            {
                Log.Error($"{results.Count} definitions with the same topic {topic} detected.");
            }

            return false;
        }

        /// <summary>
        /// Removes the handling entries for the disconnected client's type. SubscribeAsync skips
        /// topics already in the table, so without this step the resubscription after reconnect
        /// would be skipped. Disconnect alerts are sent only on the first disconnection.
        /// </summary>
        public async Task OnClientDisconnectAsync(IListenerManager sender, EventArgs e)
        {
            if (e is not MqttDisconnectOrReconnectEventArgs eventArgs)
            {
                Log.Error($"Unable to interpret disconnect event arguments: {e}");
                return;
            }

            RemoveIncomingMessageHandlingInfoByConnectionType(eventArgs.ConnectionType);

            if (eventArgs.IsFirstDisconnection)
            {
                await SendClientDisconnectOrReconnectAlertsAsync(true).ConfigureAwait(false);
            }
        }

        private void RemoveIncomingMessageHandlingInfoByConnectionType(MqttConnectionType connectionType)
        {
            foreach (string topic in GetSubscribedTopicsByType(connectionType))
            {
                ResponseInterData.TryRemove(topic, out _);
            }
        }

        /// <summary>
        /// Reapplies registration definitions for registered APIs on every reconnect. An
        /// alert-client reconnect also resubscribes device alerts in the background, and reconnect
        /// alerts go out only on the last reconnection event.
        /// </summary>
        public async Task OnClientReconnectAsync(IListenerManager sender, EventArgs e)
        {
            if (e is not MqttDisconnectOrReconnectEventArgs reconnectEventArgs)
            {
                Log.Error($"Unable to interpret reconnect event arguments: {e}");
                return;
            }

            // Apply registration definitions as part of reconnect regardless of whether the PA is part of a cluster or not
            await ApplyRegistrationDefsOnlyForRegisteredApiDefsAsync().ConfigureAwait(false);

            // Devices connectivity information is lost when the broker restarts, so PA should resubscribe device alerts for all registered devices
            if (reconnectEventArgs.ConnectionType == MqttConnectionType.Alert)
            {
                // The task is not awaited, so reconnect alerts below can be sent before all device
                // alerts are resubscribed.
                Task task = Task.Run(SubscribeToAllDeviceAlertsAsync);
                // just let the task run in the background without blocking
            }

            if (reconnectEventArgs.IsLastReconnection)
            {
                await SendClientDisconnectOrReconnectAlertsAsync(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds one instance-level alert per known API definition for the current address, with
        /// the direction chosen by the flag.
        /// </summary>
        private async Task SendClientDisconnectOrReconnectAlertsAsync(bool isDisconnection)
        {
            MqttSettings settings = MqttStateObject.Instance.GetSettings();
            IEnumerable<MqttApi> apiDefinitions = MqttStateObject.Instance.GetAllApiDefinitions();
            var alertMessages = PACustomAlertHelper.CreateApiInstanceAlertMessages(settings.ApiIpAddress, apiDefinitions.Select(apiDef => apiDef.Id), isDisconnection);
            foreach (InputNG alertMessageDef in alertMessages)
            {
                // do not send individual API definition disconnected messages here (eg. by calling 'SendApiDisconnectedMessageToTE')
                // because TE will remove this PA instance on receipt of this type of message, leaving orphaned PA instances in TE
                SendToTEConnectionHandler(alertMessageDef, this);
            }
        }

        /// <summary>
        /// The helper sends its messages to the transaction engine through this handler.
        /// </summary>
        private NewDeviceHelper BuildNewDeviceHelper()
        {
            return new NewDeviceHelper(MqttStateObject.Instance.NewDeviceSettings, msg => SendToTEConnectionHandler(msg, this));
        }

        /// <summary>
        /// One subscription's routing data. DeviceId is set only for device-specific subscriptions.
        /// </summary>
        private class IncomingMessageHandlingInfo
        {
            public string ApiId { get; set; }
            public SubscribeDefinition MsgDef { get; set; }
            public MqttConnectionType ConnectionType { get; set; }
            public string DeviceId { get; set; }
        }

        /// <summary>
        /// Immutable record of a discovered device, kept so its type and API can be used after
        /// discovery.
        /// </summary>
        private class DeviceInfo
        {
            public DeviceInfo(string deviceId, string deviceType, string apiId)
            {
                DeviceId = deviceId;
                DeviceType = deviceType;
                ApiId = apiId;
            }

            public string DeviceId { get; }
            public string DeviceType { get; }
            public string ApiId { get; }
        }
    }
}
