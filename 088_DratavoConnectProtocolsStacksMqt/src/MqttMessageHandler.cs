using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

using BlushingPenguin.JsonPath;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.RegularExpressions;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.JsonParser;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Base.Statistics;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;
using Dratavo.Connect.Protocols.Utilities.RemoteControl;


namespace Dratavo.Connect.Protocols.Stacks.Mqtt
{
    public class MqttMessageHandler : BaseMessageHandler<MqttApi, MessageDefinition>, IMessageHandler<MqttResponseData>
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

        /// <summary>
        /// Delay between building the registration response and applying the auto-subscriptions and
        /// presence publish; used as the interval of the one-shot ApplyRegistrationDefsTimer.
        /// </summary>
        private const int WaitTimeBeforeApplyingRegistrationDefsMs = 3000;

        /// <summary>
        /// Serializes creating, connecting and tearing down the MQTT client.
        /// DisconnectAndClearAllClientInfoAsync and both registration paths take it, and they call
        /// the Internal teardown while already holding it, because SemaphoreSlim is not reentrant
        /// and a second WaitAsync on the same path would never return.
        /// </summary>
        private readonly SemaphoreSlim _mqttConnectDisconnectLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// API definition ids whose device connect and disconnect statuses go through the buffered
        /// status module instead of straight to NewDeviceHelper; for these ids the parser also
        /// receives an AgentAndLinkedDeviceInfo object.
        /// </summary>
        private static readonly IReadOnlySet<string> MqttApiDefinitionsUsingBufferedStatusMessages = new HashSet<string>
        {
            "FD8FDE96-70CF-475A-8672-744C3A46C735"
        };

        /// <summary>
        /// Reader tasks started by StartQueueProcessingTasks; Close only clears the list and does
        /// not await the tasks.
        /// </summary>
        private List<Task> QueueTasks { get; } = [];

        /// <summary>
        /// Keyed by the exact topic string passed to the broker, which may contain + or #
        /// wildcards. A key being present means the topic is already subscribed, so SubscribeAsync
        /// skips it, and incoming messages whose topic resolves to no key are dropped.
        /// </summary>
        private ConcurrentDictionary<string, IncomingMessageHandlingInfo> ResponseInterData { get; } = [];

        /// <summary>
        /// Caches which wildcard key a concrete incoming topic matched, so later messages on that
        /// topic skip the scan in TryGetMessageHandlingInfo; cleared only on full client teardown.
        /// </summary>
        private ConcurrentDictionary<string, string> FullTopicToWildcardTopicMapping { get; } = [];

        /// <summary>
        /// Devices learned from discovery notifications, keyed by device id; supplies the device
        /// type for outgoing messages and the list to re-subscribe per-device alerts after the
        /// alert client reconnects.
        /// </summary>
        private ConcurrentDictionary<string, DeviceInfo> Devices { get; } = [];

        /// <summary>
        /// Regex instances cached per TopicClientIdRegex pattern string so each pattern is built
        /// once across all reader tasks.
        /// </summary>
        private ConcurrentDictionary<string, Regex> TopicClientIdRegexes { get; } = [];

        private IRemoteControlHandler RemoteControlHandler { get; } = new RemoteControlHandler();

        /// <summary>
        /// Set only through AddConnection with ConnectionType.Mqtt; most methods dereference it
        /// without a null check, so it must be assigned before registration, initialization or
        /// Close run.
        /// </summary>
        private MqttConnection MqttConnection { get; set; }

        /// <summary>
        /// Number of reader tasks for the non-retained channel; each one reads the same channel.
        /// </summary>
        private int NumIncomingMessageProcessingTasks { get; }

        private int NumRetainedMessageProcessingTasks { get; }

        /// <summary>
        /// Replaced on every registration by ResetApplyRegistrationDefsTimer, so a handler is only
        /// ever attached to a fresh timer.
        /// </summary>
        private System.Timers.Timer ApplyRegistrationDefsTimer { get; set; }

        private Channel<MqttResponseData> IncomingMessageChannel { get; set; }

        private Channel<MqttResponseData> RetainedMessageChannel { get; set; }

        private NewDeviceHelper NewDeviceHelper { get; set; }

        /// <summary>
        /// UTF-8 bytes of the literal text "Id": "TSCPrinterState" with exactly one space after the
        /// colon; a payload spaced differently does not match and skips the duplicate-key cleanup.
        /// </summary>
        private readonly byte[] TSCMsgIdentifier = Encoding.UTF8.GetBytes("\"Id\": \"TSCPrinterState\"");

        /// <summary>
        /// Wires the shared buffered status module to this handler, so statuses it releases later
        /// take the same NewDeviceHelper path as unbuffered ones.
        /// </summary>
        public MqttMessageHandler(int numIncomingMessageProcessingTasks, int numRetainedMessageProcessingTasks) 
            : base(MqttStateObject.Instance)
        {
            NumIncomingMessageProcessingTasks = numIncomingMessageProcessingTasks;
            NumRetainedMessageProcessingTasks = numRetainedMessageProcessingTasks;

            var bufferedStateMsgModule = MqttStateObject.Instance.BufferedStatusMsgModule.Value;
            // These handlers call WriteDeviceStatusUpdateAsync, which dereferences
            // NewDeviceHelper, so statuses released before Start has built the helper have nowhere
            // to go.
            bufferedStateMsgModule.OnConnectedMessageAllowed += async (device) => await WriteDeviceStatusUpdateAsync(device).ConfigureAwait(false);
            bufferedStateMsgModule.OnDisconnectedMessageAllowed += async (device) => await WriteDeviceStatusUpdateAsync(device).ConfigureAwait(false);
        }

        /// <summary>
        /// Both channels are unbounded, so HandleMessageAsync never waits for capacity. Each call
        /// replaces the channels, which is why Init has to come before Start hands them to the
        /// reader tasks.
        /// </summary>
        public override void Init()
        {
            base.Init();

            IncomingMessageChannel = Channel.CreateUnbounded<MqttResponseData>();
            RetainedMessageChannel = Channel.CreateUnbounded<MqttResponseData>();
        }

        public override void Start()
        {
            base.Start();

            // Any helper from an earlier start is disposed before a new one is built, so only one
            // helper writes device statuses at a time.
            NewDeviceHelper?.Dispose();
            NewDeviceHelper = BuildNewDeviceHelper();
            // Reader tasks read the channels created in Init and stop when MainHandlerCts.Token is
            // cancelled.
            StartQueueProcessingTasks();
        }

        public override void Close()
        {
            base.Close();

            // Blocks the caller until the async teardown, including the wait for the
            // connect/disconnect lock, has finished.
            DisconnectAndClearAllClientInfoAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            ApplyRegistrationDefsTimer?.Dispose();
            NewDeviceHelper?.Dispose();

            // Completing the writers stops any further messages from being queued after close.
            IncomingMessageChannel?.Writer.TryComplete();
            RetainedMessageChannel?.Writer.TryComplete();

            QueueTasks.Clear();
        }

        /// <summary>
        /// Public entry to teardown: takes the lock, then releases it in finally even if the
        /// disconnect throws.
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
        /// Caller must already hold _mqttConnectDisconnectLock. Stops the registration timer before
        /// disconnecting so a pending delayed apply cannot fire later against the old client. Then
        /// drops every subscription record, wildcard cache entry, known device and buffered status,
        /// and swaps in a fresh NewDeviceHelper so nothing from the old client carries over.
        /// </summary>
        private async Task DisconnectAndClearAllClientInfoInternalAsync()
        {
            ApplyRegistrationDefsTimer?.Stop();

            await MqttConnection.DisconnectAndClearAllClientInfoAsync().ConfigureAwait(false);

            ResponseInterData.Clear();
            FullTopicToWildcardTopicMapping.Clear();
            Devices.Clear();
            MqttStateObject.Instance.BufferedStatusMsgModule.Value.ClearAll();

            NewDeviceHelper?.Dispose();
            NewDeviceHelper = BuildNewDeviceHelper();
        }

        /// <summary>
        /// Acks and transaction-engine connection changes are also forwarded to NewDeviceHelper,
        /// which tracks acknowledgement of device writes; the base handler still processes every
        /// event afterwards.
        /// </summary>
        public override Task<bool> HandleMessageAsync(ServerConnectionEvent data, IListenerManager sender)
        {
            if (data.EventType == ServerConnectionEventType.Ack)
            {
                NewDeviceHelper?.OnAckReceived(data.AckId);
            }
            else if (data.EventType == ServerConnectionEventType.ActiveTeConnectionStatusChanged)
            {
                NewDeviceHelper?.OnTransactionEngineConnectionChange();
            }
            
            return base.HandleMessageAsync(data, sender);
        }

        /// <summary>
        /// The MQTT connection is kept in this class rather than in the base, so the overrides of
        /// AddConnection, GetConnection and RemoveConnection route ConnectionType.Mqtt here and
        /// every other type to the base.
        /// </summary>
        public override void AddConnection(IConnection connection, ConnectionType type = ConnectionType.TransactionEngine)
        {
            if (type == ConnectionType.Mqtt)
            {
                MqttConnection = (MqttConnection) connection;
                return;
            }

            base.AddConnection(connection, type);
        }

        public override IConnection GetConnection(ConnectionType type = ConnectionType.TransactionEngine)
        {
            return type == ConnectionType.Mqtt ? MqttConnection : base.GetConnection(type);
        }

        public override void RemoveConnection(ConnectionType type = ConnectionType.TransactionEngine)
        {
            if (type == ConnectionType.Mqtt)
            {
                MqttConnection = null;
                return;
            }
            
            base.RemoveConnection(type);
        }

