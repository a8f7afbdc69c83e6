/*
 * Connects SNMP devices to the base message pipeline. Registration, subnet search and bulk import
 * each discover a device with the API's Discover definition, subscribe it to the service messages
 * that definition names, and make sure the trap listener covers its address; search and bulk
 * import also store the settings in the shared SnmpStateObject and register rate limiting.
 * Searches, connectivity checks, get/set requests and file, firmware and certificate transfers run
 * in background tasks, so a request gets an immediate acknowledgement or a later reply. Devices
 * found by search or import are queued per address and flushed as batched NewDevices messages by a
 * three-second timer loop started in Start, while transfer outcomes go out as alert messages.
 */
using BlushingPenguin.JsonPath;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Snmp.Utilities;
using Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.Definitions;
using Dratavo.Connect.Protocols.Stacks.Snmp.Utilities.SnmpEngine;
using Dratavo.Connect.Protocols.Stacks.Snmp.Zebra;
using Dratavo.Connect.Protocols.Utilities.Messages;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using Dratavo.Connect.Protocols.Utilities.PADefinitions;
using Dratavo.Connect.Protocols.Utilities.SnmpDiscoverer;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.Protocols.Stacks.Snmp
{
    /// <summary>
    /// Overrides the base handler's hooks for SNMP. Cluster roles, device assignment and root
    /// certificate updates are refused. Nearly every operation dereferences SnmpConnection, so it
    /// has to be added through AddConnection before messages are handled.
    /// </summary>
    internal class SnmpMessageHandler : BaseMessageHandler<SnmpApi, SnmpMessage>
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Devices per bulk-import batch; 12 rows run as batches of 5, 5 and 2, with the devices of
        /// one batch processed in parallel.
        /// </summary>
        private const int BulkImportBatchSize = 5;
        /// <summary>
        /// Pause in milliseconds used after an ApiRegistered message before the device is queued
        /// for NewDevices, and before each bulk-import batch's results are awaited.
        /// </summary>
        private const int NewDevicesMessageDelayMs = 100;

        /// <summary>
        /// Message keys holding comma-separated community strings for a new-device search; the
        /// public and private lists are paired by position.
        /// </summary>
        private const string SearchNewDevicesPublicCommunityStringsJsonKey = "SnmpPublicCommunityStrings";
        private const string SearchNewDevicesPrivateCommunityStringsJsonKey = "SnmpPrivateCommunityStrings";

        /// <summary>
        /// Message id of every alert sent by SendCustomZebraAlertToTEAsync. The integer constants
        /// below go into its alert-id field, with separate success and failure codes for each kind
        /// of transfer.
        /// </summary>
        private const string ZebraAlertMessageId = "zebra-trap-alert";
        private const int ZEBRAFIRMWAREUPDATEFAILUREALERT = 1001;
        private const int ZEBRAFIRMWAREUPDATESUCESSALERT = 1000;
        private const int ZEBRAFILEDOWNLOADFAILUREALERT = 2001;
        private const int ZEBRAFILEDOWNLOADSUCESSALERT = 2000;
        private const int ZEBRAEXECUTEFILESENTFAILUREALERT = 30001;
        private const int ZEBRAEXECUTEFILESENTSUCESSALERT = 3000;
        private const int ZEBRADOWNLOADWIFIROOTSUCCESSALERT = 4000;
        private const int ZEBRADOWNLOADWIFIROOTFAILUREALERT = 4001;
        private const int ZEBRADOWNLOADWIFICLIENTSUCCESSALERT = 5000;
        private const int ZEBRADOWNLOADWIFICLIENTFAILUREALERT = 5001;
        private const int ZEBRADOWNLOADLANROOTSUCCESSALERT = 6000;
        private const int ZEBRADOWNLOADLANROOTFAILUREALERT = 6001;
        private const int ZEBRADOWNLOADLANCLIENTSUCCESSALERT = 7000;
        private const int ZEBRADOWNLOADLANCLIENTFAILUREALERT = 7001;

        /// <summary>
        /// Parses the bulk-import CSV file into SnmpSettings rows.
        /// </summary>
        private SnmpBulkImportHandler BulkImportHandler { get; set; } = new SnmpBulkImportHandler();
        /// <summary>
        /// Each of these semaphores admits one holder. The request handlers only peek at
        /// CurrentCount to reject early, while the background methods take the slot with
        /// WaitAsync(0) and release it in finally.
        /// </summary>
        private SemaphoreSlim SearchNewDevicesSemaphore { get; } = new SemaphoreSlim(1, 1);
        private SemaphoreSlim BulkImportDevicesSemaphore { get; } = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Dictionary of SemaphoreSlim objects for each api id. Each API uses a single semaphore for operations such as device Connectivity Checking.
        /// </summary>
        private readonly ConcurrentDictionary<string, SemaphoreSlim> CheckConnectivitySemaphoreDisctionary = new ConcurrentDictionary<string, SemaphoreSlim>();

        /// <summary>
        /// Dictionary of of new device stack per api id. Key: apiId, Value: stack of new device
        /// In Snmp default case, the API instance isn't known upon receiving a trap
        /// so we add these new devices to the collection associated with the API unconditionally
        /// which will be pushed in batches to avoid over-sending NewDevices
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentStack<DiscoveredDevice>> NewDeviceBatchesByApiInstanceId { get; } = new ConcurrentDictionary<string, ConcurrentStack<DiscoveredDevice>>();

        /// <summary>
        /// Passes the process-wide SnmpStateObject to the base class, the same instance this
        /// handler reads settings, timings and modules from.
        /// </summary>
        public SnmpMessageHandler() : base(SnmpStateObject.Instance)
        {
        }

        /// <summary>
        /// Set and cleared only through AddConnection and RemoveConnection with
        /// ConnectionType.Snmp; discovery, get, set, firmware reads and trap listener configuration
        /// all go through it.
        /// </summary>
        private SnmpConnection SnmpConnection { get; set; }

        /// <summary>
        /// Created in Start; tracks devices with a firmware update in flight and later polls their
        /// version, reporting through OnFirmwareUpdateCompleted.
        /// </summary>
        private BaseFirmwareUpdateChecker<SnmpMessage> SnmpFirmwareUpdateChecker { get; set; }

        /// <summary>
        /// Drives PushNewDevicesAlertInBatchAsync; disposing it makes the pending tick wait return
        /// false, which ends that loop.
        /// </summary>
        private PeriodicTimer PushNewDevicesAlertTimer { get; set; }

        /// <summary>
        /// Start can run again: the old timer is disposed first, so its flush loop exits before a
        /// new loop is launched on the new timer.
        /// </summary>
        public override void Start()
        {
            base.Start();

            PushNewDevicesAlertTimer?.Dispose();
            // A 3000 ms period means a queued device is reported roughly within three seconds of
            // being queued.
            PushNewDevicesAlertTimer = new PeriodicTimer(TimeSpan.FromMilliseconds(3000));

            // should be off the main message handling pipeline
            _ = Task.Run(async () => await PushNewDevicesAlertInBatchAsync().ConfigureAwait(false));

            // The completion and version-read callbacks are wired before Start, so polling started
            // later by a firmware update can use them.
            SnmpFirmwareUpdateChecker = new BaseFirmwareUpdateChecker<SnmpMessage>();
            SnmpFirmwareUpdateChecker.OnFwUpdateCompleted = OnFirmwareUpdateCompleted;
            SnmpFirmwareUpdateChecker.OnGetFwVersionStringAsync = OnGetFwVersionStringAsync;
            SnmpFirmwareUpdateChecker.Start(SnmpStateObject.Instance.FirmwareUpdateVersionCheckIntervalInSeconds, SnmpStateObject.Instance.FirmwareUpdateVersionCheckTimeoutInSeconds);
        }

        public override void Close()
        {
            base.Close();

            // Disposing the timer ends the flush loop; devices still queued at that point stay in
            // the dictionary.
            PushNewDevicesAlertTimer?.Dispose();
            PushNewDevicesAlertTimer = null;

            SnmpFirmwareUpdateChecker?.Dispose();
            SnmpFirmwareUpdateChecker = null;
        }

        /// <summary>
        /// No SNMP-specific health data is added; the state built by the base class is returned
        /// unchanged.
        /// </summary>
        protected override async Task<ConcurrentDictionary<string, HealthCheckState>> FinalizeBuildingHealthCheckStateAsync(ConcurrentDictionary<string, HealthCheckState> state)
        {
            return await Task.FromResult(state);
        }

        protected override BaseClusterSettingsNG GetClusterSettingsFromClusterRoleChangeMessage(InputNG msg)
        {
            // SNMP PA does not use cluster settings
            return null;
        }

        protected override async Task<bool> TryChangeClusterRoleAsync(BaseClusterSettingsNG newClusterSettings, ClusterPaRole previousRole)
        {
            // Always declines the role change after logging a warning.
            Log.Warn("Cluster roles are not supported by the SNMP PA");
            return false;
        }

        protected override async Task<InputNG> ProcessAssignedDeviceChangeAsync(ClusterAssignedDeviceInfoMessage assignedDeviceInfo)
        {
            return Error("Assigning devices is not supported: the SNMP PA does not run in a cluster");
        }

        protected override async Task<InputNG> UpdateConnectRootCertificateForProtocolInstanceAsync(InputNG msg, SnmpApi apiDefinitions)
        {
            return Error("Updating the Connect root certificate is not supported for SNMP agents");
        }

        protected override async Task<InputNG> UpdateFileStoreRootCertificateForProtocolInstanceAsync(InputNG msg, SnmpApi apiDefinitions)
        {
            return Error("Updating the File Store root certificate is not supported for SNMP agents");
        }

        /// <summary>
        /// Reads the RegisterAPISettings list from the initialize message; a null message yields
        /// null, which the credential step treats as nothing to register.
        /// </summary>
        protected override object GetRegistrationSettingsFromInitializeMessage(InitializeProtocolMessage initializeMsg, InputNG msg)
        {
            return initializeMsg?.GetAndDeserializeListOfSerializedItemsAs<SnmpSettings>("RegisterAPISettings");
        }

        protected override BaseClusterSettingsNG GetClusterSettingsFromInitializeMessage(InitializeProtocolMessage initializeMsg, InputNG msg)
        {
            // SNMP PA does not use cluster settings
            return null;
        }

        /// <summary>
        /// Registers each initialization entry in the shared state and the rate limiter under the
        /// message's ApiId and the entry's ApiIpAddress, without contacting any device.
        /// </summary>
        protected override async Task<AddInstanceCredentialsResult> ValidateAndAddInstanceCredentialsDuringInitializationAsync(InputNG msg, SnmpApi apiDefinitions, object registrationSettings)
        {
            var addInstanceResult = new AddInstanceCredentialsResult();

            // Any value that is not a List<SnmpSettings>, null included, is reported as no
            // instances to register, and InstancesHaveValidFormat keeps its default.
            if (registrationSettings is not List<SnmpSettings> snmpSettings)
            {
                addInstanceResult.NoInstancesToRegister = true;
                return addInstanceResult;
            }

            // The format counts as valid as soon as the type matches, so an empty list is valid
            // and registers nothing.
            addInstanceResult.InstancesHaveValidFormat = true;

            foreach (var snmpSetting in snmpSettings)
            {
                SnmpStateObject.Instance.AddOrUpdateSettings(msg.ApiId, snmpSetting.ApiIpAddress, snmpSetting);
                SnmpStateObject.Instance.RateLimitingModule.OnApiInstanceRegister(msg.ApiId, snmpSetting.ApiIpAddress, apiDefinitions.RateLimitingOptions);
            }

            return addInstanceResult;
        }

        /// <summary>
        /// Runs after the credentials step: the trap listener is configured for the settings
        /// registered there, then each message definition precomputes its payload values.
        /// </summary>
        protected override async Task FinalizeInitializingProtocolAsync(InputNG msg, SnmpApi apiDefinitions, object registrationSettings, BaseClusterSettingsNG clusterSettings)
        {
            // A null or non-list value skips the listener setup, but payload values are still
            // initialized below.
            if (registrationSettings is List<SnmpSettings> snmpSettings)
            {
                SnmpConnection.ConfigureTrapListenerForNewSettings(snmpSettings);
            }

            foreach (var snmpMessage in apiDefinitions.MessageDefinitionsById.Values)
            {
                snmpMessage.InitializePayloadRelatedValues();
            }
        }

        /// <summary>
        /// Returns null when the message has no Settings node; otherwise the node is deserialized
        /// with the handler's shared JSON options.
        /// </summary>
        protected override SettingsNG GetRegistrationSettingsFromRegistrationMessage(InputNG msg, SnmpApi apiDefinitions)
        {
            var settingsJsonNode = msg.GetValue<JsonNode>("Settings");
            if (settingsJsonNode == null)
            {
                return null;
            }

            return JsonSerializer.Deserialize<SnmpSettings>(settingsJsonNode, JsonSerializerOptions);
        }

        /// <summary>
        /// Validates a registration by talking to the device: discovery first, then the
        /// service-message subscription that needs the discovered device id. Only when both succeed
        /// is the trap listener configured for the address; the settings themselves are not stored
        /// here.
        /// </summary>
        protected override async Task<bool> ValidateRegistrationAsync(InputNG msg, SnmpApi apiDefinitions, SettingsNG registrationSettings)
        {
            var snmpSettings = (SnmpSettings)registrationSettings;

            // test if we can discover the device at this address
            DiscoveredDevice discoveredDevice = await DiscoverDeviceInternalAsync(apiDefinitions, snmpSettings).ConfigureAwait(false);
            if (discoveredDevice == null)
            {
                Log.Warn($"Failed to discover device at {snmpSettings.ApiIpAddress}");
                return false;
            }

            // test if we can subscribe to service messages
            if (!await ProcessSubscribeServiceMessagesFromDiscoverDevicesDefinitionAsync(apiDefinitions, snmpSettings, discoveredDevice.Id).ConfigureAwait(false))
            {
                Log.Warn($"Failed to subscribe to device service messages at {snmpSettings.ApiIpAddress}");
                return false;
            }

            // if discovery and subscription are successful, make sure we are listening for traps at this address
            SnmpConnection.ConfigureTrapListenerForNewSettings(new[] { snmpSettings });

            return true;
        }

        protected override InputNG FinalizeCreatingRegistrationResponse(InputNG msg, SnmpApi apiDefinitions, SettingsNG registrationSettings, InputNG rmsg)
        {
            // The registered settings are echoed back as the response resource.
            rmsg.Resource = JsonSerializer.SerializeToNode((SnmpSettings)registrationSettings, JsonSerializerOptions);
            return rmsg;
        }

        /// <summary>
        /// Hands all settings currently held plus the removed entry to the trap listener before the
        /// base class finishes unregistration.
        /// </summary>
        protected override Task FinalizeUnregistrationAsync(InputNG msg, SnmpApi apiDefinitions, SettingsNG removedSettings)
        {
            if (removedSettings is SnmpSettings snmpSettings)
            {
                SnmpConnection.ConfigureTrapListenerForRemovedSettings(SnmpStateObject.Instance.GetAllSettings(), snmpSettings);
            }

            return base.FinalizeUnregistrationAsync(msg, apiDefinitions, removedSettings);
        }

        /// <summary>
        /// Discovers the device of one registered instance. Unlike search and bulk import, the
        /// result is sent at once as its own NewDevices message instead of being queued for the
        /// timer.
        /// </summary>
        protected override async Task<InputNG> ProcessDiscoverDevicesAsync(InputNG msg, SnmpApi apiDefinitions)
        {
            var settings = SnmpStateObject.Instance.GetSettings(msg.ApiId, msg.ApiInstanceId);
            if (settings is null)
            {
                return Error($"Failed to get settings for API {msg.ApiId} and API instance {msg.ApiInstanceId}", true);
            }

            var discoveredDevice = await DiscoverDeviceInternalAsync(apiDefinitions, settings).ConfigureAwait(false);
            if (discoveredDevice == null)
            {
                return Error($"Failed to discover device at {settings.ApiIpAddress}", false);
            }

            // The discovered device carries the requesting message's ApiId in the NewDevices
            // payload.
            discoveredDevice.ApiId = msg.ApiId;

            PushNewDeviceAlert(msg, discoveredDevice);

            return Success($"Successfully discovered new device");
        }

        /// <summary>
        /// Shared discovery step: finds the API's Discover definition and runs it against the given
        /// settings; null means either no definition or no device answer.
        /// </summary>
        private async Task<DiscoveredDevice> DiscoverDeviceInternalAsync(SnmpApi apiDefinitions, SnmpSettings settings)
        {
            var discoverDef = apiDefinitions.GetMessageDefinition(RequestProcessingFlag.Discover);
            if (discoverDef == null)
            {
                Log.Error($"Failed to find {RequestProcessingFlag.Discover} message definition for API {apiDefinitions.Id}");
                return null;
            }

            return await this.SnmpConnection.DiscoverDeviceAsync(discoverDef, settings).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a NewDevices message holding just this device, marked as connected and with a
        /// fresh transaction id, and sends it to the server connection handler.
        /// </summary>
        private void PushNewDeviceAlert(InputNG msg, DiscoveredDevice newDevice)
        {
            var newDevicesMsg = new InputNG("NewDevices", ConnectionInfo.Default, ConnectionStatusEvent.ConnectedMessage)
            {
                NewDevices = JsonSerializer.SerializeToNode(new[] { newDevice }, JsonSerializerOptions)?.AsArray(),
                TransactionId = TransactionHelper.GetTransactionId(),
                ApiInstanceId = msg.ApiInstanceId,
                ApiId = msg.ApiId
            };

            SendToServerConnectionHandler(newDevicesMsg, this);
        }

        /// <summary>
        /// Queues a device under its instance address for the next timer flush; GetOrAdd creates
        /// the stack on first use, so concurrent searches and imports can push without a lock.
        /// </summary>
        private void QueueNewDevicesAlert(string apiAddress, DiscoveredDevice discoveredDevice)
        {
            var stack = NewDeviceBatchesByApiInstanceId.GetOrAdd(apiAddress, _ => new ConcurrentStack<DiscoveredDevice>());
            stack.Push(discoveredDevice);
        }

        /// <summary>
        /// Flush loop started from Start. Each tick takes the whole stack for every queued address
        /// out of the dictionary, so devices pushed afterwards land in a new stack for the next
        /// tick, then lets NewDeviceHelper split the stack into NewDevices messages built by
        /// BuildNewDevicesMessage.
        /// </summary>
        private async Task PushNewDevicesAlertInBatchAsync()
        {
            while (await PushNewDevicesAlertTimer.WaitForNextTickAsync().ConfigureAwait(false))
            {
                // Exceptions are caught per tick, so one failed send does not end the loop.
                try
                {
                    if (NewDeviceBatchesByApiInstanceId.IsEmpty)
                    {
                        continue;
                    }

                    // Keys is a snapshot; an entry removed meanwhile makes TryRemove fail and the
                    // key is skipped.
                    foreach (var apiInstanceId in NewDeviceBatchesByApiInstanceId.Keys)
                    {
                        if (!NewDeviceBatchesByApiInstanceId.TryRemove(apiInstanceId, out var stack) || stack.IsEmpty)
                        {
                            continue;
                        }

                        var batchedInputsNewDevices = NewDeviceHelper.GetAndBatchNewDeviceMessages(stack, apiInstanceId, BuildNewDevicesMessage);
                        // A null result sends nothing for this address.
                        if (batchedInputsNewDevices != null)
                        {
                            foreach (var batchedInput in batchedInputsNewDevices)
                            {
                                SendToServerConnectionHandler(batchedInput, this);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Exception trying to send NewDevices messages", ex);
                }
            }
        }

        /// <summary>
        /// Subscribes a device to the comma-separated service messages named by the Discover
        /// definition. For "SubA, ,SubB" the list is [SubA, SubB]; a value such as "," passes the
        /// blank check but yields an empty list, which counts as success. A failed subscription or
        /// an exception returns false.
        /// </summary>
        private async Task<bool> ProcessSubscribeServiceMessagesFromDiscoverDevicesDefinitionAsync(SnmpApi apiDefinitions, SnmpSettings settings, string deviceId)
        {
            var discoverDef = apiDefinitions.GetMessageDefinition(RequestProcessingFlag.Discover);
            if (discoverDef == null)
            {
                Log.Warn($"Failed to find {RequestProcessingFlag.Discover} message definition for API {apiDefinitions.Id}");
                return false;
            }

            if (string.IsNullOrWhiteSpace(discoverDef.ServiceMessageDefinitionName))
            {
                Log.Warn($"No service message definitions provided for {RequestProcessingFlag.Discover} message definition {discoverDef.Name}");
                return false;
            }

            try
            {
                var definitionNameList = discoverDef.ServiceMessageDefinitionName
                    .Split(',')
                    .Select(x => x.Trim())
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .ToList();

                var results = await ProcessSubscribeServiceMessagesAsync(apiDefinitions, settings, definitionNameList, deviceId).ConfigureAwait(false);

                // True when there was nothing to subscribe or every subscription succeeded.
                return results.Length == 0 || results.All(success => success);
            }
            catch (Exception ex)
            {
                Log.Error($"Exception when processing subscribe service messages", ex);
            }

            return false;
        }

        /// <summary>
        /// Runs the subscriptions through the ForEachAsync extension with a parallelism limit of 2,
        /// collecting one bool per name.
        /// </summary>
        private async Task<bool[]> ProcessSubscribeServiceMessagesAsync(SnmpApi apiDefinitions, SnmpSettings settings, IList<string> serviceMessages, string deviceId)
        {
            var results = await serviceMessages.ForEachAsync(
                maxDegreeOfParallelism: 2,
                task: async serviceMessage => await ProcessSubscribeServiceMessageAsync(apiDefinitions, settings, serviceMessage, deviceId).ConfigureAwait(false)).ConfigureAwait(false);

            return results;
        }

        /// <summary>
        /// Only Set definitions are supported. The payload is filled from the instance settings and
        /// the shared state, and the set counts as successful when the response carries variables.
        /// </summary>
        private async Task<bool> ProcessSubscribeServiceMessageAsync(SnmpApi apiDefinitions, SnmpSettings settings, string subscribeServiceMessage, string deviceId)
        {
            var msgDef = apiDefinitions.GetMessageDefinition(subscribeServiceMessage);
            if (msgDef == null)
            {
                Log.Error($"No message definition found for subscribe service message {subscribeServiceMessage}");
                return false;
            }

            switch (msgDef.RequestProcessingFlag)
            {
                case RequestProcessingFlag.Set:
                    IList<Lextm.SharpSnmpLib.Variable> oids = SnmpPayloadParser.PopulatePayloadVariables(msgDef, [settings, SnmpStateObject.Instance]);
                    var success = await SnmpConnection.SetAsync(msgDef, settings, oids, deviceId).ConfigureAwait(false);
                    if (success?.Variables == null)
                    {
                        Log.Warn($"Failed to complete set command for subscribe service message {subscribeServiceMessage}");
                        return false;
                    }

                    return true;

                default:
                    Log.Error($"Unsupported request processing flag {msgDef.RequestProcessingFlag} for subscribe service message {subscribeServiceMessage}");
                    return false;
            }
        }

        /// <summary>
        /// Validates and starts a subnet search without waiting for it. Community strings are split
        /// on commas, trimmed and stripped of empty entries, then paired by position: public "a, b"
        /// with private "x,y" gives pairs (a,x) and (b,y), while "a,b" with "x" is rejected.
        /// </summary>
        protected override async Task<InputNG> ProcessSearchNewDevicesAsync(InputNG msg, SnmpApi apiDefinitions)
        {
            try
            {
                // Early rejection only; the exclusive slot is taken inside
                // RunSearchForNewDevicesAsync.
                if (SearchNewDevicesSemaphore.CurrentCount == 0)
                {
                    return Error($"Unable to search for new devices: A search for new devices is already in progress", false);
                }

                var publicCommunityStringsCsv = msg.GetValue<string>(SearchNewDevicesPublicCommunityStringsJsonKey);
                var privateCommunityStringsCsv = msg.GetValue<string>(SearchNewDevicesPrivateCommunityStringsJsonKey);
                var publicCommunityStrings = publicCommunityStringsCsv?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                var privateCommunityStrings = privateCommunityStringsCsv?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

                if (publicCommunityStrings == null || privateCommunityStrings == null || publicCommunityStrings.Length == 0 || privateCommunityStrings.Length == 0)
                {
                    return Error($"Unable to search for new devices: Public or private community strings are missing", false);
                }

                if (publicCommunityStrings.Length != privateCommunityStrings.Length)
                {
                    return Error($"Unable to search for new devices: Public and private community strings do not have matching counts", false);
                }

                var discoverDef = apiDefinitions.GetMessageDefinition(RequestProcessingFlag.Discover);
                if (discoverDef == null)
                {
                    return Error($"Unable to search for new devices: Failed to find {RequestProcessingFlag.Discover} message definition for API {apiDefinitions.Id}", false);
                }

                // The search runs in the background, so the reply only means it started.
                _ = Task.Run(async () => await RunSearchForNewDevicesAsync(apiDefinitions, discoverDef, publicCommunityStrings, privateCommunityStrings).ConfigureAwait(false));

                return Success($"Started search for new devices");
            }
            catch (Exception ex)
            {
                return Error($"Exception when starting search for new devices", ex);
            }
        }

        /// <summary>
        /// Holds SearchNewDevicesSemaphore for the whole search; a caller that finds it taken logs
        /// and returns. Each agent the discoverer reports is handled by OnSnmpAgentFoundAsync. The
        /// connectivity check also calls this for offline devices.
        /// </summary>
        private async Task RunSearchForNewDevicesAsync(SnmpApi apiDefinitions, SnmpMessage discoverDef, IList<string> publicCommunityStrings, IList<string> privateCommunityStrings)
        {
            if (!await SearchNewDevicesSemaphore.WaitAsync(0).ConfigureAwait(false))
            {
                Log.Error("A search for new devices is already in progress, exiting new search");
                return;
            }

            try
            {
                // A new discoverer per search; its OnAgentFound handler receives the discoverer's
                // cancellation token.
                var snmpDiscoverer = new SnmpDiscoverer();
                snmpDiscoverer.OnAgentFound += async (agentInfo, ct) => await OnSnmpAgentFoundAsync(agentInfo, apiDefinitions, discoverDef, ct);

                bool searchSuccess;
                // The state object chooses between multicast discovery, bounded by the host
                // network and broadcast addresses and MaxAddressesForMulticastDiscovery and
                // probing with the Discover definition's constant variables, and a plain broadcast
                // search. Both receive the handler's main cancellation token.
                if (SnmpStateObject.Instance.UseMulticastDiscovery)
                {
                    searchSuccess = await snmpDiscoverer.MulticastSearchForSnmpV2AgentsUntilTimeoutAsync(
                        publicCommunityStrings,
                        privateCommunityStrings,
                        SnmpStateObject.Instance.HostIpInfo.NetworkAddress,
                        SnmpStateObject.Instance.HostIpInfo.BroadcastAddress,
                        discoverDef.GetRequestConstantPayloadVariableList,
                        SnmpStateObject.Instance.MaxAddressesForMulticastDiscovery,
                        MainHandlerCts.Token
                    ).ConfigureAwait(false);
                }
                else
                {
                    searchSuccess = await snmpDiscoverer.BroadcastSearchForSnmpV2AgentsUntilTimeoutAsync(
                        publicCommunityStrings,
                        privateCommunityStrings,
                        MainHandlerCts.Token
                    ).ConfigureAwait(false);
                }

                if (!searchSuccess)
                {
                    Log.Error("Failed to search for SNMP V2 agents on the subnet");
                    return;
                }

                Log.Info("Finished searching for Zebra devices on the subnet");
            }
            catch (Exception ex)
            {
                Log.Error("Exception when searching for new devices", ex);
            }
            finally
            {
                // Released in finally, so a failed or thrown search does not block later ones.
                SearchNewDevicesSemaphore.Release();
            }
        }

        /// <summary>
        /// Turns one found agent into a registered instance. Agents already matching stored
        /// settings by hostname or IP for this API are skipped. The agent's public community string
        /// becomes ApiKey and each candidate private string is tried as ApiSecret.
        /// </summary>
        private async Task OnSnmpAgentFoundAsync(SnmpAgentInfo agentInfo, SnmpApi apiDefinitions, SnmpMessage discoverDef, CancellationToken ct)
        {
            try
            {
                // Agents reported after cancellation are ignored.
                if (ct.IsCancellationRequested)
                {
                    return;
                }

                var hostname = await NetworkHelper.ReverseDnsLookupAsync(agentInfo.IpAddress).ConfigureAwait(false);
                var (_, existingSettings) = SnmpStateObject.Instance.FindSettingsByHostnameOrIp(hostname, agentInfo.IpAddress, apiDefinitions.Id);
                if (existingSettings != null)
                {
                    Log.Info($"Filtering SNMP agent found at {agentInfo.IpAddress} from search for new devices: Device is already registered");
                    return;
                }

                // A failed reverse lookup (null hostname) makes the IP address both the instance
                // address and the ApiIpAddress.
                var apiInstanceAddress = hostname ?? agentInfo.IpAddress;
                SnmpSettings settings = new SnmpSettings
                {
                    ApiIpAddress = apiInstanceAddress,
                    SnmpVersion = Lextm.SharpSnmpLib.VersionCode.V2,
                    ApiKey = agentInfo.PublicCommunityString
                };

                DiscoveredDevice discoveredDevice;
                // When every returned variable id is among the Discover definition's constant
                // request variables, the device is built from the search reply; otherwise the
                // agent must pass the optional description filter and is queried again.
                if (agentInfo.Variables != null && agentInfo.Variables.All(v => discoverDef.GetRequestConstantPayloadVariableList.Any(dv => dv.Id == v.Id)))
                {
                    // Variables match definition, save a round trip
                    discoveredDevice = SnmpConnection.GetDiscoveredDeviceFromResult(agentInfo.Variables, discoverDef, settings);
                }
                else
                {
                    // The description filter is a case-insensitive substring test and is skipped
                    // when the API defines no common description.
                    if (!string.IsNullOrWhiteSpace(apiDefinitions.SearchNewDevicesCommonDeviceDescription) && !agentInfo.Description.Contains(apiDefinitions.SearchNewDevicesCommonDeviceDescription, StringComparison.OrdinalIgnoreCase))
                    {
                        Log.Info($"Filtering SNMP agent found at {apiInstanceAddress} from search for new devices: Device does not have an expected system description for API {apiDefinitions.Id}");
                        return;
                    }

                    discoveredDevice = await SnmpConnection.DiscoverDeviceAsync(discoverDef, settings).ConfigureAwait(false);
                }

                if (discoveredDevice == null)
                {
                    Log.Error($"Failed to discover device at {apiInstanceAddress} from search for new devices");
                    return;
                }

                discoveredDevice.ApiId = apiDefinitions.Id;

                // Private strings are tried in order; the first one that lets the subscriptions
                // succeed is kept and the loop breaks. If none works, the agent stays
                // unregistered.
                for (int i = 0; i < agentInfo.PotentialPrivateCommunityStrings.Count; i++)
                {
                    settings.ApiSecret = agentInfo.PotentialPrivateCommunityStrings[i];

                    if (!await ProcessSubscribeServiceMessagesFromDiscoverDevicesDefinitionAsync(apiDefinitions, settings, discoveredDevice.Id).ConfigureAwait(false))
                    {
                        Log.Error($"Failed to discover device at {apiInstanceAddress} from search for new devices using private string #{i + 1}/{agentInfo.PotentialPrivateCommunityStrings.Count}");
                        continue;
                    }

                    // Registration order matches RegisterAndDiscoverDeviceAsync: trap listener,
                    // stored settings, rate limiter, then the ApiRegistered message.
                    SnmpConnection.ConfigureTrapListenerForNewSettings([settings]);
                    SnmpStateObject.Instance.AddOrUpdateSettings(apiDefinitions.Id, apiInstanceAddress, settings);
                    SnmpStateObject.Instance.RateLimitingModule.OnApiInstanceRegister(apiDefinitions.Id, apiInstanceAddress, apiDefinitions.RateLimitingOptions);

                    // Create and send ApiRegistered message to the server connection handler
                    var apiRegisteredMessage = new InputNG("ApiRegistered", ConnectionInfo.Default)
                    {
                        TransactionId = TransactionHelper.GetTransactionId(),
                        ApiId = apiDefinitions.Id,
                        ApiInstanceId = apiInstanceAddress,
                        Resource = JsonSerializer.SerializeToNode(settings, JsonSerializerOptions)
                    };

                    SendToServerConnectionHandler(apiRegisteredMessage, this);

                    // The server will need the device under self management to arrive after the ApiRegistered message,
                    // so this brief delay allows the ApiRegistered message to take priority
                    await Task.Delay(NewDevicesMessageDelayMs).ConfigureAwait(false);

                    // Queued rather than sent, so the device reaches the server in a later timer
                    // batch, after ApiRegistered.
                    QueueNewDevicesAlert(settings.ApiIpAddress, discoveredDevice);

                    break;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Exception when processing found SNMP agent at {agentInfo?.IpAddress}", ex);
            }
        }

        /// <summary>
        /// Dispatches a device action by the definition's request processing flag. Get and Set
        /// return null and answer later from a background task; file, firmware and certificate
        /// actions check input, start background work and reply at once. Exceptions thrown during
        /// dispatch become an Error reply.
        /// </summary>
        protected override async Task<InputNG> ProcessDeviceActionAsync(InputNG msg, SnmpApi apiDefinitions, SnmpMessage messageDefinition)
        {
            var settings = SnmpStateObject.Instance.GetSettings(msg.ApiId, msg.ApiInstanceId);
            if (settings is null)
            {
                Log.Error($"Failed to get settings for API {msg.ApiId} and API instance {msg.ApiInstanceId}");
                return null;
            }

            try
            {
                switch (messageDefinition.RequestProcessingFlag)
                {
                    case RequestProcessingFlag.Get:
                        return await ProcessGetDeviceActionAsync(msg, messageDefinition, settings).ConfigureAwait(false);
                    case RequestProcessingFlag.Set:
                        return await ProcessSetDeviceActionAsync(msg, messageDefinition, settings).ConfigureAwait(false);
                    case RequestProcessingFlag.DownloadFile:
                    case RequestProcessingFlag.ExecuteFile:
                    case RequestProcessingFlag.UpdateFirmware:
                        return await ProcessFileRelatedActionAsync(msg, messageDefinition, settings).ConfigureAwait(false);
                    case RequestProcessingFlag.DownloadCertificate:
                        return await ProcessDownloadCertificateActionAsync(msg, messageDefinition, settings).ConfigureAwait(false);
                    default:
                        Log.Error($"Unsupported request processing flag {messageDefinition.RequestProcessingFlag} for device action {msg.MessageId}");
                        return null;
                }
            }
            catch (Exception ex)
            {
                return Error($"Exception when processing device action", ex);
            }
        }

        private async Task<InputNG> ProcessGetDeviceActionAsync(InputNG msg, SnmpMessage messageDefinition, SnmpSettings settings)
        {
            // Payload variables are built before the background task starts, from the message, the
            // settings and the shared state.
            IList<Lextm.SharpSnmpLib.Variable> variables = SnmpPayloadParser.PopulatePayloadVariables(messageDefinition, [msg, settings, SnmpStateObject.Instance]);

            // The reply is sent through SendDeviceActionResponseAsync when the request finishes,
            // whether it produced values or an Error message.
            _ = Task.Run(async () =>
            {
                var responseMessage = await ProcessGetOrSetDeviceActionRequestAndHandleResponseAsync(msg, messageDefinition, settings, variables, true).ConfigureAwait(false);
                await SendDeviceActionResponseAsync(responseMessage, msg).ConfigureAwait(false);
            });

            return null;
        }

        private async Task<InputNG> ProcessSetDeviceActionAsync(InputNG msg, SnmpMessage messageDefinition, SnmpSettings settings)
        {
            // Resource keys arrive as hyphenated OIDs and are converted to dotted form before
            // filling the payload. Two keys mapping to the same dotted OID make ToDictionary
            // throw, which ProcessDeviceActionAsync turns into an Error; a null Resource leaves
            // the dictionary null.
            var definitionsDictionary = msg.Resource?.Deserialize<Dictionary<string, object>>(JsonSerializerOptions)?.ToDictionary(kvp => SnmpOidCache.GetDottedFromHyphenated(kvp.Key), kvp => kvp.Value);
            IList<Lextm.SharpSnmpLib.Variable> variables = SnmpPayloadParser.PopulatePayloadVariables(messageDefinition, [msg, settings, SnmpStateObject.Instance], definitionsDictionary);

            _ = Task.Run(async () =>
            {
                var responseMessage = await ProcessGetOrSetDeviceActionRequestAndHandleResponseAsync(msg, messageDefinition, settings, variables, false).ConfigureAwait(false);
                await SendDeviceActionResponseAsync(responseMessage, msg).ConfigureAwait(false);
            });

            return null;
        }

        /// <summary>
        /// Sends the get or set with a transport timeout derived from the transaction's expiry time
        /// and converts the outcome into a reply message.
        /// </summary>
        private async Task<InputNG> ProcessGetOrSetDeviceActionRequestAndHandleResponseAsync(InputNG msg, SnmpMessage messageDefinition, SnmpSettings settings, IList<Lextm.SharpSnmpLib.Variable> variables, bool isGetRequest)
        {
            string getOrSetString = isGetRequest ? "get" : "set";

            try
            {
                var timeoutSpan = SnmpStateObject.Instance.CalculateTransactionTransportTimeout(msg.UnixTransactionExpiryTime);
                SnmpActionResult snmpResponse;
                ConnectionStatusEvent connectionStatus;

                if (isGetRequest)
                {
                    snmpResponse = await SnmpConnection.GetAsync(messageDefinition, settings, variables, msg.DeviceId, timeoutSpan).ConfigureAwait(false);
                }
                else
                {
                    snmpResponse = await SnmpConnection.SetAsync(messageDefinition, settings, variables, msg.DeviceId, timeoutSpan).ConfigureAwait(false);
                }

                // A null result is treated as a protocol error, so the status becomes
                // ProtocolLevelError.
                if (snmpResponse == null)
                {
                    snmpResponse = new SnmpActionResult { ProtocolError = true };
                }

                // No device-connected flag is passed, so the status is DeviceActionSuccess when
                // variables came back, otherwise ProtocolLevelError, Timeout or
                // DisconnectedMessage in that order of precedence.
                connectionStatus = CalculateConnectionStatusEvent(snmpResponse.Variables != null, null, snmpResponse.Timeout, snmpResponse.ProtocolError);

                if (snmpResponse.Variables == null)
                {
                    return Error($"Unable to {getOrSetString} values for the device", connectionStatus);
                }

                // Determine whether to include resource in the response
                bool includeResponsePayload = isGetRequest || (messageDefinition.PopulateResponsePayload ?? messageDefinition.SuccessResponseMessageId != "Success");

                // Gets always include the values. For sets, PopulateResponsePayload decides when
                // present; otherwise values are included only when the success message id is not
                // "Success", so a set answering with "Success" has a null Resource.
                return new InputNG(messageDefinition.SuccessResponseMessageId, connectionStatus)
                {
                    Resource = includeResponsePayload ? BuildResponsePayload(snmpResponse.Variables) : null,
                    TransactionId = msg.TransactionId,
                    ApiId = msg.ApiId,
                    ApiInstanceId = msg.ApiInstanceId,
                };
            }
            catch (Exception ex)
            {
                return Error($"Exception when {getOrSetString}ting values for the device", ex);
            }
        }

        /// <summary>
        /// The CSV is parsed before checking whether an import is running, so an invalid file is
        /// reported even while another import is busy; valid rows are imported in the background.
        /// </summary>
        protected override async Task<InputNG> ProcessBulkImportDevicesAsync(InputNG msg, SnmpApi apiDefinitions)
        {
            try
            {
                var discoverDef = apiDefinitions.GetMessageDefinition(RequestProcessingFlag.Discover);
                if (discoverDef == null)
                {
                    return Error($"Failed to find {RequestProcessingFlag.Discover} message definition for API {apiDefinitions.Id}", true);
                }

                // SelectToken comes from the JsonPath library; a missing Resource or InputFile
                // gives a null file, which is passed on to TryGetSettingsFromCsvFile.
                var csvFile = msg.Resource?.SelectToken("InputFile")?.Deserialize<Common.Definitions.DataTypes.FileType>(JsonSerializerOptions);
                if (!BulkImportHandler.TryGetSettingsFromCsvFile(csvFile, out var allSnmpSettings, out var importError))
                {
                    return Error($"Invalid input file: {importError}", true);
                }

                // Early rejection only; the exclusive slot is taken inside
                // RegisterAndDiscoverDevicesInBatchAsync.
                if (BulkImportDevicesSemaphore.CurrentCount == 0)
                {
                    return Error($"Unable to start bulk import: an import is already in progress", false);
                }

                _ = Task.Run(async () => await RegisterAndDiscoverDevicesInBatchAsync(apiDefinitions, discoverDef, allSnmpSettings).ConfigureAwait(false));

                return Success($"Started bulk importing of {allSnmpSettings.Count} device(s)");
            }
            catch (Exception ex)
            {
                return Error($"Exception when bulk importing devices", ex);
            }
        }

        /// <summary>
        /// Imports in batches of BulkImportBatchSize. Successful devices are queued for the timer
        /// flush, failed addresses are collected, and a final summary with processed, succeeded and
        /// failed counts goes to the TransactionEngine connection.
        /// </summary>
        private async Task RegisterAndDiscoverDevicesInBatchAsync(SnmpApi apiDefinitions, SnmpMessage discoverDef, IList<SnmpSettings> allSnmpSettings)
        {
            if (!await BulkImportDevicesSemaphore.WaitAsync(0).ConfigureAwait(false))
            {
                Log.Warn("Another bulk import is already in progress");
                return;
            }

            try
            {
                Log.Info($"Bulk importing {allSnmpSettings.Count} device(s)");

                int successCount = 0;
                int processedCount = 0;
                var batches = allSnmpSettings.Chunk(BulkImportBatchSize);
                var failureApiInstanceIds = new List<string>();

                foreach (var batch in batches)
                {
                    var tasks = batch.Select(settings => Task.Run(async () =>
                    {
                        return await RegisterAndDiscoverDeviceAsync(apiDefinitions, discoverDef, settings).ConfigureAwait(false);
                    }));

                    // Each batch waits NewDevicesMessageDelayMs before its results are awaited.
                    await Task.Delay(NewDevicesMessageDelayMs).ConfigureAwait(false);

                    var results = await Task.WhenAll(tasks).ConfigureAwait(false);

                    // Item2 is null for every failure, so each result lands in exactly one of the
                    // queued or failed groups.
                    foreach (var (apiInstanceId, discoveredDevice) in results.Where(x => x.Item2 != null))
                    {
                        QueueNewDevicesAlert(apiInstanceId, discoveredDevice);
                        successCount++;
                    }
                    failureApiInstanceIds.AddRange(results.Where(x => x.Item2 == null).Select(x => x.Item1));

                    // batch.Length counts every row, so processedCount ends equal to
                    // allSnmpSettings.Count.
                    processedCount += batch.Length;
                    Log.Info($"Bulk importing: progress of {processedCount}/{allSnmpSettings.Count} device(s). Number of devices discovered: {successCount}");
                }

                Log.Info($"Completed bulk importing {allSnmpSettings.Count} device(s). Number of devices discovered: {successCount}");

                var bulkImportCompleteMsg = BuildBulkImportDevicesFinishedMessage(apiDefinitions.Id, processedCount, successCount, failureApiInstanceIds);
                SendToServerConnectionHandler(bulkImportCompleteMsg, this, ConnectionType.TransactionEngine);
            }
            catch (Exception ex)
            {
                Log.Error($"Exception bulk importing of {allSnmpSettings.Count} devices", ex);
            }
            finally
            {
                BulkImportDevicesSemaphore.Release();
            }
        }

        /// <summary>
        /// Failures and exceptions inside return the address with a null device. On success the
        /// device is stored, rate-limited and announced with ApiRegistered before the caller queues
        /// it.
        /// </summary>
        private async Task<(string, DiscoveredDevice)> RegisterAndDiscoverDeviceAsync(SnmpApi apiDefinitions, SnmpMessage discoverDef, SnmpSettings settings)
        {
            try
            {
                var discoveredDevice = await this.SnmpConnection.DiscoverDeviceAsync(discoverDef, settings).ConfigureAwait(false);
                if (discoveredDevice == null)
                {
                    Log.Error($"Fail to register and discover device at {settings.ApiIpAddress}");
                    return (settings.ApiIpAddress, null);
                }
                discoveredDevice.ApiId = apiDefinitions.Id;

                if (!await ProcessSubscribeServiceMessagesFromDiscoverDevicesDefinitionAsync(apiDefinitions, settings, discoveredDevice.Id).ConfigureAwait(false))
                {
                    Log.Error($"Failed to subscribe to device service messages at {settings.ApiIpAddress}");
                    return (settings.ApiIpAddress, null);
                }

                this.SnmpConnection.ConfigureTrapListenerForNewSettings([settings]);
                SnmpStateObject.Instance.AddOrUpdateSettings(apiDefinitions.Id, settings.ApiIpAddress, settings);
                SnmpStateObject.Instance.RateLimitingModule.OnApiInstanceRegister(apiDefinitions.Id, settings.ApiIpAddress, apiDefinitions.RateLimitingOptions);

                var apiRegisteredMessage = new InputNG("ApiRegistered", ConnectionInfo.Default)
                {
                    TransactionId = TransactionHelper.GetTransactionId(),
                    ApiId = apiDefinitions.Id,
                    ApiInstanceId = settings.ApiIpAddress,
                    Resource = JsonSerializer.SerializeToNode(settings, JsonSerializerOptions)
                };

                SendToServerConnectionHandler(apiRegisteredMessage, this);
                return (settings.ApiIpAddress, discoveredDevice);
            }
            catch (Exception ex)
            {
                Log.Error($"Exception when registering device at {settings.ApiIpAddress}", ex);
            }
            return (settings.ApiIpAddress, null);
        }

        /// <summary>
        /// Allows one connectivity check per API id, using a semaphore created on first use. The
        /// semaphore is taken without waiting; after that it is released either here when the
        /// Discover definition is missing or in the background task's finally.
        /// </summary>
        protected override async Task<InputNG> ProcessCheckDevicesConnectivityAsync(InputNG msg, SnmpApi apiDef)
        {
            // use a dictionary of semaphores based on api id to check device connectivity
            var semaphore = CheckConnectivitySemaphoreDisctionary.GetOrAdd(apiDef.Id, _ => new SemaphoreSlim(1, 1));
            if (!await semaphore.WaitAsync(0))
            {
                Log.Warn($"Unable to check device connectivity: another check is already in progress for {apiDef.Id}");
                return Error(
                    $"Unable to check device connectivity: another check is already in progress for {apiDef.Id}", false);
            }

            var discoverDef = apiDef.GetMessageDefinition(RequestProcessingFlag.Discover);
            if (discoverDef is null)
            {
                // Released here because no background task will run to release it.
                semaphore.Release();
                return Error(
                    $"Failed to find {RequestProcessingFlag.Discover} message definition for API {apiDef.Id}", true);
            }

            // off the main message handling pipeline
            _ = Task.Run(async () =>
            {
                try
                {
                    await RunDeviceConnectivityCheckAsync(apiDef, discoverDef, msg).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error("Connectivity check failed", ex);
                }
                finally
                {
                    semaphore.Release(); // release semaphore
                }
            });

            return Success("Device connectivity check started");
        }

        /// <summary>
        /// Re-discovers every registered instance of the API. The online and offline update is sent
        /// first, then any search for offline devices is awaited, and only then are the NewDevices
        /// messages for online devices sent.
        /// </summary>
        private async Task RunDeviceConnectivityCheckAsync(SnmpApi apiDef, SnmpMessage discoverDef, InputNG msg)
        {
            try
            {
                // An API with no registered instances ends the check without any update message.
                var registeredSnmpSettings = SnmpStateObject.Instance.GetAllSettingsForApi(apiDef.Id);
                if (registeredSnmpSettings.Count == 0)
                {
                    Log.Info("There is no device to check connectivity.");
                    return;
                }

                Log.Info($"Checking connectivity for {registeredSnmpSettings.Count} devices");

                // Test registered device has reply to discovery
                var communityStringPairsToSearch = new HashSet<(string publicString, string privateString)>();

                // All instances are probed at once, without a batch limit.
                var results = await Task.WhenAll(registeredSnmpSettings.Select(async settings => await CheckDeviceConnectivityInternalAsync(discoverDef, settings, msg).ConfigureAwait(false))).ConfigureAwait(false);

                var connectedDevices = results.Where(x => x.online).Select(x => x.settings.ApiIpAddress).ToList();
                var disconnectedDevices = results.Where(x => !x.online).Select(x => x.settings.ApiIpAddress).ToList();
                // ApiKey holds the public and ApiSecret the private community string, as stored
                // for found agents; the HashSet merges repeats, so three offline devices sharing
                // one pair give a single search pair.
                foreach (var x in results.Where(x => !x.online).Select(x => (x.settings.ApiKey, x.settings.ApiSecret)))
                {
                    communityStringPairsToSearch.Add(x);
                }

                Task searchNewDevicesTask = null;
                if (communityStringPairsToSearch.Count > 0)
                {
                    Log.Info($"Detected offline devices. Run search new devices for {communityStringPairsToSearch.Count} community string pair(s)");
                    var searchNewDeviceSetList = communityStringPairsToSearch.ToList();

                    var publicStrings = searchNewDeviceSetList.Select(x => x.publicString).ToList();
                    var privateStrings = searchNewDeviceSetList.Select(x => x.privateString).ToList();

                    // If another search already holds SearchNewDevicesSemaphore, this search logs
                    // and returns at once.
                    searchNewDevicesTask = Task.Run(async () => await RunSearchForNewDevicesAsync(apiDef,
                        discoverDef,
                        publicStrings,
                        privateStrings));
                }

                Log.Info($"Device connectivity check finished. Online: {connectedDevices.Count}, offline: {disconnectedDevices.Count}");

                var deviceConnectivityCheckMsg = PACustomAlertHelper.BuildDeviceConnectivityUpdateMessage(apiDef.Id, connectedDevices, disconnectedDevices);
                SendToServerConnectionHandler(deviceConnectivityCheckMsg, this);

                if (searchNewDevicesTask is not null)
                {
                    await searchNewDevicesTask.ConfigureAwait(false);
                }

                foreach (var input in results.Where(x => x.input != null).Select(x => x.input).ToList())
                {
                    SendToServerConnectionHandler(input, this);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Exception when running device connectivity check", ex);
            }
        }

        /// <summary>
        /// Online means discovery with the stored settings returned a device; that device is
        /// wrapped in a NewDevices message for the instance address, which the caller sends later.
        /// </summary>
        private async Task<(SnmpSettings settings, bool online, InputNG input)> CheckDeviceConnectivityInternalAsync(SnmpMessage discoverDef, SnmpSettings snmpSettings, InputNG msg)
        {
            var dResultFromOldSnmpSettings = await this.SnmpConnection.DiscoverDeviceAsync(discoverDef, snmpSettings).ConfigureAwait(false);

            InputNG newDeviceInput = null;
            if (dResultFromOldSnmpSettings != null)
            {
                newDeviceInput = new InputNG("NewDevices", ConnectionInfo.Default, ConnectionStatusEvent.ConnectedMessage)
                {
                    NewDevices = JsonSerializer.SerializeToNode(new[] { dResultFromOldSnmpSettings }, JsonSerializerOptions)?.AsArray(),
                    TransactionId = TransactionHelper.GetTransactionId(),
                    ApiInstanceId = snmpSettings.ApiIpAddress,
                    ApiId = msg.ApiId
                };
            }

            return (snmpSettings, dResultFromOldSnmpSettings != null, newDeviceInput);
        }

        /// <summary>
        /// Maps each variable's OID to its hyphenated form and its SNMP data to a plain value;
        /// duplicate OIDs make ToDictionary throw, which the caller reports as an Error.
        /// </summary>
        private static JsonNode BuildResponsePayload(IList<Lextm.SharpSnmpLib.Variable> variables)
        {
            return JsonSerializer.SerializeToNode(variables.ToDictionary(
                    v => SnmpOidCache.GetHyphenatedFromObjectIdentifier(v.Id),
                    v => SnmpTypeMapping.CreateValueFromSnmpData(v.Data)), JsonSerializerOptions);
        }

        /// <summary>
        /// Message factory handed to NewDeviceHelper for batched flushes; each call gets a new
        /// transaction id.
        /// </summary>
        private static InputNG BuildNewDevicesMessage(string apiId, string apiInstanceId, IEnumerable<DiscoveredDevice> devices)
        {
            return new InputNG("NewDevices", ConnectionInfo.Default)
            {
                NewDevices = JsonSerializer.SerializeToNode(devices, JsonSerializerOptions)?.AsArray(),
                TransactionId = TransactionHelper.GetTransactionId(),
                ApiInstanceId = apiInstanceId,
                ApiId = apiId
            };
        }

        /// <summary>
        /// Reads the file fields from Resource: url and sha256Hash are required for every action, a
        /// top-level filename wins over file.name, and size is converted to int, so a missing size
        /// or Resource throws and ProcessDeviceActionAsync replies with an Error.
        /// </summary>
        private async Task<InputNG> ProcessFileRelatedActionAsync(InputNG msg, SnmpMessage snmpMessage, SnmpSettings settings)
        {
            string fileUrl = (string)msg.Resource["file"]?["url"];
            string fileHash = (string)msg.Resource["file"]?["sha256Hash"];
            int fileSize = (int)msg.Resource["file"]?["size"];
            string fileName = (string)(msg.Resource["filename"] ?? msg.Resource["file"]?["name"]);
            string drive = (string)msg.Resource["drive"];
            string version = (string)msg.Resource["file"]?["version"];

            if (string.IsNullOrWhiteSpace(fileUrl))
            {
                return Error("File url is missing", false);
            }

            if (string.IsNullOrWhiteSpace(fileHash))
            {
                return Error("File hash is missing", false);
            }

            // DownloadFile also needs a name and a drive, ExecuteFile needs nothing more, and
            // UpdateFirmware needs a name and a free pending-update slot for the device.
            switch (snmpMessage.RequestProcessingFlag)
            {
                case RequestProcessingFlag.DownloadFile:
                    if (string.IsNullOrWhiteSpace(fileName))
                    {
                        return Error("File name is missing", false);
                    }
                    if (string.IsNullOrWhiteSpace(drive))
                    {
                        return Error("Drive is missing", false);
                    }

                    // Values are captured before the background task starts; the reply only says
                    // the download began.
                    _ = Task.Run(async () =>
                    {
                        await ExecuteDownloadFileActionAsync(msg.ApiId, settings.ApiIpAddress, msg.DeviceId, msg.DeviceType, fileUrl, fileName, fileHash, fileSize, drive).ConfigureAwait(false);
                    });

                    return Success($"Started download file action to {settings.ApiIpAddress}, file size: {fileSize}");

                case RequestProcessingFlag.ExecuteFile:
                    _ = Task.Run(async () =>
                    {
                        await ExecuteDownloadDataActionAsync(msg.ApiId, settings.ApiIpAddress, msg.DeviceId, msg.DeviceType, fileUrl, fileHash).ConfigureAwait(false);
                    });

                    return Success($"Started execute file action to {settings.ApiIpAddress}, file size: {fileSize}");

                case RequestProcessingFlag.UpdateFirmware:
                    if (string.IsNullOrWhiteSpace(fileName))
                    {
                        return Error("File name is missing", false);
                    }

                    // A device already pending, or one the checker refuses to add, is rejected;
                    // once added, each failure path of ExecuteUpdateFirmwareActionAsync removes it
                    // again.
                    if (SnmpFirmwareUpdateChecker.UpdateIsPending(msg.DeviceId) ||
                        !SnmpFirmwareUpdateChecker.TryAddDeviceToPendingUpdate(msg.DeviceId, msg.DeviceType, msg.ApiId, snmpMessage, settings))
                    {
                        return Error("Another firmware update is executing on device", false);
                    }

                    _ = Task.Run(async () =>
                    {
                        await ExecuteUpdateFirmwareActionAsync(msg.ApiId, snmpMessage, settings, msg.DeviceId, msg.DeviceType, fileUrl, fileHash, fileName, version).ConfigureAwait(false);
                    });

                    return Success($"Started update firmware action to {settings.ApiIpAddress}, file size: {fileSize}");

                default:
                    return Error($"Unexpected request processing flag: {snmpMessage.RequestProcessingFlag}", false);
            }
        }

        /// <summary>
        /// Fetches the file from the file store by url and hash, writes it to the given drive over
        /// a direct connection disposed afterwards, and reports success or failure as an alert; an
        /// exception becomes a failure alert carrying its message.
        /// </summary>
        private async Task ExecuteDownloadFileActionAsync(string apiId, string ipAddress, string deviceId, string deviceType, string fileUrl, string fileName, string fileHash, int fileSize, string drive)
        {
            try
            {
                var dataStream = await SnmpStateObject.Instance.FileStoreModule.GetFileAsync(fileUrl, fileHash).ConfigureAwait(false);
                // await using accepts a null stream, so the null check can sit inside it.
                await using (dataStream)
                {
                    if (dataStream == null)
                    {
                        var alertMsg = "File download failed: Cannot retrieve file from File Store Service to device";
                        Log.Error(alertMsg);
                        await SendCustomZebraAlertToTEAsync(apiId, ipAddress, deviceId, deviceType, alertMsg, ZEBRAFILEDOWNLOADFAILUREALERT).ConfigureAwait(false);
                    }
                    else
                    {
                        using var connection = new ZebraDirectCommunicationHandler(ipAddress);
                        await connection.ConnectAsync();
                        await connection.DownloadFileAsync(fileName, fileSize, dataStream, drive).ConfigureAwait(false);
                        var successMsg = $"File download completed: Downloaded file {fileName} to device";
                        Log.Debug($"Finished downloading file to device {deviceId} @{ipAddress}");
                        await SendCustomZebraAlertToTEAsync(apiId, ipAddress, deviceId, deviceType, successMsg, ZEBRAFILEDOWNLOADSUCESSALERT).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                var alertMsg = $"File download failed: " + ex.Message;
                Log.Error(alertMsg, ex);
                await SendCustomZebraAlertToTEAsync(apiId, ipAddress, deviceId, deviceType, alertMsg, ZEBRAFILEDOWNLOADFAILUREALERT).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends the fetched file as raw data to the device rather than storing it under a name. A
        /// null stream, a false result from TryDownloadDataToDeviceAsync and an exception each
        /// produce the execute failure alert.
        /// </summary>
        private async Task ExecuteDownloadDataActionAsync(string apiId, string ipAddress, string deviceId, string deviceType, string fileUrl, string fileHash)
        {
            try
            {
                var dataStream = await SnmpStateObject.Instance.FileStoreModule.GetFileAsync(fileUrl, fileHash).ConfigureAwait(false);
                await using (dataStream)
                {
                    if (dataStream == null)
                    {
                        var alertMsg = "File execute failed: Cannot retrieve file from File Store Service to device";
                        Log.Error(alertMsg);
                        await SendCustomZebraAlertToTEAsync(apiId, ipAddress, deviceId, deviceType, alertMsg, ZEBRAEXECUTEFILESENTFAILUREALERT).ConfigureAwait(false);
                    }
                    else if (await ZebraDirectCommunicationHandler.TryDownloadDataToDeviceAsync(ipAddress, dataStream).ConfigureAwait(false))
                    {
                        var successMsg = $"File execute completed: Downloaded file to execute on device";
                        Log.Debug($"Sent file to execute on device {deviceId} @{ipAddress}");
                        await SendCustomZebraAlertToTEAsync(apiId, ipAddress, deviceId, deviceType, successMsg, ZEBRAEXECUTEFILESENTSUCESSALERT).ConfigureAwait(false);
                    }
                    else
                    {
                        var alertMsg = "File execute failed: Cannot download file to device";
                        Log.Error($"Failed to send file to execute on device {deviceId} @{ipAddress}");
                        await SendCustomZebraAlertToTEAsync(apiId, ipAddress, deviceId, deviceType, alertMsg, ZEBRAEXECUTEFILESENTFAILUREALERT).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                var alertMsg = "File execute failed: Exception when executing file run action";
                Log.Error(alertMsg, ex);
                await SendCustomZebraAlertToTEAsync(apiId, ipAddress, deviceId, deviceType, alertMsg, ZEBRAEXECUTEFILESENTFAILUREALERT).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reads the current firmware version first. With current "V1" and requested "V1" it
        /// reports success without sending anything; with no requested version the expected version
        /// equals the current one. Otherwise the image is sent and, after
        /// FirmwareUpdateTimeWaitBeforeCheckMs, the checker polls for the expected version.
        /// </summary>
        private async Task ExecuteUpdateFirmwareActionAsync(string apiId, SnmpMessage msgDef, SnmpSettings settings, string deviceId, string deviceType, string fileUrl, string fileHash, string fileName, string version)
        {
            try
            {
                string currentVersion = await SnmpConnection.GetFirmwareVersionAsync(msgDef, settings, deviceId).ConfigureAwait(false);

                if (string.IsNullOrEmpty(currentVersion))
                {
                    SnmpFirmwareUpdateChecker.RemoveDeviceFromPendingUpdate(deviceId);
                    string alertMsg = "Firmware update failed: Cannot start firmware update because fail to get current firmware version";
                    Log.Error(alertMsg);
                    await SendCustomZebraAlertToTEAsync(apiId, settings.ApiIpAddress, deviceId, deviceType, alertMsg, ZEBRAFIRMWAREUPDATEFAILUREALERT).ConfigureAwait(false);
                    return;
                }

                string expectedVersion = currentVersion;
                if (!string.IsNullOrEmpty(version))
                {
                    if (currentVersion.Equals(version))
                    {
                        SnmpFirmwareUpdateChecker.RemoveDeviceFromPendingUpdate(deviceId);
                        string alertMsg = "Firmware update success: Firmware is already up to date";
                        Log.Info(alertMsg);
                        await SendCustomZebraAlertToTEAsync(apiId, settings.ApiIpAddress, deviceId, deviceType, alertMsg, ZEBRAFIRMWAREUPDATESUCESSALERT).ConfigureAwait(false);
                        return;
                    }

                    expectedVersion = version;
                }

                Log.Info($"Updating fw for device {deviceId} @{settings.ApiIpAddress} from {currentVersion} to {expectedVersion}.");

                var dataStream = await SnmpStateObject.Instance.FileStoreModule.GetFileAsync(fileUrl, fileHash).ConfigureAwait(false);
                await using (dataStream)
                {
                    if (dataStream == null)
                    {
                        SnmpFirmwareUpdateChecker.RemoveDeviceFromPendingUpdate(deviceId);
                        string alertMsg = "Firmware update failed: Cannot retrieve firmware from File Store Service to device";
                        Log.Error(alertMsg);
                        await SendCustomZebraAlertToTEAsync(apiId, settings.ApiIpAddress, deviceId, deviceType, alertMsg, ZEBRAFIRMWAREUPDATEFAILUREALERT).ConfigureAwait(false);
                    }
                    else if (!await ZebraDirectCommunicationHandler.TryDownloadDataToDeviceAsync(settings.ApiIpAddress, dataStream).ConfigureAwait(false))
                    {
                        SnmpFirmwareUpdateChecker.RemoveDeviceFromPendingUpdate(deviceId);
                        string alertMsg = "Firmware update failed: Cannot download firmware to device";
                        Log.Error(alertMsg);
                        await SendCustomZebraAlertToTEAsync(apiId, settings.ApiIpAddress, deviceId, deviceType, alertMsg, ZEBRAFIRMWAREUPDATEFAILUREALERT).ConfigureAwait(false);
                    }
                    else
                    {
                        // Firmware uploaded does not immediately update the device firmware internally
                        // The device takes some time to update firmware internally
                        int timeWaitBeforeCheckMs = SnmpStateObject.Instance.FirmwareUpdateTimeWaitBeforeCheckMs;
                        Log.Debug($"Uploaded firmware version {expectedVersion} to device {deviceId}. Waiting {timeWaitBeforeCheckMs}ms before checking fw version...");

                        await Task.Delay(timeWaitBeforeCheckMs).ConfigureAwait(false);

                        // The pending entry stays in place here; the checker's completion
                        // callback, wired in Start, sends the final alert.
                        SnmpFirmwareUpdateChecker.StartPollingDeviceFwVersion(deviceId, expectedVersion, currentVersion);
                    }
                }
            }
            catch (Exception ex)
            {
                // The pending entry is removed on exceptions too, so the device can be updated
                // again.
                SnmpFirmwareUpdateChecker.RemoveDeviceFromPendingUpdate(deviceId);
                string alertMsg = "Firmware update failed: Exception when executing update firmware action";
                Log.Error(alertMsg, ex);
                await SendCustomZebraAlertToTEAsync(apiId, settings.ApiIpAddress, deviceId, deviceType, alertMsg, ZEBRAFIRMWAREUPDATEFAILUREALERT).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Callback from the firmware checker. Success picks the success alert id; a timeout
        /// reports the configured check timeout in minutes, so 600 seconds gives 10; any other
        /// failure names the version the device reports.
        /// </summary>
        private void OnFirmwareUpdateCompleted(BaseFirmwareUpdateChecker<SnmpMessage>.PendingFirmwareUpdateInfo info, bool success, bool isTimeout, string actualFw)
        {
            var alertId = success ? ZEBRAFIRMWAREUPDATESUCESSALERT : ZEBRAFIRMWAREUPDATEFAILUREALERT;
            string alertMessage;
            if (success)
            {
                alertMessage = $"Executed firmare update to {info.ExpectedFwVersion} successfully.";
            }
            else if (isTimeout)
            {
                var timeOutfwCheck = TimeSpan.FromSeconds(SnmpStateObject.Instance.FirmwareUpdateVersionCheckTimeoutInSeconds);
                alertMessage = $"Executed firmare update to {info.ExpectedFwVersion} but device has not responded after {timeOutfwCheck.TotalMinutes} minutes.";
            }
            else
            {
                alertMessage = $"Executed firmware update to {info.ExpectedFwVersion} but device is on {actualFw}.";
            }

            // Sent from a background task because this callback is synchronous.
            _ = Task.Run(async () =>
            {
                await SendCustomZebraAlertToTEAsync(info.ApiId, info.Settings.ApiIpAddress, info.DeviceId, info.DeviceType, alertMessage, alertId).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Packs alert id, current UTC time and message into the resource and sends it on
        /// TEConnection; send errors are logged, not thrown, so callers inside catch blocks are not
        /// interrupted.
        /// </summary>
        private async Task SendCustomZebraAlertToTEAsync(string apiId, string apiInstanceId, string deviceId, string deviceType, string message, int alertId)
        {
            try
            {
                // The alert id is sent as a string and the timestamp uses DateTimeOffset's default
                // ToString format.
                Dictionary<string, object> responseData = new Dictionary<string, object>
                {
                    ["alert-id"] = alertId.ToString(),
                    ["alert-timestamp"] = DateTimeOffset.UtcNow.ToString(),
                    ["alert-level-text"] = message
                };

                var zebraAlertMsg = new InputNG(ZebraAlertMessageId, ConnectionInfo.Default)
                {
                    TransactionId = TransactionHelper.GetTransactionId(),
                    DeviceId = deviceId,
                    DeviceType = deviceType,
                    ApiId = apiId,
                    ApiInstanceId = apiInstanceId,
                    Resource = JsonSerializer.SerializeToNode(responseData, JsonSerializerOptions)
                };

                TEConnection.Send(zebraAlertMsg, this);
            }
            catch (Exception ex)
            {
                Log.Error($"Fail to send custom zebra alert to TE", ex);
            }
        }

        private async Task<string> OnGetFwVersionStringAsync(string apiId, SnmpMessage msgDef, SettingsNG settings, string deviceId)
        {
            // Version reader given to the firmware checker; the cast means settings of any other
            // type would throw.
            return await SnmpConnection.GetFirmwareVersionAsync(msgDef, (SnmpSettings)settings, deviceId).ConfigureAwait(false);
        }

        /// <summary>
        /// Deserializes the certificate request with default, case-sensitive JSON options and opens
        /// the direct connection before replying, so connection failures go back to the caller.
        /// HasCertificates also tells whether this is a CA request. The open connection is handed
        /// to the background task, which disposes it.
        /// </summary>
        private async Task<InputNG> ProcessDownloadCertificateActionAsync(InputNG msg, SnmpMessage snmpMessage, SnmpSettings settings)
        {
            DownloadCertificateInputMessage certInputMsg = msg.Resource?.Deserialize<DownloadCertificateInputMessage>(options: null);
            bool isCaCert = false;
            if (certInputMsg == null || !certInputMsg.HasCertificates(out isCaCert))
            {
                return Error("Input does not contain any certificate", false);
            }
            try
            {
                var connection = new ZebraDirectCommunicationHandler(settings.ApiIpAddress);
                if (!await connection.ConnectAsync())
                {
                    return Error($"Cannot open connection for Zebra communication with device {settings.ApiIpAddress}", false);
                }

                _ = Task.Run(async () =>
                {
                    await ExecuteDownloadCertificatesActionAsync(msg.ApiId, settings.ApiIpAddress, msg.DeviceId, msg.DeviceType, isCaCert, connection, certInputMsg);
                });

                return Success("Certificate download started");
            }
            catch (Exception ex)
            {
                return Error($"Exception when downloading certificate on device {msg.DeviceId} @{settings.ApiIpAddress}", ex);
            }
        }

        /// <summary>
        /// Fetches either the CA certificate or the client certificate and key from the file store,
        /// writes each to drive E: in that order and sends one success or failure alert. Streams
        /// and the connection are disposed in finally whatever the outcome; the int cast of Length
        /// needs streams with a known length.
        /// </summary>
        private async Task ExecuteDownloadCertificatesActionAsync(string apiId, string ipAddress, string deviceId, string deviceType, bool executeForCa, ZebraDirectCommunicationHandler connection, DownloadCertificateInputMessage certInputMsg)
        {
            var dataStreams = new List<(string Name, Stream Data)>();
            try
            {
                if (executeForCa)
                {
                    dataStreams.Add(await ZebraCertificateHelper.GetCertFromFileStoreAsync(SnmpStateObject.Instance.FileStoreModule, certInputMsg.CaCertificate.Url, certInputMsg.CaCertificate.Sha256Hash, certInputMsg.CertificateType, ZebraCertificateHelper.CertType.Ca));
                }
                else
                {
                    var clientCertStream = await ZebraCertificateHelper.GetCertFromFileStoreAsync(SnmpStateObject.Instance.FileStoreModule, certInputMsg.ClientCertificate.Url, certInputMsg.ClientCertificate.Sha256Hash, certInputMsg.CertificateType, ZebraCertificateHelper.CertType.Client);
                    var clientKeyStream = await ZebraCertificateHelper.GetCertFromFileStoreAsync(SnmpStateObject.Instance.FileStoreModule, certInputMsg.ClientCertificateKey.Url, certInputMsg.ClientCertificateKey.Sha256Hash, certInputMsg.CertificateType, ZebraCertificateHelper.CertType.Key);
                    dataStreams.AddRange([clientCertStream, clientKeyStream]);
                }

                foreach (var item in dataStreams)
                {
                    var (name, data) = item;
                    // Certificates are stored on drive E:
                    await connection.DownloadFileAsync(name, (int)data.Length, data, "E:");
                    Log.Debug($"Sent certificate {name} to device {deviceId} @ {ipAddress}");
                }

                // The success text names the certificate category and whether the root or the
                // client pair was sent.
                var successMsg = $"{certInputMsg.CertificateType} {(executeForCa ? "Root Certificate" : "Client Certificates")} downloaded to device";
                var alertId = GetCertificateDownloadAlertId(true, certInputMsg.CertificateType, executeForCa);
                await SendCustomZebraAlertToTEAsync(apiId, ipAddress, deviceId, deviceType, successMsg, alertId);
            }
            catch (Exception ex)
            {
                var alertMsg = "Download certificate failed: " + ex.Message;
                Log.Error(alertMsg, ex);
                // The failure alert id uses the same category and root flag as the success path.
                var alertId = GetCertificateDownloadAlertId(false, certInputMsg.CertificateType, executeForCa);
                await SendCustomZebraAlertToTEAsync(apiId, ipAddress, deviceId, deviceType, alertMsg, alertId).ConfigureAwait(false);
            }
            finally
            {
                foreach (var item in dataStreams) item.Data.Dispose();
                connection?.Dispose();
            }
        }

        /// <summary>
        /// Picks the alert id by outcome, category and root flag. Only the exact, case-sensitive
        /// "LAN" selects the LAN codes and any other category uses the WIFI codes, so ("LAN",
        /// false) on success gives ZEBRADOWNLOADLANCLIENTSUCCESSALERT and ("wifi", true) on failure
        /// gives ZEBRADOWNLOADWIFIROOTFAILUREALERT.
        /// </summary>
        private static int GetCertificateDownloadAlertId(bool success, string certCategory, bool isRoot)
        {
            if (success)
            {
                return (certCategory, isRoot) switch
                {
                    ("LAN", false) => ZEBRADOWNLOADLANCLIENTSUCCESSALERT,
                    ("LAN", true) => ZEBRADOWNLOADLANROOTSUCCESSALERT,
                    (_, false) => ZEBRADOWNLOADWIFICLIENTSUCCESSALERT,
                    (_, true) => ZEBRADOWNLOADWIFIROOTSUCCESSALERT,
                };
            }

            return (certCategory, isRoot) switch
            {
                ("LAN", false) => ZEBRADOWNLOADLANCLIENTFAILUREALERT,
                ("LAN", true) => ZEBRADOWNLOADLANROOTFAILUREALERT,
                (_, false) => ZEBRADOWNLOADWIFICLIENTFAILUREALERT,
                (_, true) => ZEBRADOWNLOADWIFIROOTFAILUREALERT,
            };
        }

        /// <summary>
        /// The Snmp connection is stored here as the SnmpConnection. All other connection types
        /// are handled by the base class.
        /// </summary>
        public override void AddConnection(IConnection connection, ConnectionType type = ConnectionType.TransactionEngine)
        {
            // Only the SNMP connection is kept in this class; every other type goes to the base
            // class.
            switch (type)
            {
                case ConnectionType.Snmp:
                    SnmpConnection = (SnmpConnection)connection;
                    break;

                default:
                    base.AddConnection(connection, type);
                    break;
            }
        }

        public override IConnection GetConnection(ConnectionType type = ConnectionType.TransactionEngine)
        {
            switch (type)
            {
                // Returns null for Snmp until a connection has been added.
                case ConnectionType.Snmp:
                    return SnmpConnection;
                default:
                    return base.GetConnection(type);
            }
        }

        public override void RemoveConnection(ConnectionType type = ConnectionType.TransactionEngine)
        {
            switch (type)
            {
                // Clearing the SNMP connection leaves later discovery and device actions without a
                // connection to use.
                case ConnectionType.Snmp:
                    SnmpConnection = null;
                    break;

                default:
                    base.RemoveConnection(type);
                    break;
            }
        }

        /// <summary>
        /// Precedence: a non-null deviceConnectedFlag decides alone; otherwise success gives
        /// DeviceActionSuccess; otherwise a protocol error beats a timeout. For isSuccess false,
        /// isTimeout true and isProtocolError true the result is ProtocolLevelError, and with both
        /// flags false it is DisconnectedMessage.
        /// </summary>
        public override ConnectionStatusEvent CalculateConnectionStatusEvent(bool isSuccess, bool? deviceConnectedFlag, bool isTimeout, bool isProtocolError)
        {
            ConnectionStatusEvent status;

            if (deviceConnectedFlag != null)
            {
                status = deviceConnectedFlag == true ? ConnectionStatusEvent.DevicePropertyConnected : ConnectionStatusEvent.DevicePropertyDisconnected;
            }
            else
            {
                if (isSuccess)
                {
                    status = ConnectionStatusEvent.DeviceActionSuccess;
                }
                else
                {
                    if (isProtocolError)
                    {
                        status = ConnectionStatusEvent.ProtocolLevelError;
                    }
                    else
                    {
                        status = isTimeout ? ConnectionStatusEvent.Timeout : ConnectionStatusEvent.DisconnectedMessage;
                    }
                }
            }

            return status;
        }
    }
}