        /// <summary>
        /// Searches the raw bytes for the printer-state marker and decodes to a string only on a
        /// hit, so ordinary payloads are never converted to text.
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
        /// Deletes the first "Printer_Cutter_Counter" entry when the key occurs at least twice.
        /// Trace: for {"A":1,"Printer_Cutter_Counter":5,"Printer_Cutter_Counter":5}, startIndex is
        /// 7, the search from 7+24=31 finds the next quote at 34, and the result is the first 7
        /// characters plus everything from 34, giving {"A":1,"Printer_Cutter_Counter":5}. Only the
        /// first occurrence is removed, so a third copy would remain. A string with one or no
        /// occurrence is returned unchanged.
        /// </summary>
        public string RemoveDuplicateKey(string jsonString)
        {
            // Remove possible duplicate Printer_Cutter_Counter field 
            var startIndex = jsonString.IndexOf("\"Printer_Cutter_Counter\"");

            // Only do the next check if there's at least one match for Printer_Cutter_Counter instance
            if (startIndex != -1)
            {
                // look for the second instance's ", ignore the first one that should be after \""Printer_Cutter_Counter\""
                // Start the index after the length of Printer_Cutter_Counter
                int index = jsonString.IndexOf('"', startIndex + 24);

                // Check that a 2nd match exists and that index has been incremented (not -1)
                if (jsonString.IndexOf("\"Printer_Cutter_Counter\"", startIndex + 24) != -1 && index != -1)
                {
                    // Use Stringbuilder to cut out duplicate substring
                    var sb = new StringBuilder(jsonString, 0, startIndex, jsonString.Length);

                    // The builder already holds the text before the first key; appending from the
                    // next quote onward drops that key, its value and the comma that followed it.
                    sb.Append(jsonString, index, jsonString.Length - index);

                    return sb.ToString();
                }
            }

            return jsonString;
        }

        /// <summary>
        /// Remote control requests are handled here; every other adapter action is left to the base
        /// class.
        /// </summary>
        protected override async Task<InputNG> ProcessProtocolAdapterActionAsync(InputNG msg)
        {
            if (msg.MessageId == "RemoteControlRequest")
            {
                return await ProcessRemoteControlRequestAsync(msg).ConfigureAwait(false);
            }

            return await base.ProcessProtocolAdapterActionAsync(msg).ConfigureAwait(false);
        }

        /// <summary>
        /// Deserializes Resource into a RemoteHttpRequestMessage. A missing Resource or a null
        /// result gives an Error reply. An exception thrown while executing the request is returned
        /// as an Error carrying its message instead of propagating, and a successful response is
        /// serialized back into a RemoteControlResponse.
        /// </summary>
        private async Task<InputNG> ProcessRemoteControlRequestAsync(InputNG msg)
        {
            var remoteHttpRequestMessage = msg.Resource?.Deserialize<RemoteHttpRequestMessage>(JsonSerializerOptions);
            if (remoteHttpRequestMessage is null)
            {
                return Error("Invalid RemoteControlRequest message input");
            }

            try
            {
                var remoteHttpResponseMessage = await RemoteControlHandler.ExecuteRemoteHttpRequestAsync(remoteHttpRequestMessage).ConfigureAwait(false);
                return new InputNG("RemoteControlResponse")
                {
                    Resource = JsonSerializer.SerializeToNode(remoteHttpResponseMessage, JsonSerializerOptions)
                };
            }
            catch (Exception ex)
            {
                return Error(ex.Message);
            }
        }

        /// <summary>
        /// Adds the MQTT client's health under its own ComponentId, replacing any earlier entry
        /// with that id.
        /// </summary>
        protected override async Task<ConcurrentDictionary<string, HealthCheckState>> FinalizeBuildingHealthCheckStateAsync(
            ConcurrentDictionary<string, HealthCheckState> state)
        {
            var clientState = MqttConnection.GetHealthState();
            state[clientState.ComponentId] = clientState;
            return state;
        }

        protected override BaseClusterSettingsNG GetClusterSettingsFromClusterRoleChangeMessage(InputNG msg)
        {
            return SettingsParsingUtilities.ParseClusterSettings<MqttClusterSettings>(msg);
        }

        /// <summary>
        /// Acts on the role being left. A former worker subscribes to auto alerts first and then
        /// retained topics. A former boss unsubscribes retained and alert topics and forgets known
        /// devices, while response subscriptions stay. Any other previous role logs the new role
        /// and fails, and any exception also returns false.
        /// </summary>
        protected override async Task<bool> TryChangeClusterRoleAsync(BaseClusterSettingsNG newClusterSettings, ClusterPaRole previousRole)
        {
            try
            {
                switch (previousRole)
                {
                    case ClusterPaRole.Worker:
                        await SubscribeToAllAutoAlertsAsync().ConfigureAwait(false);
                        await SubscribeToAllRetainedMessagesAsync().ConfigureAwait(false);
                        break;

                    case ClusterPaRole.Boss:
                        await UnsubscribeFromAllRetainedMessagesAsync().ConfigureAwait(false);
                        await UnsubscribeFromAllAlertsAsync().ConfigureAwait(false);
                        // Clearing devices means a later promotion starts per-device alert
                        // subscriptions from fresh discovery notifications.
                        Devices.Clear();
                        break;

                    default:
                        Log.Error($"Unrecognized cluster protocol adapter role: {newClusterSettings.ClusterRole}");
                        return false;
                }

                return true;
            }
            catch (Exception exception)
            {
                Log.Error("Exception when changing cluster role", exception);
                return false;
            }
        }
        /// <summary>
        /// Only removals are handled. The subscriptions bound to the removed devices are grouped by
        /// client type, and each group is unsubscribed in one call. Added devices produce no
        /// subscriptions here, and the reply is Success even when nothing was removed or no
        /// settings are registered.
        /// </summary>
        protected override async Task<InputNG> ProcessAssignedDeviceChangeAsync(ClusterAssignedDeviceInfoMessage assignedDeviceInfo)
        {
            var mqttSettings = MqttStateObject.Instance.GetSettings();
            if (assignedDeviceInfo.DevicesToRemove?.Count > 0 && mqttSettings != null)
            {
                var devicesByConnectionType = this.GetSubscribedTopicsForDevices(assignedDeviceInfo.DevicesToRemove);
                foreach (var item in devicesByConnectionType)
                {
                    await UnsubscribeAsync(item.Value, item.Key).ConfigureAwait(false);
                }

            }
            return Success("Successfully unsubscribed from device topics");
        }

        /// <summary>
        /// Reads the "RegisterAPISettings" list and uses only its first MqttSettings. Null means
        /// nothing is registered, which the initialization step reports as NoInstancesToRegister.
        /// </summary>
        protected override object GetRegistrationSettingsFromInitializeMessage(InitializeProtocolMessage initializeMsg, InputNG msg)
        {
            if (initializeMsg == null) { return null; }
            var settingsSerialized = initializeMsg.GetAndDeserializeListOfSerializedItemsAs<MqttSettings>("RegisterAPISettings");
            if (settingsSerialized == null) { return null; }
            return settingsSerialized.FirstOrDefault();
        }

        protected override BaseClusterSettingsNG GetClusterSettingsFromInitializeMessage(InitializeProtocolMessage initializeMsg, InputNG msg)
        {
            return initializeMsg.GetItemAs<MqttClusterSettings>("ClusterSettings");
        }

        /// <summary>
        /// Initialization path for a server that was already registered. It stamps the client and
        /// tenant ids, stores the settings and rate limits, then under the lock replaces any
        /// existing client. A client that cannot be created marks the instances as invalid. A
        /// client that is created but cannot connect is still reported as valid, but its address is
        /// listed as unreachable.
        /// </summary>
        protected override async Task<AddInstanceCredentialsResult> ValidateAndAddInstanceCredentialsDuringInitializationAsync(
            InputNG msg, MqttApi apiDefinitions, object registrationSettings)
        {
            var result = new AddInstanceCredentialsResult();

            MqttSettings registerApiSettings = (MqttSettings)registrationSettings;

            if (registerApiSettings == null)
            {
                result.NoInstancesToRegister = true;
                return result;
            }

            // The adapter's own ComponentId is used as the MQTT client id, the same value
            // ProcessNewDeviceListAsync uses to skip a discovery that names the adapter itself.
            registerApiSettings.ClientId = MqttStateObject.Instance.ComponentId;
            registerApiSettings.TenantId = GetTenantIdOrEmpty(registerApiSettings);

            MqttStateObject.Instance.AddOrUpdateSettings(msg.ApiId, registerApiSettings.ApiIpAddress, registerApiSettings);

            MqttStateObject.Instance.RateLimitingModule.OnApiInstanceRegister(
                msg.ApiId, registerApiSettings.ApiIpAddress, apiDefinitions.RateLimitingOptions);

            await _mqttConnectDisconnectLock.WaitAsync().ConfigureAwait(false);

            try
            {
                // A previous client must be torn down first; the Internal variant is used because
                // this method already holds the lock.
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

                if (!await MqttConnection.ConnectClientAsync(true))
                {
                    Log.Warn("Failed to connect to existing MQTT client during initialization, will attempt to reconnect");

                    result.UnreachableApiInstanceAddresses = new[]
                    {
                        registerApiSettings.ApiIpAddress
                    };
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
        /// Removes the legacy tenant-id flag once, indexes every subscribe definition's
        /// notifications by message tag, and applies registration definitions only when a client
        /// exists and settings were supplied.
        /// </summary>
        protected override async Task FinalizeInitializingProtocolAsync(
            InputNG msg, MqttApi apiDefinitions, object registrationSettings, BaseClusterSettingsNG clusterSettings)
        {
            var useTenantIdLegacy = MqttStateObject.Instance.UseTenantIdLegacy;

            // Non-null means the flag was read from configuration; it is deleted there and cleared
            // in memory so this runs only once.
            if (useTenantIdLegacy != null)
            {
                Log.Info("Removing legacy tenant ID flag from app settings");
                GlobalConfigHelper.Instance.DeleteConfigValue("useConnectTenantId");
                MqttStateObject.Instance.UseTenantIdLegacy = null;
            }

            foreach (var def in apiDefinitions.MessageDefinitionsById.Values)
            {
                if (def is SubscribeDefinition subscribeDef)
                {
                    InitializeSubscribeDefinitionMappings(subscribeDef, apiDefinitions);
                }
            }

            if (MqttConnection.HasExistingClient && registrationSettings != null)
            {
                await ApplyRegistrationDefsOnlyForRegisteredApiDefsAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// For each notification id, records its MessageTagPath and maps its MessageTag to the
        /// notify definition. GetNotificationDefinition later reads these maps to choose among
        /// several notifications on one topic. Ids that are missing or that point to a definition
        /// other than a NotifyDefinition are logged and skipped.
        /// </summary>
        private static void InitializeSubscribeDefinitionMappings(SubscribeDefinition subscribeDef, MqttApi apiDefinitions)
        {
            foreach (var defId in subscribeDef.Notifications)
            {
                if (!apiDefinitions.MessageDefinitionsById.TryGetValue(defId, out var messageDef) || messageDef is not NotifyDefinition notifyDef)
                {
                    Log.Warn($"Unable to find notify definition {defId} for subscribe definition {subscribeDef.Name}");
                    continue;
                }
                subscribeDef.AllNotifyDefinitionMessageTagPaths.Add(notifyDef.MessageTagPath);
                subscribeDef.MessageTagsToNotifyDefinitions[notifyDef.MessageTag] = notifyDef;
            }
        }

        /// <summary>
        /// The registration message carries the server settings as a "Settings" node, deserialized
        /// with the shared serializer options.
        /// </summary>
        protected override SettingsNG GetRegistrationSettingsFromRegistrationMessage(InputNG msg, MqttApi apiDefinitions)
        {
            return JsonSerializer.Deserialize<MqttSettings>(msg.GetValue<JsonNode>("Settings"), JsonSerializerOptions);
        }

        /// <summary>
        /// Only one MQTT server can be registered at a time, so all earlier settings are dropped
        /// first. Clustered adapters reject loopback addresses. Unlike initialization, this path
        /// succeeds only when the client is both created and connected.
        /// </summary>
        protected override async Task<bool> ValidateRegistrationAsync(InputNG msg, MqttApi apiDefinitions, SettingsNG registrationSettings)
        {
            var settings = (MqttSettings)registrationSettings;
            if (MqttStateObject.Instance.GetSettings() != null)
            {
                Log.Debug("Removing all previous MQTT settings from state on new registration");
                MqttStateObject.Instance.ApiSettingsDictionary.Clear();
            }

            if (MqttStateObject.Instance.IsPartOfCluster &&
                !string.IsNullOrWhiteSpace(settings.ApiIpAddress) &&
                URIHelper.IsLoopback(settings.ApiIpAddress))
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
                    await DisconnectAndClearAllClientInfoInternalAsync().ConfigureAwait(false);
                }

                // CreateClient returning false skips the connect attempt, so clientConfigured
                // stays false.
                var clientConfigured = MqttConnection.CreateClient(settings);
                if (clientConfigured)
                {
                    clientConfigured = await MqttConnection.ConnectClientAsync(false).ConfigureAwait(false);
                }

                return clientConfigured;
            }
            finally
            {
                _mqttConnectDisconnectLock.Release();
            }
        }

        /// <summary>
        /// Removes the previous server's settings from every API definition, then stores the new
        /// settings under every known API definition and not only the one named in the message, so
        /// one server serves them all.
        /// </summary>
        protected override void AddRegistrationCredentialsToStateObject(InputNG msg, MqttApi apiDefinitions, SettingsNG registrationSettings)
        {
            var existingSettings = MqttStateObject.Instance.GetSettings();
            if (existingSettings != null)
            {
                RemoveMqttSettings(MqttStateObject.Instance.GetAllApiDefinitions(), existingSettings.ApiIpAddress);
            }

            foreach (var mqttApiDefinition in MqttStateObject.Instance.GetAllApiDefinitions())
            {
                base.AddRegistrationCredentialsToStateObject(msg, mqttApiDefinition, registrationSettings);
            }
        }

        /// <summary>
        /// Puts the settings into the response, starts the delayed apply, and tells the server that
        /// every other API definition is registered with the same serialized settings.
        /// </summary>
        protected override InputNG FinalizeCreatingRegistrationResponse(InputNG msg, MqttApi apiDefinitions, SettingsNG registrationSettings, InputNG rmsg)
        {
            var settings = (MqttSettings)registrationSettings;

            rmsg.Resource = JsonSerializer.SerializeToNode(settings, JsonSerializerOptions);

            // The registration definitions need to be applied with a delay, to give the server
            // a chance to send the server a response to the register request. The server
            // must receive the response before the server registers for the command
            // response and error topics, or the registering server will receive
            // the registration response on the topic for the command response
            // instead of the Agent Alert topic.
            //
            // Ideally, it would not be an issue to start subscribing for responses on a
            // client that is already subscribed. But the TE registration handling code
            // is already written to take that into account, so it is better not to
            // change the TE significantly.
            Log.Debug($"Applying registration definitions after {WaitTimeBeforeApplyingRegistrationDefsMs}ms");

            // Any earlier pending timer is stopped and disposed, so only the latest registration's
            // settings are applied.
            ResetApplyRegistrationDefsTimer();

            // The handler captures this registration's settings; because the timer is new,
            // handlers from earlier registrations are not attached to it.
            ApplyRegistrationDefsTimer.Elapsed += (_, _) => OnApplyRegistrationDefsTimerElapsedAsync(settings);

            ApplyRegistrationDefsTimer.Start();

            SendApiRegisteredAlertsForRemainingApiDefinitions(apiDefinitions, settings, rmsg.Resource);

            return rmsg;
        }

        /// <summary>
        /// Runs on a timer thread once the delay has passed. On failure it tears down the client
        /// under the lock, because the response has already told the server that registration
        /// succeeded.
        /// </summary>
        private async void OnApplyRegistrationDefsTimerElapsedAsync(MqttSettings settings)
        {
            Log.Debug("Applying registration definitions after timer event");

            if (!await ApplyRegistrationDefsForAllApiDefsAsync(settings).ConfigureAwait(false))
            {
                // Please note that at this point, the registration response was already sent, so the agent may not know that registration failed

                Log.Error("Failed to apply registration definitions after sending registration response, closing client connection");
                await DisconnectAndClearAllClientInfoAsync().ConfigureAwait(false);
                return;
            }

            Log.Info("Successfully applied registration definitions");
        }

        /// <summary>
        /// Builds ApiRegistered messages for every API definition except the one whose response is
        /// being returned, reusing that response's serialized settings.
        /// </summary>
        private void SendApiRegisteredAlertsForRemainingApiDefinitions(MqttApi apiDefinitionBeingRegistered, MqttSettings settings, JsonNode settingsSerialized)
        {
            var apiDefinitionsToRegister = MqttStateObject.Instance.GetAllApiDefinitions();
            var apiDefinitionsToSendMessageFor = apiDefinitionsToRegister.Where(mqttApiDef => mqttApiDef.Id != apiDefinitionBeingRegistered.Id);

            foreach (var apiDef in apiDefinitionsToSendMessageFor)
            {
                SendApiRegisteredMessageToTE(apiDef.Id, settings.ApiIpAddress, settingsSerialized);
            }
        }

        /// <summary>
        /// AutoReset is false, so the timer fires once per registration.
        /// </summary>
        private void ResetApplyRegistrationDefsTimer()
        {
            ApplyRegistrationDefsTimer?.Stop();
            ApplyRegistrationDefsTimer?.Dispose();

            ApplyRegistrationDefsTimer = new System.Timers.Timer();
            ApplyRegistrationDefsTimer.AutoReset = false;
            ApplyRegistrationDefsTimer.Interval = WaitTimeBeforeApplyingRegistrationDefsMs;
        }

        /// <summary>
        /// Applies definitions for each registered (API id, address) entry. Entries whose settings
        /// are not MqttSettings or whose API definitions are missing are logged and skipped without
        /// counting as failure. The &amp;= keeps going after a failure so every entry is tried:
        /// results true, false, true give false.
        /// </summary>
        public async Task<bool> ApplyRegistrationDefsOnlyForRegisteredApiDefsAsync()
        {
            try
            {
                var registrationSucceeded = true;

                // The dictionary key is deconstructed into the API id and address; only the id is
                // used.
                foreach (var ((apiId, apiIpAddr), settings) in MqttStateObject.Instance.ApiSettingsDictionary)
                {
                    if (settings is not MqttSettings mqttSettings)
                    {
                        Log.Error($"Registered settings for API ID {apiId} are not valid MQTT settings");
                        continue;
                    }

                    var mqttApi = MqttStateObject.Instance.GetApiDefinitions(apiId);
                    if (mqttApi == null)
                    {
                        Log.Error($"Failed to get API definitions with ID {apiId}");
                        continue;
                    }

                    registrationSucceeded &= await ApplyRegistrationDefsAsync(mqttSettings, mqttApi).ConfigureAwait(false);
                }

                return registrationSucceeded;
            }
            catch (Exception exception)
            {
                Log.Error("Exception when applying registration definitions", exception);
                return false;
            }
        }

        /// <summary>
        /// Applies one settings object to every known API definition, including those with no entry
        /// in the settings dictionary. Null settings fail at once, and an exception returns false
        /// instead of propagating.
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

                var registrationSucceeded = true;

                var apidefs = MqttStateObject.Instance.GetAllApiDefinitions();
                foreach (var apidef in apidefs)
                {
                    registrationSucceeded &= await ApplyRegistrationDefsAsync(settings, apidef).ConfigureAwait(false);
                }

                return registrationSucceeded;
            }
            catch (Exception exception)
            {
                Log.Error("Exception when applying registration definitions", exception);
                return false;
            }
        }

        /// <summary>
        /// Subscribes to auto topics before publishing presence, and both must succeed. An
        /// exception is logged as a warning and returns false, leaving a later initialization to
        /// apply the definitions.
        /// </summary>
        private async Task<bool> ApplyRegistrationDefsAsync(MqttSettings settings, MqttApi defs)
        {
            try
            {
                // PA subscribes to the alerts, whether TE has successfully subscribed to them or not,
                // because otherwise it will never attempt to subscribe again, and alerts will remain
                // non-functional until the PA is restarted.
                Log.Debug($"Applying registration definitions for API ID {defs.Id}");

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
            catch (Exception exception)
            {
                Log.Warn($"Exception when applying registration definitions for API definition {defs.Id}: {exception.Message}. " +
                         $"If this happened during protocol initialization, the initialization of a new protocol will apply the definitions for {defs.Id}");
                return false;
            }
        }

        /// <summary>
        /// Registration stored the same settings under every API definition, so the copies under
        /// all the other definitions are removed by instance id before the client is torn down.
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
        /// Rate limiting is notified for every id even when no settings were removed for it.
        /// </summary>
        private static void RemoveMqttSettings(IEnumerable<string> apiIds, string apiInstanceId)
        {
            foreach (var apiId in apiIds)
            {
                var wasRemoved = MqttStateObject.Instance.TryRemoveApiSettings(apiId, apiInstanceId, out _);
                MqttStateObject.Instance.RateLimitingModule.OnApiInstanceUnregister(apiId, apiInstanceId);
                if (wasRemoved)
                {
                    Log.Debug($"API instance {apiId}:{apiInstanceId} removed");
                }
            }
        }

        /// <summary>
        /// Devices are discovered from DiscoverDevices notifications as they arrive, so explicit
        /// discovery and search only report success, and bulk import is refused.
        /// </summary>
        protected override async Task<InputNG> ProcessDiscoverDevicesAsync(InputNG msg, MqttApi apiDefinitions)
        {
            return Success("All new MQTT devices are discovered automatically");
        }

        protected override async Task<InputNG> ProcessSearchNewDevicesAsync(InputNG msg, MqttApi apiDefinitions)
        {
            return Success("All new MQTT devices are discovered automatically");
        }

        protected override async Task<InputNG> ProcessBulkImportDevicesAsync(InputNG msg, MqttApi apiDefinitions)
        {
            return Error("Bulk import is not supported: all new MQTT devices are discovered automatically");
        }

        /// <summary>
        /// The devices of this adapter are reached through its one MQTT server, so the server connection is what is
        /// reported: online when all clients are connected, offline otherwise.
        /// </summary>
        protected override async Task<InputNG> ProcessCheckDevicesConnectivityAsync(InputNG msg, MqttApi apiDefinitions)
        {
            var settings = MqttStateObject.Instance.GetSettings();
            if (settings == null)
            {
                return Error("Unable to check device connectivity: no MQTT server is registered");
            }

            // A missing connection counts as disconnected. The single server address goes into the
            // connected list when all clients are connected and into the disconnected list
            // otherwise, with the other list left null.
            var isConnected = MqttConnection?.AllClientsAreConnected() == true;
            List<string> instance = [settings.ApiIpAddress];
            SendToServerConnectionHandler(PACustomAlertHelper.BuildDeviceConnectivityUpdateMessage(apiDefinitions.Id, isConnected ? instance : null, isConnected ? null : instance), this, ConnectionType.TransactionEngine);
            return Success("Device connectivity check finished");
        }

        /// <summary>
        /// Root certificate updates are refused for this protocol, both for the Connect root and
        /// for the file store root below.
        /// </summary>
        protected override async Task<InputNG> UpdateConnectRootCertificateForProtocolInstanceAsync(InputNG msg, MqttApi apiDefinitions)
        {
            return Error("Updating the Connect root certificate is not supported for MQTT servers");
        }

        protected override async Task<InputNG> UpdateFileStoreRootCertificateForProtocolInstanceAsync(InputNG msg, MqttApi apiDefinitions)
        {
            return Error("Updating the File Store root certificate is not supported for MQTT servers");
        }

        /// <summary>
        /// Rejects a message without a device id or definition, and any request while no client
        /// exists. The parser objects are the request, the settings and the state object, in that
        /// order, and topic and payload templates resolve against them. Publish subscribes to
        /// linked response topics before publishing, so a reply that arrives at once already has a
        /// ResponseInterData entry. Notify and unknown types are errors.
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

            var setting = MqttStateObject.Instance.GetSettings();

            var objects = new List<BaseParserObject>
            {
                msg, setting, MqttStateObject.Instance
            };

            InputNG response = null;

            switch (messageDefinition.MessageType)
            {
                case MessageType.Publish:
                    {
                        if (messageDefinition is not PublishDefinition publishDef)
                        {
                            return Error("No message processing definition for message " + msg.MessageId + " found");
                        }

                        if (!await TrySubscribeForDeviceSuccessAndErrorDefinitionsAsync(msg, apiDefinitions, publishDef, objects, setting).ConfigureAwait(false))
                        {
                            return Error("Failed to subscribe for success/error response topics for device " + msg.DeviceId + " and message " + msg.MessageId);
                        }

                        // The Publish branch leaves response null; the device's answer arrives
                        // later on the linked success or error topic as an incoming message.
                        await PublishMessageAsync(publishDef, objects, setting, msg.TransactionId).ConfigureAwait(false);
                    }

                    break;

                case MessageType.Subscribe:
                    response = await SubscribeToMsgAsync(msg, messageDefinition as SubscribeDefinition, objects, msg.DeviceId, setting).ConfigureAwait(false);
                    break;

                case MessageType.Notify:
                default:
                    return Error($"Can't process {msg}, unknown operation");
            }

            return response;
        }

        private async Task PublishAsync(string topic, IList<byte> payloadBytes, int qos, bool retain)
        {
            await MqttConnection.PublishAsync(topic, payloadBytes, qos, retain).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the topic and payload and publishes them. An empty topic or template is only
        /// logged. A null payload publishes nothing without a log. A publish exception is logged
        /// and not rethrown, so the caller cannot tell whether the message went out. The payload
        /// buffer is disposed by the using block after publishing.
        /// </summary>
        private async Task PublishMessageAsync(PublishDefinition msgDefs, List<BaseParserObject> objects, MqttSettings settings, uint requestId)
        {
            var topic = MqttDataParser.GetTopic(objects, msgDefs.TopicTemplate, msgDefs.TopicParams, settings.TenantId);
            if (string.IsNullOrEmpty(topic))
            {
                Log.Error("Topic is empty");
                return;
            }

            if (!string.IsNullOrEmpty(msgDefs.PayloadTemplate))
            {
                using (var payloadBytes = JsonParserUtilsNG.GetPayloadBytes(objects, msgDefs.PayloadParams, msgDefs.PayloadTemplate, msgDefs.PayloadHandlingFlag))
                {
                    try
                    {
                        if (payloadBytes?.DataSegment is { } data)
                        {
                            var stopwatch = Stopwatch.StartNew();

                            await PublishAsync(topic, data, msgDefs.QOS, msgDefs.RetainFlag).ConfigureAwait(false);

                            stopwatch.Stop();

                            // Publish timing is measured always but only logged at debug level; at
                            // info level just the size, topic and flags are logged.
                            if (Log.IsDebugEnabled)
                            {
                                Log.Debug($"Published {payloadBytes.Length} bytes to topic {topic}, request ID {requestId}, retained {msgDefs.RetainFlag}, " +
                                          $"real time taken to publish: {stopwatch.TotalMilliseconds().Round(3)}ms");
                            }
                            else
                            {
                                Log.Info($"Published {payloadBytes.Length} bytes to topic {topic}, request ID {requestId}, retained {msgDefs.RetainFlag}");
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Error($"Failed to publish presence to {topic}: {exception.Message}");
                        return;
                    }
                }
            }
            else
            {
                Log.Error($"Unable to publish presence: Payload is empty for message definition {msgDefs.Name}");
            }
        }

        /// <summary>
        /// Publishes the definition flagged RequestProcessingFlag.Connect. It needs the Request
        /// client connected and fails when no such definition exists or the presence publish fails.
        /// </summary>
        private async Task<bool> PublishClientConnectedAsync(MqttSettings settings, MqttApi apiDefs)
        {
            if (!MqttConnection.IsClientConnected(MqttConnectionType.Request))
            {
                Log.Warn("Unable to publish presence: Request client is disconnected");
                return false;
            }

            var objects = new List<BaseParserObject>
            {
                settings, MqttStateObject.Instance
            };

            var def = apiDefs.GetPublishMessageDef(RequestProcessingFlag.Connect);
            if (def == null)
            {
                Log.Error("No Register definition is found.");
                return false;
            }

            var msgDefs = def as PublishDefinition;

            var published = await PublishPresenceAsync(msgDefs, objects, settings).ConfigureAwait(false);

            if (!published)
            {
                Log.Error("Failed to publish presence");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same topic and payload steps as PublishMessageAsync, but it reports the result: an empty
        /// topic, an empty template or a publish exception return false, while a null payload
        /// returns true without publishing.
        /// </summary>
        private async Task<bool> PublishPresenceAsync(PublishDefinition msgDefs, List<BaseParserObject> objects, MqttSettings settings)
        {
            var topic = MqttDataParser.GetTopic(objects, msgDefs.TopicTemplate, msgDefs.TopicParams, settings.TenantId);
            if (string.IsNullOrEmpty(topic))
            {
                Log.Error("Topic is empty");
                return false;
            }

            if (!string.IsNullOrEmpty(msgDefs.PayloadTemplate))
            {
                using (var payloadBytes = JsonParserUtilsNG.GetPayloadBytes(objects, msgDefs.PayloadParams, msgDefs.PayloadTemplate, msgDefs.PayloadHandlingFlag))
                {
                    try
                    {
                        if (payloadBytes?.DataSegment is { } data)
                        {
                            await PublishAsync(topic, data, msgDefs.QOS, msgDefs.RetainFlag).ConfigureAwait(false);
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Error($"Failed to publish presence to {topic}: {exception.Message}");
                        return false;
                    }
                }
            }
            else
            {
                Log.Error($"Unable to publish presence: Payload is empty for message definition {msgDefs.Name}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Skips topics that already have a record, and picks the client type from the definition.
        /// Nothing is subscribed when that client is disconnected. Retained topics and automatic
        /// alert topics with no device are not subscribed on cluster workers. The record is written
        /// before the broker subscribe so a message arriving right after subscribing finds it. Only
        /// the device-bound branch stores DeviceId, which GetSubscribedTopicsForDevices needs for
        /// per-device unsubscribes.
        /// </summary>
        private async Task SubscribeAsync(string apiId, SubscribeDefinition def, string topic, string deviceId)
        {
            if (ResponseInterData.ContainsKey(topic))
            {
                Log.Debug($"Already subscribed to topic {topic}");
                return;
            }

            var connectionType = GetMqttConnectionTypeForDefinition(def);
            if (!MqttConnection.IsClientConnected(connectionType))
            {
                Log.Error($"Unable to subscribe to {topic}: {connectionType} client is disconnected");
                return;
            }

            if (def.Retained || (def.AlertsSubsctiption && def.AutoSubscribe && string.IsNullOrWhiteSpace(deviceId)))
            {
                if (IsClusterWorkerPa())
                {
                    Log.Warn("PA cluster member is not the boss of the MQTT cluster, will not subscribe to client monitoring topics");
                    return;
                }
                ResponseInterData[topic] = new IncomingMessageHandlingInfo { MsgDef = def, ApiId = apiId, ConnectionType = connectionType };
                await MqttConnection.SubscribeAsync(topic, def.QOS, connectionType).ConfigureAwait(false);
            }
            else
            {
                ResponseInterData[topic] = new IncomingMessageHandlingInfo { MsgDef = def, ApiId = apiId, ConnectionType = connectionType, DeviceId = deviceId };
                await MqttConnection.SubscribeAsync(topic, def.QOS, connectionType).ConfigureAwait(false);
            }
        }

        private Task UnsubscribeAsync(string topic, MqttConnectionType connectionType) => UnsubscribeAsync([topic], connectionType);

        /// <summary>
        /// Unsubscribes at the broker first and then drops the local records, logging only topics
        /// that had one. A null array does nothing.
        /// </summary>
        private async Task UnsubscribeAsync(string[] topics, MqttConnectionType connectionType)
        {
            if (topics == null)
            {
                return;
            }

            await MqttConnection.UnsubscribeAsync(topics, connectionType).ConfigureAwait(false);

            foreach (var topic in topics)
            {
                if (ResponseInterData.TryRemove(topic, out var info))
                {
                    Log.Info($"Successfully unsubscribed from topic {topic}, API id {info.ApiId}, msg def {info.MsgDef.Name}");
                }
            }
        }

        /// <summary>
        /// Cluster workers subscribe to no auto topics but still report success. Otherwise each
        /// auto-subscribe definition gets a topic built from the settings and state. The result is
        /// always true because SubscribeAsync only logs when it skips a topic.
        /// </summary>
        private async Task<bool> SubscribeToAutoTopicsAsync(MqttSettings settings, MqttApi apidefs)
        {
            var objects = new List<BaseParserObject>
            {
                settings, MqttStateObject.Instance
            };

            if (IsClusterWorkerPa())
            {
                Log.Debug("Cluster protocol adapter is a cluster worker, will not subscribe for automatic topics");
                return true;
            }

            foreach (var def in apidefs.GetSubscribeDefinitions().Where(s => s.AutoSubscribe))
            {
                var topic = MqttDataParser.GetTopic(objects, def.TopicTemplate, def.TopicParams, settings.TenantId);
                await SubscribeAsync(apidefs.Id, def, topic, null).ConfigureAwait(false);
            }

            return true;
        }

        /// <summary>
        /// Subscribes the linked success definition and then the linked error definition, each only
        /// when named. Only a reply whose MessageId is "Error" fails the request; a null reply from
        /// an auto-subscribed definition counts as success.
        /// </summary>
        private async Task<bool> TrySubscribeForDeviceSuccessAndErrorDefinitionsAsync(
            InputNG msg, MqttApi apidefs, PublishDefinition publishDef, List<BaseParserObject> objList, MqttSettings settings)
        {
            if (!string.IsNullOrEmpty(publishDef.LinkedSuccessSubscribeDefinition))
            {
                if ((await SubscribeForCommandResponseAsync(msg, apidefs, publishDef.LinkedSuccessSubscribeDefinition, objList, settings).ConfigureAwait(false))?.MessageId == "Error")
                {
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(publishDef.LinkedErrorSubscribeDefinition))
            {
                if ((await SubscribeForCommandResponseAsync(msg, apidefs, publishDef.LinkedErrorSubscribeDefinition, objList, settings).ConfigureAwait(false))?.MessageId == "Error")
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns an Error when the named definition is missing or is not a subscribe definition.
        /// Auto-subscribed definitions were already subscribed at registration, so for them this
        /// returns null without subscribing again.
        /// </summary>
        private async Task<InputNG> SubscribeForCommandResponseAsync(
            InputNG msg, MqttApi apidefs, string subscribeDefName, List<BaseParserObject> objList, MqttSettings settings)
        {
            InputNG response = null;

            if (apidefs.GetMessageDef(subscribeDefName) is not SubscribeDefinition subscribeDef)
            {
                return Error($"Empty subscribe definition for message {msg.MessageId}");
            }

            if (!subscribeDef.AutoSubscribe)
            {
                response = await SubscribeToMsgAsync(msg, subscribeDef, objList, msg.DeviceId, settings).ConfigureAwait(false);
            }

            return response;
        }

        /// <summary>
        /// Fails only on an empty topic. Success is returned even when SubscribeAsync skipped the
        /// topic because the client was disconnected or the adapter is a cluster worker.
        /// </summary>
        private async Task<InputNG> SubscribeToMsgAsync(InputNG msg, SubscribeDefinition msgDefs, List<BaseParserObject> objects, string deviceId, MqttSettings settings)
        {
            var topic = MqttDataParser.GetTopic(objects, msgDefs.TopicTemplate, msgDefs.TopicParams, settings.TenantId);
            if (string.IsNullOrEmpty(topic))
            {
                return Error($"Empty response subscription topic for message {msg}");
            }

            await SubscribeAsync(msg.ApiId, msgDefs, topic, deviceId).ConfigureAwait(false);
            return Success("Success");
        }

        /// <summary>
        /// Needs registered settings and a connected Alert client, then subscribes each API
        /// definition's automatic alert topics. Exceptions are logged and not rethrown.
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

                var apiDefinitions = MqttStateObject.Instance.GetAllApiDefinitions();
                foreach (var apidefs in apiDefinitions)
                {
                    await SubscribeToAutoAlertsAsync(apidefs.Id).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                Log.Error("Exception when subscribing to all automatic alert topics", exception);
            }
        }

        /// <summary>
        /// Topics are built from the state object alone; the settings are read only for the tenant
        /// id.
        /// </summary>
        private async Task SubscribeToAutoAlertsAsync(string apiId)
        {
            var objList = new List<BaseParserObject> { MqttStateObject.Instance };
            var settings = MqttStateObject.Instance.GetSettings();
            var apidefs = MqttStateObject.Instance.GetApiDefinitions(apiId);

            foreach (var def in apidefs.GetSubscribeDefinitions().Where(s => s.AlertsSubsctiption && s.AutoSubscribe))
            {
                var topic = MqttDataParser.GetTopic(objList, def.TopicTemplate, def.TopicParams, settings.TenantId);
                await SubscribeAsync(apidefs.Id, def, topic, null).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Covers alert definitions that are not auto-subscribed, meaning the per-device ones. A
        /// synthetic Alert message carrying the device id lets topic templates include it, and the
        /// device id is stored on each record for later per-device unsubscribes.
        /// </summary>
        private async Task SubscribeToDeviceAlertsAsync(string deviceId, string apiId)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                Log.Debug("Empty device id, subscription request is ignored.");
                return;
            }

            var objList = new List<BaseParserObject> { new InputNG("Alert") { DeviceId = deviceId }, MqttStateObject.Instance };
            var settings = MqttStateObject.Instance.GetSettings();
            var apidefs = MqttStateObject.Instance.GetApiDefinitions(apiId);

            foreach (var def in apidefs.GetSubscribeDefinitions().Where(s => s.AlertsSubsctiption && s.AutoSubscribe == false))
            {
                var topic = MqttDataParser.GetTopic(objList, def.TopicTemplate, def.TopicParams, settings.TenantId);
                await SubscribeAsync(apidefs.Id, def, topic, deviceId).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The Alert client is checked before every device, so a disconnect midway stops the loop
        /// instead of failing on each remaining device.
        /// </summary>
        private async Task SubscribeToAllDeviceAlertsAsync()
        {
            try
            {
                Log.Info($"Subscribing to device alerts for all {Devices.Count} devices");

                foreach (var device in Devices.Values)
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
            catch (Exception exception)
            {
                Log.Error("Exception when subscribing to alerts for all devices", exception);
            }
        }

        private async Task SubscribeToAllRetainedMessagesAsync()
        {
            var settings = MqttStateObject.Instance.GetSettings();
            if (settings == null)
            {
                return;
            }

            Log.Debug("Subscribing to all retained message topics");

            var apiDefinitions = MqttStateObject.Instance.GetAllApiDefinitions();
            foreach (var apidefs in apiDefinitions)
            {
                await SubscribeToRetainedMessagesAsync(settings, apidefs).ConfigureAwait(false);
            }

            Log.Info("Finished subscribing to all retained message topics");
        }

        /// <summary>
        /// Only definitions that are both auto-subscribed and retained are subscribed, and they go
        /// to the Retained client.
        /// </summary>
        private async Task SubscribeToRetainedMessagesAsync(MqttSettings settings, MqttApi apidefs)
        {
            var objList = new List<BaseParserObject> { settings, MqttStateObject.Instance };

            try
            {
                foreach (var def in apidefs.MessageDefinitionsById.Values.Where(d => d.MessageType == MessageType.Subscribe))
                {
                    if (def is not SubscribeDefinition msgDef || !msgDef.AutoSubscribe || !msgDef.Retained)
                    {
                        continue;
                    }

                    var topic = MqttDataParser.GetTopic(objList, msgDef.TopicTemplate, msgDef.TopicParams, settings.TenantId);
                    await SubscribeAsync(apidefs.Id, msgDef, topic, null).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                Log.Error("Exception when unsubscribing from retained message topics", exception);
            }
        }

        /// <summary>
        /// Unsubscribes every topic recorded for the Response client; the next two methods do the
        /// same for the Alert and Retained clients.
        /// </summary>
        private async Task UnsubscribeFromAllDeviceResponsesAsync()
        {
            Log.Debug("Unsubscribing from all device responses");

            var topicsToUnsubscribe = GetSubscribedTopicsByType(MqttConnectionType.Response);
            await UnsubscribeAsync(topicsToUnsubscribe, MqttConnectionType.Response).ConfigureAwait(false);
            
            Log.Info("Finished unsubscribing from all device responses");
        }

        private async Task UnsubscribeFromAllAlertsAsync()
        {
            Log.Debug("Unsubscribing from all alert topics");

            var topicsToUnsubscribe = GetSubscribedTopicsByType(MqttConnectionType.Alert);
            await UnsubscribeAsync(topicsToUnsubscribe, MqttConnectionType.Alert).ConfigureAwait(false);
            
            Log.Info("Finished unsubscribing from all alert topics");
        }

        private async Task UnsubscribeFromAllRetainedMessagesAsync()
        {
            Log.Debug("Unsubscribing from all device responses");

            var topicsToUnsubscribe = GetSubscribedTopicsByType(MqttConnectionType.Retained);
            await UnsubscribeAsync(topicsToUnsubscribe, MqttConnectionType.Retained).ConfigureAwait(false);
            
            Log.Info("Finished unsubscribing from all retained message topics");
        }

        /// <summary>
        /// Returns a snapshot array, so callers can remove records while walking it.
        /// </summary>
        private string[] GetSubscribedTopicsByType(MqttConnectionType connectionType)
        {
            return ResponseInterData.Where(kvp => kvp.Value.ConnectionType == connectionType).Select(kvp => kvp.Key).ToArray();
        }

        /// <summary>
        /// Only records bound to a device are considered. For devices {d1} and records
        /// a(Response,d1), b(Alert,d1), c(Alert,d2), the result is {Response:[a], Alert:[b]}.
        /// </summary>
        private Dictionary<MqttConnectionType, string[]> GetSubscribedTopicsForDevices(ICollection<string> devices)
        {
            return ResponseInterData
                .Where(kvp => !string.IsNullOrWhiteSpace(kvp.Value.DeviceId) && devices.Contains(kvp.Value.DeviceId))
                .GroupBy(kvp => kvp.Value.ConnectionType)
                .ToDictionary(g => g.Key, g => g.Select(kvp => kvp.Key).ToArray());
        }

        /// <summary>
        /// Retained wins over the alert flag: a retained alert definition goes to the Retained
        /// client, a plain alert to Alert, and everything else to Response.
        /// </summary>
        private static MqttConnectionType GetMqttConnectionTypeForDefinition(SubscribeDefinition subscribeDef)
        {
            if (subscribeDef.Retained)
            {
                return MqttConnectionType.Retained;
            }
            
            return !subscribeDef.AlertsSubsctiption 
                ? MqttConnectionType.Response 
                : MqttConnectionType.Alert;
        }

        /// <summary>
        /// False whenever the adapter is not in a cluster, so a standalone adapter behaves like a
        /// boss for subscription decisions.
        /// </summary>
        private static bool IsClusterWorkerPa()
        {
            return MqttStateObject.Instance.IsPartOfCluster && MqttStateObject.Instance.ClusterSettings.ClusterRole == ClusterPaRole.Worker;
        }

        private static bool IsClusterBossPa()
        {
            return MqttStateObject.Instance.IsPartOfCluster && MqttStateObject.Instance.ClusterSettings.ClusterRole == ClusterPaRole.Boss;
        }

        /// <summary>
        /// Returns an empty tenant id when the settings do not use one. Otherwise a non-blank
        /// fallback tenant id wins over the state's TenantId: fallback "t2" with TenantId "t1"
        /// gives "t2", and a blank fallback gives "t1".
        /// </summary>
        private static string GetTenantIdOrEmpty(MqttSettings settings)
        {
            if (!settings.UseTenantId)
            {
                return string.Empty;
            }

            var fallbackTenantId = MqttStateObject.Instance.FallbackTenantId;
            return string.IsNullOrWhiteSpace(fallbackTenantId) 
                ? MqttStateObject.Instance.TenantId 
                : fallbackTenantId;
        }

        /// <summary>
        /// Starts the configured number of readers on each channel. All readers of a channel share
        /// it, so when the count is above one, messages from that channel are handled concurrently
        /// and can finish out of arrival order.
        /// </summary>
        private void StartQueueProcessingTasks()
        {
            Log.Info($"Starting {NumIncomingMessageProcessingTasks} incoming message queue processing tasks and {NumRetainedMessageProcessingTasks} retained message queue processing tasks");
            
            for (var i = 0; i < NumIncomingMessageProcessingTasks; i++)
            {
                var task = Task.Run(async () =>
                {
                    await ProcessInQueueAsync(IncomingMessageChannel, MainHandlerCts.Token).ConfigureAwait(false);
                });
                
                QueueTasks.Add(task);
            }
            
            for (var i = 0; i < NumRetainedMessageProcessingTasks; i++)
            {
                var task = Task.Run(async () =>
                {
                    await ProcessInQueueAsync(RetainedMessageChannel, MainHandlerCts.Token).ConfigureAwait(false);
                });
                
                QueueTasks.Add(task);
            }
        }
        
        /// <summary>
        /// Reads one message at a time until cancelled. Cancellation or disposal ends the loop,
        /// while NotSupportedException is logged with the queue size and reading continues.
        /// </summary>
        private async Task ProcessInQueueAsync(ChannelReader<MqttResponseData> queue, CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    var msgData = await queue.ReadAsync(ct).ConfigureAwait(false);
                    await HandleReceivedMqttMessageAsync(msgData.Message, msgData.Topic).ConfigureAwait(false);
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
                    // If no more worker threads can be created (NotSupportedException) runtime will throw NotSupportedException at the first attempt of publishing at TaskQueue/Channel
                    Log.Error($"Failed to process a message; no more threads {ex}, queue size {queue.Count}");
                }
            }

            Log.Info($"Stopping to read from a queue of incoming messages. queue size {queue.Count}");
        }

        /// <summary>
        /// Only enqueues. The retained flag picks the channel, and because the channels are
        /// unbounded the write completes at once unless the handler token is cancelled. The return
        /// value is always true.
        /// </summary>
        public async Task<bool> HandleMessageAsync(MqttResponseData data, IListenerManager sender)
        {
            var queue = GetMessageQueue(data.IsRetainedMessage);
            
            await queue.Writer.WriteAsync(data, MainHandlerCts.Token).ConfigureAwait(false);

            Log.Info($"Received topic: {data.Topic}, number of message bytes: {data.Message.Length}, queue size ({(data.IsRetainedMessage ? "retained" : "incoming")}): {queue.Reader.Count}");

            return true;
        }

        /// <summary>
        /// Full path for one queued message: find the subscription record for the topic, parse the
        /// JSON, choose the notify definition, drop filtered alerts, run MqttDataParser and build
        /// the outgoing message. Parse and handling exceptions become Error messages that are still
        /// forwarded with the API id, unless the transaction has already expired.
        /// </summary>
        private async Task HandleReceivedMqttMessageAsync(byte[] msg, string topic)
        {
            InputNG processedMsg = null;
            string apiId = string.Empty;

            // Processing-start timing is signalled before any checks, and the metrics travel with
            // the outgoing message built in GetMessageFromNotification.
            var paToMsMessageMetrics = new PAtoMSMessageMetrics();
            paToMsMessageMetrics.SignalResponseOrAlertMessageProcessingStart();

            try
            {
                if (msg == null)
                {
                    Log.Error("Empty payload or topic in a received message");
                    return;
                }

                Log.Debug($"Processing received message on topic {topic} with length {msg.Length} bytes");

                // A topic with no record, neither exact nor through a unique wildcard match, is
                // dropped with nothing sent.
                if (!TryGetMessageHandlingInfo(topic, out var info))
                {
                    Log.Error($"Message definition for messages from topic {topic} not found.");
                    return;
                }

                apiId = info.ApiId;


                if (string.IsNullOrEmpty(topic) || msg == null)
                {
                    Log.Error("null message or topic.");
                    return;
                }

                JsonNode jsonUpdated;

                (double validJsonStartIndex, double validJsonEndIndex) = JsonSerializerUtilities.FindValidJsonIndex(msg);

                // Only the slice reported by FindValidJsonIndex is checked for the printer-state
                // marker and parsed.
                if (IsMessageFromTSCPrinterState(msg.AsSpan((int)validJsonStartIndex, (int)validJsonEndIndex), out var msgString))
                {
                    // TSC printer state messages may contain a duplicate "Printer_Cutter_Counter" field
                    jsonUpdated = JsonNode.Parse(RemoveDuplicateKey(msgString));
                }
                else
                {
                    jsonUpdated = JsonNode.Parse(msg.AsSpan((int)validJsonStartIndex, (int)validJsonEndIndex));
                }

                var def = GetNotificationDefinition(info, jsonUpdated, out bool filterOutAlert);
                if (filterOutAlert)
                {
                    Log.Debug($"Message received on topic {topic} has been filtered out");
                    return;
                }

                if (def != null)
                {
                    // Fresh objects for each message; MqttDataParser fills them with extracted
                    // fields such as the device id, which PrepareMessageAsync and
                    // GetMessageFromNotification read back from this list.
                    var objs = new List<BaseParserObject> { new InputNG("Alert"), MqttStateObject.Instance.GetSettings() };
                    if (MqttApiDefinitionsUsingBufferedStatusMessages.Contains(apiId))
                    {
                        objs.Add(new AgentAndLinkedDeviceInfo());
                    }

                    List<DiscoveredDevice> newDevices = null;
                    // newDevices is filled by the parser and is only used for DiscoverDevices
                    // notifications.
                    var state = MqttDataParser.Parse(jsonUpdated, def, objs, out newDevices);
                    processedMsg = state.IsError
                        ? Error(state.ErrorMsg)
                        : await PrepareMessageAsync(topic, apiId, def, state, newDevices, objs, paToMsMessageMetrics).ConfigureAwait(false);
                }
                else if (Log.IsDebugEnabled)
                {
                    Log.Debug($"No interpretation is found for the message {Encoding.UTF8.GetString(msg)}");
                }
                
            }
            catch (JsonException ex)
            {
                processedMsg = Error($"Invalid json in response message:", ex);
            }
            catch (Exception ex)
            {
                processedMsg = !string.IsNullOrEmpty(ex.Source) && ex.Source == "System.Text.Json"
                    ? Error($"Exception when parsing json response message", ex)
                    : Error($"Exception when handling response message", ex);
            }

            if (processedMsg != null)
            {
                // A reply that arrives after its transaction expired is counted as a timeout and
                // not forwarded.
                if (MessageExpirationHandler.DisposeInfoAndCheckIfExpired(processedMsg.TransactionId, out var messageExpirationInfo))
                {
                    Log.Error($"Dropping transaction {processedMsg.TransactionId} with " +
                              $"message ID: {processedMsg.MessageId} from device: {processedMsg.DeviceId} " +
                              $"since the response was received after expiration time");

                    StatisticsService.Instance.SignalTransactionTimeout();
                }
                else
                {
                    processedMsg.ApiId = apiId;
                    SendToServerConnectionHandler(processedMsg, this);
                }
            }
            else
            {
                Log.Debug($"Message from topic {topic} ignored");
            }
        }

        /// <summary>
        /// Discovery notifications update devices and send statuses through NewDeviceHelper and
        /// return null. Disconnect notifications send one disconnected status and return null.
        /// Every other flag builds a message for the server, which is stamped with the registered
        /// server address.
        /// </summary>
        private async Task<InputNG> PrepareMessageAsync(string topic, string apiId, NotifyDefinition def, ResponseState state,
            List<DiscoveredDevice> newDevices, List<BaseParserObject> objs, PAtoMSMessageMetrics paToMsMessageMetrics)
        {
            InputNG returnMsg = null;

            var agentLinkedDeviceInfo = objs?.FirstOrDefault(o => o is AgentAndLinkedDeviceInfo) as AgentAndLinkedDeviceInfo;

            switch (def.ProcessingFlag)
            {

                case NotificationProcessingFlag.DiscoverDevices:
                    await ProcessNewDeviceListAsync(newDevices, apiId, agentLinkedDeviceInfo).ConfigureAwait(false);
                    break;

                // A disconnect goes through the buffered module only for buffered API ids with
                // agent info and a device already in Devices; otherwise the status is written
                // directly.
                case NotificationProcessingFlag.Disconnect:
                    Log.Debug("Disconnect message received.");
                    var parsedMsg = objs?.FirstOrDefault(o => o is InputNG) as InputNG;
                    if (parsedMsg != null && !string.IsNullOrEmpty(parsedMsg.DeviceId))
                    {
                        var discoveredDevice = new DiscoveredDevice(parsedMsg.DeviceId, null, apiId, true)
                        {
                            ApiInstanceAddress = MqttStateObject.Instance.GetSettings().ApiIpAddress
                        };
                        if (MqttApiDefinitionsUsingBufferedStatusMessages.Contains(apiId) &&
                            agentLinkedDeviceInfo != null && 
                            Devices.ContainsKey(discoveredDevice.Id))
                        {
                            MqttStateObject.Instance.BufferedStatusMsgModule.Value
                                .ProcessDisconnectedMessage(discoveredDevice.Id, agentLinkedDeviceInfo, discoveredDevice);
                        }
                        else
                        {
                            await WriteDeviceStatusUpdateAsync(discoveredDevice).ConfigureAwait(false);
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
        /// A list whose single entry is the adapter's own id is skipped; when that id appears in a
        /// longer list it is processed like any other entry. Each valid device is recorded, gets
        /// its per-device alert subscriptions and has its status sent. One device's exception is
        /// logged without stopping the others.
        /// </summary>
        private async Task ProcessNewDeviceListAsync(List<DiscoveredDevice> newDevices, string apiId, AgentAndLinkedDeviceInfo agentLinkedDeviceInfo)
        {
            if (newDevices == null || newDevices.Count == 0)
            {
                Log.Debug("No new devices to process");
                return;
            }

            if (newDevices.Count == 1 && newDevices[0].Id == MqttStateObject.Instance.ComponentId)
            {
                Log.Debug($"The device {newDevices[0].Id} is PA itself, skip.");
                return;
            }

            foreach (var item in newDevices)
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

                    Devices[item.Id] = new DeviceInfo(item.Id, item.Type, item.ApiId);

                    await SubscribeToDeviceAlertsAsync(item.Id, item.ApiId).ConfigureAwait(false);

                    if (MqttApiDefinitionsUsingBufferedStatusMessages.Contains(apiId) && agentLinkedDeviceInfo != null)
                    {
                        MqttStateObject.Instance.BufferedStatusMsgModule.Value
                            .ProcessConnectedMessage(item.Id, agentLinkedDeviceInfo, item);
                    }
                    else
                    {
                        await WriteDeviceStatusUpdateAsync(item).ConfigureAwait(false);
                    }
                }
                catch (Exception exception)
                {
                    Log.Error($"Exception when processing new device with ID {item?.Id}, type {item?.Type}", exception);
                }
            }
        }

        /// <summary>
        /// Relies on NewDeviceHelper having been built by Start or by a teardown; the buffered
        /// module's event handlers call this as well.
        /// </summary>
        private async Task WriteDeviceStatusUpdateAsync(DiscoveredDevice newDevice)
        {
            await NewDeviceHelper.WriteDeviceToChannelAsync(newDevice).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes the transaction, device and operation fields from the parsed message. A
        /// TopicClientIdRegex, when set, replaces the device id with the whole regex match on the
        /// topic, for example "[^/]+$" on "devices/abc/resp" gives "resp"; a failed match keeps the
        /// parsed id. A message still without a device id is dropped.
        /// </summary>
        private InputNG GetMessageFromNotification(string topic, string apiId, NotifyDefinition def, ResponseState state, List<BaseParserObject> objs, PAtoMSMessageMetrics paToMsMessageMetrics)
        {
            uint transactionId = 0;
            string deviceId = string.Empty;
            string operationId;
            string operationResult;

            if (objs?.FirstOrDefault(o => o is InputNG) is InputNG parsedMsg)
            {
                // The transaction id is copied only when the parsed message has a MessageId;
                // otherwise it stays 0.
                if (parsedMsg.MessageId != null)
                {
                    transactionId = parsedMsg.TransactionId;
                }
                deviceId = parsedMsg.DeviceId;
                operationId = parsedMsg.OperationId;
                operationResult = parsedMsg.OperationResult;
            }
            else
            {
                Log.Error($"Message {def.Name} should have a transaction id, but doesn't");
                return null;
            }

            if (!string.IsNullOrEmpty(def.TopicClientIdRegex))
            {
                var match = TopicClientIdRegexes
                    .GetOrAdd(def.TopicClientIdRegex, _ => new Regex(def.TopicClientIdRegex, RegexOptions.None, RegexMatchTimeout.Default))
                    .Match(topic);

                if (match.Success)
                {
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

            var paToMsMessageType = PAToMSMessageType.SuccessResponse;

            // Plain notifications become alerts under a newly issued transaction id instead of
            // reusing the parsed one.
            if (def.ProcessingFlag == NotificationProcessingFlag.Notification)
            {
                transactionId = TransactionHelper.GetTransactionId(); // Publish an alert with new transaction not to confuse the server
                paToMsMessageType = PAToMSMessageType.Alert;
            }

            var messageName = def.Name;
            // A parser error message renames the outgoing message to "Error" and marks it as an
            // error response, even for a notification.
            if (!string.IsNullOrEmpty(state.ErrorMsg))
            {
                messageName = "Error";
                paToMsMessageType = PAToMSMessageType.ErrorResponse;
            }

            paToMsMessageMetrics.PAToMSMessageType = paToMsMessageType;

            // An unknown device leaves DeviceType null instead of failing.
            Devices.TryGetValue(deviceId, out var deviceInfo);

            var returnMsg = new InputNG(messageName)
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

            // Only successful replies to commands carry a connected status; alerts and errors do
            // not.
            if (!state.IsError && def.ProcessingFlag != NotificationProcessingFlag.Notification)
            {
                returnMsg.SetConnectionStatus(ConnectionStatusEvent.ConnectedMessage);
            }
            
            return returnMsg;
        }

        /// <summary>
        /// A subscription with exactly one notification always uses it, whatever the payload holds.
        /// With several, each recorded tag path is read from the JSON in order, and the first value
        /// that maps to a notify definition wins: path "$.type" with {"type":"status"} and a
        /// "status" entry selects that entry. No match returns null, and the message is ignored.
        /// </summary>
        private static NotifyDefinition GetNotificationDefinition(IncomingMessageHandlingInfo info, JsonNode json, out bool filterOutAlert)
        {
            filterOutAlert = false;

            var apiDefinitions = MqttStateObject.Instance.GetApiDefinitions(info.ApiId);
            if (info.MsgDef.Notifications.Count == 1)
            {
                var notifyDef = apiDefinitions.GetMessageDef(info.MsgDef.Notifications[0]) as NotifyDefinition;
                filterOutAlert = AlertShouldBeFilteredOut(notifyDef, info.MsgDef, json);
                return notifyDef;
            }

            foreach (var messageTagPath in info.MsgDef.AllNotifyDefinitionMessageTagPaths)
            {
                var messageTag = json.SelectToken(messageTagPath)?.ToString();
                if (!string.IsNullOrWhiteSpace(messageTag) && info.MsgDef.MessageTagsToNotifyDefinitions.TryGetValue(messageTag, out var notifyDef))
                {
                    Log.Debug($"Selected {notifyDef.MessageTagPath} from message");
                    filterOutAlert = AlertShouldBeFilteredOut(notifyDef, info.MsgDef, json);
                    return notifyDef;
                }
            }

            return null;
        }

        /// <summary>
        /// True only when the notification names a filterable id path, the subscription has a
        /// non-empty filter, and the value at that path is in the filter: filter ["42"] with value
        /// "42" drops the alert.
        /// </summary>
        private static bool AlertShouldBeFilteredOut(NotifyDefinition notification, SubscribeDefinition subscribeDefinition, JsonNode json)
        {
            var alertIdFilter = subscribeDefinition.AlertIdFilter;
            if (!string.IsNullOrWhiteSpace(notification.FilterableAlertIdPath) &&
                alertIdFilter != null && alertIdFilter.Count > 0 && json != null)
            {
                var filterableAlertId = json.SelectToken(notification.FilterableAlertIdPath)?.ToString();
                if (!string.IsNullOrWhiteSpace(filterableAlertId) && alertIdFilter.Contains(filterableAlertId))
                {
                    return true;
                }
            }

            return false;
        }

        private Channel<MqttResponseData> GetMessageQueue(bool isForRetainedMessages)
        {
            return isForRetainedMessages ? RetainedMessageChannel : IncomingMessageChannel;
        }

        /// <summary>
        /// Exact key first, then the cached wildcard key, then a scan of every wildcard key where
        /// "#" matches any topic. Only a single match is accepted and cached. With "a/+/status" and
        /// "a/#" both subscribed, "a/b/status" matches twice, is logged and is dropped. A cached
        /// key whose record was removed fails the second lookup and falls through to a new scan.
        /// </summary>
        private bool TryGetMessageHandlingInfo(string topic, out IncomingMessageHandlingInfo info)
        {
            if (ResponseInterData.TryGetValue(topic, out info))
            {
                return true;
            }

            if (FullTopicToWildcardTopicMapping.TryGetValue(topic, out var wildcardTopic) &&
                ResponseInterData.TryGetValue(wildcardTopic, out info))
            {
                return true;
            }

            var allMatching = new List<IncomingMessageHandlingInfo>();

            foreach (var definition in ResponseInterData)
            {
                if (!definition.Key.Contains('#') && !definition.Key.Contains('+'))
                {
                    continue;
                }

                if (definition.Key.Equals("#"))
                {
                    allMatching.Add(definition.Value);
                    wildcardTopic = definition.Key;
                }
                else if (MqttHelper.IsMatchingTopic(topic, definition.Key))
                {
                    allMatching.Add(definition.Value);
                    wildcardTopic = definition.Key;
                }
            }

            if (allMatching.Count == 1)
            {
                info = allMatching[0];

                // Add a wildcard mapping for this topic before we return back the right info
                FullTopicToWildcardTopicMapping.AddOrUpdate(topic, wildcardTopic, (_, _) => wildcardTopic);
                return true;
            }

            if (allMatching.Count > 1)
            {
                Log.Error($"{allMatching.Count} definitions with the same topic {topic} detected.");
            }

            return false;
        }

        /// <summary>
        /// Records for the disconnected client's topics are dropped so that resubscribing after
        /// reconnect is not skipped by the already-subscribed check in SubscribeAsync. Only the
        /// first disconnection sends an alert.
        /// </summary>
        public async Task OnClientDisconnectAsync(IListenerManager sender, EventArgs e)
        {
            if (e is not MqttDisconnectOrReconnectEventArgs disconnectEventArgs)
            {
                Log.Error($"Unable to interpret disconnect event arguments: {e}");
                return;
            }

            RemoveIncomingMessageHandlingInfoByConnectionType(disconnectEventArgs.ConnectionType);

            if (disconnectEventArgs.IsFirstDisconnection)
            {
                await SendClientDisconnectOrReconnectAlertsAsync(isDisconnection: true).ConfigureAwait(false);
            }
        }

        private void RemoveIncomingMessageHandlingInfoByConnectionType(MqttConnectionType connectionType)
        {
            foreach (var subscribedTopic in GetSubscribedTopicsByType(connectionType))
            {
                ResponseInterData.TryRemove(subscribedTopic, out _);
            }
        }

        /// <summary>
        /// Reapplies auto-subscriptions and the presence publish for registered APIs. When the
        /// Alert client returns, per-device alert subscriptions are rebuilt on a separate task that
        /// is not awaited. The reconnect alert is sent only on the last reconnection.
        /// </summary>
        public async Task OnClientReconnectAsync(IListenerManager sender, EventArgs e)
        {
            if (e is not MqttDisconnectOrReconnectEventArgs reconnectEventArgs)
            {
                Log.Error($"Unable to interpret reconnect event arguments: {e}");
                return;
            }

            await ApplyRegistrationDefsOnlyForRegisteredApiDefsAsync().ConfigureAwait(false);

            if (reconnectEventArgs.ConnectionType == MqttConnectionType.Alert)
            {
                Task.Run(SubscribeToAllDeviceAlertsAsync);
            }

            if (reconnectEventArgs.IsLastReconnection)
            {
                await SendClientDisconnectOrReconnectAlertsAsync(isDisconnection: false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends one alert message for each message PACustomAlertHelper builds for the registered
        /// server address and every API definition id.
        /// </summary>
        private async Task SendClientDisconnectOrReconnectAlertsAsync(bool isDisconnection)
        {
            var settings = MqttStateObject.Instance.GetSettings();
            var registeredApiDefs = MqttStateObject.Instance.GetAllApiDefinitions();

            foreach (var apiInstanceAlert in PACustomAlertHelper.CreateApiInstanceAlertMessages(
                         settings.ApiIpAddress,
                         registeredApiDefs.Select(apiDef => apiDef.Id),
                         isDisconnection))
            {
                SendToServerConnectionHandler(apiInstanceAlert, this, ConnectionType.TransactionEngine);
            }
        }

        /// <summary>
        /// The helper forwards its messages to the server connection handler and uses the system
        /// clock.
        /// </summary>
        private NewDeviceHelper BuildNewDeviceHelper()
        {
            return new NewDeviceHelper(
                MqttStateObject.Instance.NewDeviceSettings,
                msg => SendToServerConnectionHandler(msg, this),
                TimeProvider.System);
        }

        /// <summary>
        /// Subscription record stored in ResponseInterData per topic; DeviceId is set only for
        /// device-bound subscriptions and stays null for automatic and retained ones.
        /// </summary>
        private class IncomingMessageHandlingInfo
        {
            public string ApiId { get; set; }

            public SubscribeDefinition MsgDef { get; set; }

            public MqttConnectionType ConnectionType { get; set; }

            public string DeviceId { get; set; }
        }

        /// <summary>
        /// Immutable record of a discovered device, kept in Devices so outgoing messages can carry
        /// its type and reconnects can re-subscribe its alerts.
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
