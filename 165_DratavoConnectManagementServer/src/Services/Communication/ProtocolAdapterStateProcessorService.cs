/*
 * Handles protocol adapter (PA) events that arrive through the transaction engine, and sends
 * management data back to the adapters. Run subscribes two handlers: one for PA connection-state
 * events and one for changes to the cluster's management-server list. Dispose removes both
 * subscriptions. A connect event runs a fixed sequence. It associates protocols, cleans up
 * instances, applies state overrides, and then sends the file-store certificate, the protocol
 * initialization messages and the print-server info. Action responses for Register, Unregister and
 * InitializeProtocol update protocol instances and initialization state in the database. Most
 * entry points do nothing once the server is in standby mode, and cluster-member adapters are
 * routed through the consensus and cluster-status services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FeatureManagement;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Encryption;
using Dratavo.Connect.ManagementServer.Services.FileStore;
using Dratavo.Connect.ManagementServer.Services.ProtocolAdapters;
using Dratavo.Connect.ManagementServer.Services.ProtocolDefinitions;
using Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using InitializeProtocolMessage = Dratavo.Connect.Protocols.Utilities.PACommon.InitializeProtocolMessage;
using ProtocolDefinition = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolDefinition;

namespace Dratavo.Connect.ManagementServer.Services.Communication
{
    /// <summary>
    /// A class that process protocol adapter messages originated in the transaction engine
    /// </summary>
    public class ProtocolAdapterStateProcessorService : IProtocolAdapterStateProcessorService, IDisposable
    {
        /// <summary>
        /// A single static logger shared by every instance of this class; its source context is
        /// taken from the declaring type through reflection at type initialization.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
        /// <summary>
        /// Key under which CreateProtocolAdapterInitAction stores the protocol definition file
        /// inside the InitializeProtocolMessage it builds.
        /// </summary>
        private const string InitializeProtocolActionInputId = "File";

        /// <summary>
        /// Initializes a new instance of the <see cref="ProtocolAdapterStateProcessorService"/> class.
        /// </summary>
        /// <param name="protocolAdaptersService">The protocol adapters service</param>
        /// <param name="communicationService">The communication service</param>
        /// <param name="protocolDefinitionService">The protocol definition service</param>
        /// <param name="encryptionService">The encryption service</param>
        /// <param name="clusterOrchestrationService">The cluster orchestration service</param>
        /// <param name="msUrlService">The management server URLs service</param>
        /// <param name="fileStoreClient">The file store client</param>
        /// <param name="actionCreationService">The action creation service</param>
        /// <param name="protocolAdapterApiRegisteredConsensusService">The protocol adapter API registered consensus service</param>
        /// <param name="protocolAdapterApiInstanceStatusConsensusService">The protocol adapter API all instances status consensus service</param>
        /// <param name="protocolAdapterClusterStatusService">The protocol adapter cluster status service</param>
        /// <param name="featureManagerSnapshot">The feature manager snapshot</param>
        /// <param name="settingsService">The settings service</param>
        public ProtocolAdapterStateProcessorService(IProtocolAdaptersService protocolAdaptersService
            , ICommunicationService communicationService
            , IProtocolDefinitionService protocolDefinitionService
            , IEncryptionService encryptionService
            , IClusterOrchestrationService clusterOrchestrationService
            , IMsUrlService msUrlService
            , IFileStoreClient fileStoreClient
            , IActionCreationService actionCreationService
            , IProtocolAdapterApiRegisteredConsensusService protocolAdapterApiRegisteredConsensusService
            , IProtocolAdapterApiInstanceStatusConsensusService protocolAdapterApiInstanceStatusConsensusService
            , IProtocolAdapterClusterStatusService protocolAdapterClusterStatusService
            , IFeatureManagerSnapshot featureManagerSnapshot
            , ISettingsService settingsService)
        {
            // The constructor only stores its dependencies. No event subscription happens until
            // Run is called, so a constructed but unstarted instance receives no PA state or
            // cluster-list events.
            Log.Debug("ProtocolAdapterStateProcessorService constructor");
            ProtocolAdaptersService = protocolAdaptersService;
            CommunicationService = communicationService;
            ProtocolDefinitionService = protocolDefinitionService;
            EncryptionService = encryptionService;
            ClusterOrchestrationService = clusterOrchestrationService;
            MsUrlService = msUrlService;
            FileStoreClient = fileStoreClient;
            ActionCreationService = actionCreationService;
            ProtocolAdapterApiRegisteredConsensusService = protocolAdapterApiRegisteredConsensusService;
            ProtocolAdapterApiInstanceStatusConsensusService = protocolAdapterApiInstanceStatusConsensusService;
            ProtocolAdapterClusterStatusService = protocolAdapterClusterStatusService;
            FeatureManagerSnapshot = featureManagerSnapshot;
            SettingsService = settingsService;
        }

        /// <inheritdoc/>
        public void Run()
        {
            // From here on, each PA connect or disconnect event raised by the communication
            // service is handled by ProcessProtocolAdapterStateUpdateAsync.
            CommunicationService.RegisterProtocolAdapterStateEventAsyncListener(ProcessProtocolAdapterStateUpdateAsync);
            // Changes to the cluster component list are re-broadcast as a management-server list
            // to connected PAs that are not cluster members; see
            // ManagementServerListUpdatedHandlerAsync.
            ClusterOrchestrationService.RegisterComponentListUpdatedHandler(ManagementServerListUpdatedHandlerAsync);
        }

        /// <summary>
        /// Cleanup service resources.
        /// </summary>
        public void Dispose()
        {
            // Removes the same delegates that Run added. Delegates built from the same method on
            // the same instance compare equal, so unsubscribing with a new method-group conversion
            // matches the registered handler.
            CommunicationService?.UnRegisterProtocolAdapterStateEventAsyncListener(ProcessProtocolAdapterStateUpdateAsync);
            ClusterOrchestrationService.UnRegisterComponentListUpdatedHandler(ManagementServerListUpdatedHandlerAsync);
        }

        #region Private Properties

        /// <summary>
        /// The only dependency property here that has a setter; in the code shown it is assigned
        /// only in the constructor.
        /// </summary>
        private IProtocolAdaptersService ProtocolAdaptersService { get; set; }

        /// <summary>
        /// Gets the communication service.
        /// </summary>
        /// <returns>The communication service.</returns>
        private ICommunicationService CommunicationService { get; }

        /// <summary>
        /// Gets the protocol definition service.
        /// </summary>
        /// <returns>The protocol definition service.</returns>
        private IProtocolDefinitionService ProtocolDefinitionService { get; }

        /// <summary>
        /// Gets the encryption service.
        /// </summary>
        /// <returns>The encryption service.</returns>
        private IEncryptionService EncryptionService { get; }

        /// <summary>
        /// Gets the cluster orchestration service.
        /// </summary>
        /// <returns>The cluster orchestration service.</returns>
        private IClusterOrchestrationService ClusterOrchestrationService { get; }

        /// <summary>
        /// Gets the MS urls service.
        /// </summary>
        /// <returns>The MS urls service.</returns>
        private IMsUrlService MsUrlService { get; }

        /// <summary>
        /// Gets the file store client.
        /// </summary>
        /// <returns>The file store client.</returns>
        private IFileStoreClient FileStoreClient { get; }

        /// <summary>
        /// Gets the action creation service.
        /// </summary>
        /// <returns>The action creation service.</returns>
        private IActionCreationService ActionCreationService { get; }

        /// <summary>
        /// Gets the protocol adapter API registered consensus service.
        /// </summary>
        /// <returns>The protocol adapter API registered consensus service.</returns>
        private IProtocolAdapterApiRegisteredConsensusService ProtocolAdapterApiRegisteredConsensusService { get; }

        /// <summary>
        /// Gets the protocol adapter API instance status consensus service.
        /// </summary>
        /// <returns>The protocol adapter API instance status consensus service.</returns>
        private IProtocolAdapterApiInstanceStatusConsensusService ProtocolAdapterApiInstanceStatusConsensusService { get; }

        /// <summary>
        /// Gets the protocol adapter cluster status service.
        /// </summary>
        /// <returns>The protocol adapter cluster status service.</returns>
        private IProtocolAdapterClusterStatusService ProtocolAdapterClusterStatusService { get; }

        /// <summary>
        /// Gets the feature manager snapshot.
        /// </summary>
        /// <returns>The feature manager snapshot.</returns>
        private IFeatureManagerSnapshot FeatureManagerSnapshot { get; }

        /// <summary>
        /// Gets the settings service.
        /// </summary>
        /// <returns>The settings service.</returns>
        private ISettingsService SettingsService { get; }

        #endregion Private Properties

        #region Packets processing

        /// <summary>
        /// Processes a received protocol action response.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="actionResponse">The action response.</param>
        /// <returns>An awaitable task.</returns>
        public async Task ProcessProtocolActionResponseAsync(ApplicationDbContext context, ActionResponse actionResponse)
        {
            // A standby server leaves action responses completely untouched: no instance is
            // created or deleted, and no initialization state is written.
            if (ClusterOrchestrationService.IsStandbyMode)
            {
                Log.Debug("Ignoring ProcessProtocolActionResponseAsync in 'standby' mode");
                return;
            }

            // Both lookups must succeed. Because && short-circuits, a missing protocol stops the
            // adapter lookup, so only one "not found" error is logged. Each helper logs its own
            // miss.
            if (TryGetProtocol(actionResponse.ProtocolInternalId, out var protocol) &&
                TryGetProtocolAdapter(actionResponse.ProtocolAdapterInternalId, out var protocolAdapter))
            {
                // ActionId is compared with an ordinal, case-sensitive string.Equals. An id other
                // than the three handled here falls through with no effect.
                if (actionResponse.ActionId.Equals("Register"))
                {
                    // A protocol instance is recorded only for a successful registration that
                    // reports an address. A failed or address-less response skips this block but
                    // still reaches the cluster bookkeeping below.
                    if (actionResponse.Success && !string.IsNullOrEmpty(actionResponse.ProtocolInstanceAddress))
                    {
                        // Builds the same ApiRegistered shape as a direct API-registered
                        // notification, so both sources share ProcessApiRegisteredAsync. The
                        // adapter and protocol ids come from the looked-up entities rather than
                        // straight from the response.
                        var apiRegistered = new Connect.TransactionEngine.Communication.ApiRegistered()
                        {
                            ProtocolAdapterInternalId = protocolAdapter.InternalId,
                            ProtocolInstanceAddress = actionResponse.ProtocolInstanceAddress,
                            ProtocolInternalId = protocol.InternalId,
                            RegisterAPISettingsJson = actionResponse.RegisterAPISettingsJson
                        };
                        // For a cluster member, this call may defer to consensus and then attach
                        // the instance to the cluster adapter instead of this member.
                        await ProcessApiRegisteredAsync(context, apiRegistered, protocolAdapter, protocol).ConfigureAwait(false);
                    }

                    // This runs whether or not the registration succeeded, so the cluster services
                    // also learn about failed registrations on members.
                    if (protocolAdapter.ClusterRole == ProtocolAdapterClusterRole.ClusterMember)
                    {
                        ActionResponseClusterMetadata? clusterMetadata = null;
                        // The "== true" turns the nullable result into a plain condition. A null
                        // Metadata or a missing key leaves clusterMetadata null, and the "as" cast
                        // also yields null if the stored entry has another type.
                        if (actionResponse.Metadata?.TryGetValue(ActionResponseMetadataIds.ActionResponseClusterMetadata, out var metadata) == true)
                        {
                            clusterMetadata = metadata as ActionResponseClusterMetadata;
                        }

                        // The static helper on the concrete ProtocolAdapters class is chosen by
                        // component type. Adapter types that support per-API-instance consensus
                        // report to that service; all other types update the cluster-wide member
                        // statuses instead.
                        if (ProtocolAdapters.ProtocolAdapterApiInstanceStatusConsensusService.ProtocolAdapterSupportsApiInstanceConsensus(protocolAdapter.ComponentType))
                        {
                            await ProtocolAdapterApiInstanceStatusConsensusService.OnApiInstanceRegisterAction(
                                protocolAdapter.Id,
                                actionResponse.Success,
                                actionResponse.ProtocolInternalId,
                                actionResponse.ProtocolInstanceAddress,
                                clusterMetadata,
                                protocolAdapter.ComponentType).ConfigureAwait(false);
                        }
                        else
                        {
                            await ProtocolAdapterClusterStatusService.UpdateClusterMemberStatusesAfterApiRegistrationAsync(
                                protocolAdapter.Id,
                                actionResponse.Success,
                                clusterMetadata,
                                protocolAdapter.ComponentType).ConfigureAwait(false);
                        }
                    }
                }
                else if (actionResponse.ActionId.Equals("Unregister"))
                {
                    // An Unregister response without an instance address is ignored entirely,
                    // including logging.
                    if (!string.IsNullOrEmpty(actionResponse.ProtocolInstanceAddress))
                    {
                        if (actionResponse.Success)
                        {
                            Log.Debug(
                                "Protocol with InternalId:{ProtocolInternalId} and protocol adapter with InternalId: {ProtocolAdapterInternalId} successfully unregistered from {ActionResponseProtocolInstanceAddress}",
                                protocol.InternalId, protocolAdapter.InternalId, actionResponse.ProtocolInstanceAddress);
                        }
                        else
                        {
                            // We error message and continue to remove the protocol instance from our internal database because
                            // it might be that the PA failed as a result of us using a different server certificate to the one
                            // it was registered with in the first place.
                            Log.Warning(
                                "Failed to unregister protocol instance {ActionResponseProtocolInstanceAddress} from protocol with InternalId: {ProtocolInternalId} and protocol adapter with InternalId: {ProtocolAdapterInternalId}. Removing the protocol instance from the database",
                                actionResponse.ProtocolInstanceAddress, protocol.InternalId, protocolAdapter.InternalId);
                        }
                        // For MQTT PAs, every protocol instance of the adapter is removed, not
                        // only the reported address. Other types delete just the instance matching
                        // this address, adapter and protocol.
                        if (protocolAdapter.ComponentType == ComponentType.MqttPA)
                        {
                            await RemoveAllProtocolInstancesFromAdapterAsync(context, protocolAdapter).ConfigureAwait(false);
                        }
                        else
                        {
                            await ProtocolAdaptersService
                                .DeleteProtocolInstanceAsync(context, actionResponse.ProtocolInstanceAddress, protocolAdapter.InternalId, protocol.InternalId)
                                .ConfigureAwait(false);
                        }
                        
                    }
                }
                else if (actionResponse.ActionId.Equals("InitializeProtocol"))
                {
                    if (actionResponse.Success)
                    {
                        Log.Debug(
                            "Updating protocol with InternalId:{ProtocolInternalId} and protocol adapter with InternalId: {ProtocolAdapterInternalId} to INITIALIZED",
                            protocol.InternalId, protocolAdapter.InternalId);

                        // Returns null if Message cannot be deserialized. The protocol is still
                        // marked initialized, just without success details.
                        var successDetails = ParseInitializeSuccessResponse(actionResponse);

                        // The true flag and the parsed details are stored together for this
                        // adapter/protocol pair, keyed by the database ids rather than the
                        // internal ids.
                        await ProtocolAdaptersService
                            .UpdateProtocolInitializedStateOfProtocolAdapterAsync(context, protocolAdapter.Id, protocol.Id, true, successDetails)
                            .ConfigureAwait(false);

                        // Only cluster members tell the consensus service about a successful
                        // initialization. ClusterProtocolAdapterId must be set for a member, or
                        // the Value access throws. successDetails may be null if parsing failed,
                        // and then no unreachable addresses are passed on.
                        if (protocolAdapter.IsClusterMember())
                        {
                            await ProtocolAdapterApiInstanceStatusConsensusService.OnPaInitializeSuccess(protocolAdapter.ClusterProtocolAdapterId!.Value,
                                protocolAdapter.Id, protocol.InternalId, successDetails?.UnreachableApiInstanceAddresses!).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        // A null Message is logged as "-" so the template always has a value.
                        Log.Debug(
                            "Updating protocol with InternalId:{ProtocolInternalId} and protocol adapter with InternalId: {ProtocolAdapterInternalId} to NOT INITIALIZED. Details: {ActionResponseMessage}",
                            protocol.InternalId, protocolAdapter.InternalId, actionResponse.Message ?? "-");

                        // A failed initialization clears the initialized state and passes no
                        // details.
                        await ProtocolAdaptersService
                            .UpdateProtocolInitializedStateOfProtocolAdapterAsync(context, protocolAdapter.Id, protocol.Id, false, null)
                            .ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Processes an API registered notification.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="apiRegistered">The API registered notification.</param>
        /// <param name="protocolAdapter">The protocol adapter.</param>
        /// <param name="protocol">The protocol.</param>
        /// <returns>The created protocol instance.</returns>
        public async Task<ProtocolInstance?> ProcessApiRegisteredAsync(ApplicationDbContext context, Connect.TransactionEngine.Communication.ApiRegistered apiRegistered, ProtocolAdapter protocolAdapter, ProtocolDefinition protocol)
        {
            // In standby, no instance is created and callers receive null, just as when consensus
            // declines.
            if (ClusterOrchestrationService.IsStandbyMode)
            {
                Log.Debug("Ignoring ProcessApiRegisteredAsync in 'standby' mode");
                return null;
            }
            if (protocolAdapter.IsClusterMember())
            {
                // A member's instances belong to its cluster adapter. The null-forgiving operators
                // assume that both the cluster id and the adapter it points to exist.
                var clusterProtocolAdapter = ProtocolAdaptersService.GetProtocolAdapterById(protocolAdapter.ClusterProtocolAdapterId!.Value)!;

                var consensusResult = await ProtocolAdapterApiRegisteredConsensusService.ProcessApiRegisteredNotificationAsync(
                    context, apiRegistered, clusterProtocolAdapter, protocolAdapter, protocol).ConfigureAwait(false);

                // Consensus decides whether this member's notification is the one that creates the
                // instance. Otherwise the notification is absorbed and null is returned.
                if (!consensusResult.ProceedWithCreatingProtocolInstance)
                {
                    return null;
                }

                // Reassigning the parameter makes the rest of the flow use the cluster adapter.
                // For example, member 12 in cluster 5 produces an instance stored under protocol
                // adapter id 5.
                protocolAdapter = clusterProtocolAdapter;
            }

            return await FinalizeCreationOfProtocolInstanceAsync(context, apiRegistered, protocolAdapter, protocol).ConfigureAwait(false);
        }

        /// <summary>
        /// Public so it can be driven without the standby and consensus checks above. The order is:
        /// remove conflicting instances (MQTT only), create or update the instance with encrypted
        /// settings, then mark it connected.
        /// </summary>
        public async Task<ProtocolInstance?> FinalizeCreationOfProtocolInstanceAsync(ApplicationDbContext context, Connect.TransactionEngine.Communication.ApiRegistered apiRegistered, ProtocolAdapter protocolAdapter, ProtocolDefinition protocol)
        {
            Log.Information(
                "Protocol with InternalId:{ProtocolInternalId} and protocol adapter with InternalId: {ProtocolAdapterInternalId} successfully registered to ${ApiRegisteredProtocolInstanceAddress}",
                protocol.InternalId, protocolAdapter.InternalId, apiRegistered.ProtocolInstanceAddress);

            // If the protocol adapter uses a certificate to register an API instance (e.g. LogicalDevice)
            // we need to remove possibly conflicting protocol instances from the protocol adapter (instances
            // that have the same certificate but a different address).
            await RemoveAnyConflictingProtocolInstancesFromAdapterAsync(context, protocolAdapter, apiRegistered).ConfigureAwait(false);
            // Conflict removal keeps any instance already at the new address, so an existing
            // instance at this address is updated here rather than recreated.
            var protocolInstance = await CreateOrUpdateProtocolInstance(
                context, apiRegistered.ProtocolInstanceAddress, protocol.Id, protocolAdapter.Id, apiRegistered.RegisterAPISettingsJson).ConfigureAwait(false);

            // Null only when the registration settings JSON is blank. Conflicting MQTT instances
            // have already been deleted by then, and nothing is connected.
            if (protocolInstance == null)
            {
                Log.Error("Failed to process API registration message: Registration credentials are missing");
                return null;
            }
            // Connecting happens only after the instance row exists with its encrypted settings.
            await ProtocolAdaptersService
                .ConnectProtocolInstanceAsync(context, protocolInstance)
                .ConfigureAwait(false);

            return protocolInstance;
        }

        /// <summary>
        /// Processes a protocol adapter state update.
        /// </summary>
        /// <param name="context">The database context.</param>
        /// <param name="state">The state.</param>
        /// <returns>An awaitable task.</returns>
        public async Task ProcessProtocolAdapterStateUpdateAsync(ApplicationDbContext context, Connect.TransactionEngine.Communication.ProtocolAdapterState state)
        {
            // Retrieve the component type
            var componentType = ProtocolAdapterTypeToComponentType(state.PaType);

            // On disconnect, cluster orchestration is told before the standby check, so even a
            // standby server records the change.
            if (!state.IsConnected)
            {
                await ClusterOrchestrationService.RegisterProtocolAdapterConnectionStateChanged(state.ProtocolAdapterId, componentType, false).ConfigureAwait(false);
                if (ClusterOrchestrationService.IsStandbyMode)
                {
                    Log.Debug("Ignoring part of a ProcessProtocolAdapterStateUpdateAsync logic in 'standby' mode");
                    return;
                }

                Log.Debug("PA state NOT connected: {StateProtocolAdapterId} @ {StateIpAddress}", state.ProtocolAdapterId, state.IpAddress);
                
                // Returns null when no adapter with this internal id is known; that case is only
                // logged.
                var protocolAdapter = await ProtocolAdaptersService.DisconnectProtocolAdapterAsync(context, state.ProtocolAdapterId)
                    .ConfigureAwait(false);

                if (protocolAdapter == null)
                {
                    Log.Error("Receive a 'protocol adapter is disconnected' event for an unknown protocol adapter with internalId {StateProtocolAdapterId}.", state.ProtocolAdapterId);
                }
            }
            else
            {
                // A standby server still reports the PA as connected and sends it the
                // management-server list, but it skips all database work and initialization below.
                if (ClusterOrchestrationService.IsStandbyMode)
                {
                    await RegisterStateChangeWithClusterAsync(state.ProtocolAdapterId, componentType, true);
                    Log.Debug("Ignoring part of a ProcessProtocolAdapterStateUpdateAsync logic in 'standby' mode");
                    return;
                }

                Log.Debug("PA ({StatePaType}) state is CONNECTED: {StateProtocolAdapterId} @ {StateIpAddress}. ComponentType = {ComponentType}",
                    state.PaType, state.ProtocolAdapterId, state.IpAddress, componentType);

                // versionUpdateStarted is true when connecting began a remote update of the PA
                // instead of a normal connection.
                var (protocolAdapter, versionUpdateStarted) = 
                    await ProtocolAdaptersService.TryConnectProtocolAdapterAsync(
                        context, state.ProtocolAdapterId, state.IpAddress, state.Version, componentType, state.RuntimeIdentifier, state.PaPurpose)
                    .ConfigureAwait(false);

                // Runs before the null and update checks. A PA undergoing a version update is
                // reported to the cluster as disconnected (false), and every PA, even an unknown
                // one, still receives the management-server list.
                await RegisterStateChangeWithClusterAsync(state.ProtocolAdapterId, componentType, !versionUpdateStarted);

                if (versionUpdateStarted)
                {
                    Log.Debug("PA disconnected for remote update: {StateProtocolAdapterId} @ {StateIpAddress}. ComponentType = {ComponentType}",
                        state.ProtocolAdapterId, state.IpAddress, componentType);
                    return;
                }

                // Unknown adapters get no database work and no initialization messages.
                if (protocolAdapter == null)
                {
                    Log.Error("Receive a 'protocol adapter is connected' event for an unknown protocol adapter with internalId {StateProtocolAdapterId}.", state.ProtocolAdapterId);
                    return;
                }

                // The order matters. Newly matched protocols must be associated before
                // initialization messages are built so that they are included. The instance
                // cleanup and the state overrides, such as the MQTT tenant flag rewrite, also run
                // before those messages read the registration settings.
                await AssociateNewProtocolsWithPaAsync(context, protocolAdapter, state.PaType)
                    .ConfigureAwait(false);

                // Disconnect any protocol instances that are missing registration credentials e.g. brokerUri, brokerUsername, brokerPassword
                await DisconnectProtocolInstancesWithMissingRegistrationCredentialsAsync(context, protocolAdapter).ConfigureAwait(false);

                // Update any in-memory configurations based on the status from the PA
                await CheckProtocolAdapterInitialConnectionParametersAsync(context, protocolAdapter, state).ConfigureAwait(false);

                Log.Information("ProcessProtocolAdapterStateUpdate");
                // The file store certificate is sent first, then one InitializeProtocol message
                // per protocol, and print server info last; each step waits for the previous one.
                await SendFileStoreInfoToPaAsync(protocolAdapter).ConfigureAwait(false);
                // The member's own ClusterProtocolAdapterId is passed so that members receive
                // ClusterSettings taken from their cluster adapter; standalone adapters pass null
                // and get none.
                await CreateAndSendProtocolAdapterInitializationMessagesAsync(context, protocolAdapter, protocolAdapter.ClusterProtocolAdapterId);
                await SendCurrentPrintServerInfoToPaAsync(context, protocolAdapter);

            }
        }

        /// <summary>
        /// Used on the connect paths. The PA always receives the current management-server list,
        /// even when the cluster is told it is disconnected.
        /// </summary>
        private async Task RegisterStateChangeWithClusterAsync(string protocolAdapterId, ComponentType componentType, bool isConnected)
        {
            await ClusterOrchestrationService.RegisterProtocolAdapterConnectionStateChanged(protocolAdapterId, componentType, isConnected).ConfigureAwait(false);
            // May be null; SendManagementServersListMessageAsync treats null as an empty list.
            var managementServers = ClusterOrchestrationService.Components;
            await SendManagementServersListMessageAsync(protocolAdapterId, managementServers);
        }

        /// <summary>
        /// Builds the same initialization messages used for a real connection, but without request
        /// ids and without registering an initialization status (the out value is discarded). Each
        /// message is reduced to a JSON summary holding
        /// Resource.InitializeProtocolMessageContentsJson and ApiId.
        /// </summary>
        public List<JsonObject> GetProtocolAdapterValidationData(ApplicationDbContext context, ProtocolAdapter protocolAdapter)
        {
            var invitationMessages = CreateProtocolAdapterInitializationMessages(context, protocolAdapter, false, protocolAdapter.ClusterProtocolAdapterId, out _);

            var apiValidationData = new List<JsonObject>();
            if (invitationMessages != null)
            {
                foreach (var invitationMessage in invitationMessages.Select(x => x.ProtocolAction))
                {
                    var invocationMessageSummary = new JsonObject();

                    // A message without the contents input throws FailedOperationException, so the
                    // whole call fails on the first bad message instead of skipping it.
                    if (!invitationMessage.Action.Inputs.TryGetValue("InitializeProtocolMessageContentsJson", out var messageContentsInput))
                    {
                        throw new FailedOperationException(ErrorCode.ProtocolAdapterInitializationMessageNotFound, "Failed to retrieve initialization message contents from action input");
                    }

                    // Takes only the first value of the input. A null chain, or an empty or
                    // whitespace value, throws the same error as a missing input.
                    var messageContents = messageContentsInput?.Values?.Value?.FirstOrDefault();
                    if (string.IsNullOrWhiteSpace(messageContents))
                    {
                        throw new FailedOperationException(ErrorCode.ProtocolAdapterInitializationMessageNotFound, "Failed to retrieve initialization message contents from action input");
                    }

                    // The contents still carry the "OBJECT:" prefix added in
                    // CreateProtocolAdapterInitAction.
                    invocationMessageSummary["Resource"] = new JsonObject
                    {
                        ["InitializeProtocolMessageContentsJson"] = messageContents
                    };
                    // ApiId is the protocol's internal id, as set on the invocation by the message
                    // builder.
                    invocationMessageSummary["ApiId"] = invitationMessage.ProtocolId;
                    apiValidationData.Add(invocationMessageSummary);
                }
            }

            return apiValidationData;
        }

        /// <summary>
        /// The certificate is fetched and serialized once and reused for every connected PA.
        /// Cluster members are included, unlike the management-server and print-server broadcasts.
        /// </summary>
        public async Task SendFileStoreInfoToAllConnectedPasAsync()
        {
            var fileStoreCertificateInfo = await GetFileStoreCertificateInfoAsync().ConfigureAwait(false);

            // Null when the file store client returns no certificate; no PA is contacted then.
            if (fileStoreCertificateInfo?.FileStoreRootCertificate == null)
            {
                Log.Warning("Failed to retrieve File Store root certificate info, unable to send certificate data to all connected protocol adapters");
                return;
            }

            var fileStoreCertificateInfoJson = fileStoreCertificateInfo.FileStoreRootCertificate?.ToJson();

            // Parallel.ForEachAsync runs the sends concurrently with its default degree of
            // parallelism. The supplied cancellation token is not passed on to the send.
            await Parallel.ForEachAsync(
                ProtocolAdaptersService.GetProtocolAdapters()
                    .Where(pa => pa.IsConnected), async (pa, ct) =>
                    {
                        await SendFileStoreInfoToPaAsync(pa, fileStoreCertificateInfoJson!);
                    });
        }

        /// <summary>
        /// Called by cluster orchestration whenever its component list changes.
        /// </summary>
        private async Task ManagementServerListUpdatedHandlerAsync(List<ClusterComponentInfo>? msList)
        {
            // If the local MS has transitioned to standby mode it should no longer hand
            // the list of online MSs to the PAs
            if (ClusterOrchestrationService.IsStandbyMode)
            {
                return;
            }

            // A null list is sent as empty, so PAs receive an empty server list and an empty boss
            // entry.
            msList ??= new List<ClusterComponentInfo>();

            var adapters = ProtocolAdaptersService.GetProtocolAdapters();
            // Sends are awaited one by one. A PA skipped here relies on its next connection event,
            // which sends the list through RegisterStateChangeWithClusterAsync.
            foreach (var pa in adapters)
            {
                // Skip non-connected PAs, they'll get the update on next connection state change event.
                if (!pa.IsConnected)
                {
                    continue;
                }

                // Clustered PAs will get the info through the cluster
                if (pa.ClusterRole == ProtocolAdapterClusterRole.ClusterMember)
                {
                    continue;
                }

                await SendManagementServersListMessageAsync(pa.InternalId, msList);
            }
        }


        #endregion Packets processing

        /// <summary>
        /// Disconnects protocol instances with missing registration settings (e.g. MQTT protocol adapters and protocol instances
        /// are missing a brokerUri, brokerUsername or brokerPassword).
        /// </summary>
        private async Task DisconnectProtocolInstancesWithMissingRegistrationCredentialsAsync(ApplicationDbContext context, ProtocolAdapter protocolAdapter)
        {
            // Picks instances that are marked connected but have no stored registration settings.
            // Each one is removed by id through DeleteProtocolInstanceByIdAsync.
            var protocolInstances = ProtocolAdaptersService.GetProtocolInstancesByProtocolAdapterId(protocolAdapter.Id, true, true)
                .Where(c => c.IsConnected && string.IsNullOrWhiteSpace(c.RegisterAPISettingsJson))
                .ToList();

            // An empty list returns early, so no log line is written for adapters without such
            // instances.
            if (!protocolInstances.Any())
            {
                return; // Nothing to do
            }

            Log.Information("Disconnecting protocol instances {Join} from protocol adapter {ProtocolAdapterInternalId}",
                string.Join(", ", protocolInstances.Select(c => c.Address).ToArray()), protocolAdapter.InternalId);

            foreach (var protocolInstance in protocolInstances)
            {
                Log.Debug("Disconnecting protocol instance with address {Address} and protocol adapter ID {ProtocolAdapterInternalId}",
                    protocolInstance.Address, protocolAdapter.InternalId);
                await ProtocolAdaptersService
                    .DeleteProtocolInstanceByIdAsync(context, protocolInstance.Id)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Applies optional per-connection values reported in the PA state. Each is independent and
        /// is skipped when its field is absent or blank.
        /// </summary>
        private async Task CheckProtocolAdapterInitialConnectionParametersAsync(ApplicationDbContext context, ProtocolAdapter protocolAdapter, Connect.TransactionEngine.Communication.ProtocolAdapterState state)
        {
            // Rewrites every stored MQTT registration setting of this adapter with UseTenantId set
            // to true.
            if (state.MqttPa25HasLegacyTenantIdToggle)
            {
                await SetTenantIdFlagInAllMqttPaApiInstanceSettingsAsync(context, protocolAdapter).ConfigureAwait(false);
            }

            // Renames the adapter in the database; the final false argument is passed through
            // unchanged.
            if (!string.IsNullOrEmpty(state.OverridePaName))
            {
                // Rename PA
                await ProtocolAdaptersService.UpdateProtocolAdapterNameAsync(context, protocolAdapter.Id, state.OverridePaName, false);
            }

            // The weight is floored at 1. For example, 0.5 becomes 1, 3 stays 3, and a negative
            // value becomes 1. It is written both to the cached adapter and to the database.
            if (state.ClusterPaWeight is not null)
            {
                // Ensure at least 1
                var paWeight = Math.Max(state.ClusterPaWeight.Value, 1d);

                Log.Debug("Setting PA weight for protocol adapter {ProtocolAdapterInternalId} to {PaWeight}", protocolAdapter.InternalId, paWeight);

                // Update in-memory cache
                protocolAdapter.ClusterPaWeight = paWeight;

                // Save to database
                ProtocolAdaptersService.UpdateProtocolAdapterClusterWeight(protocolAdapter.Id, paWeight);
            }

            // For a cluster member, the address is saved under the cluster adapter's id and the
            // member's cached object is left unchanged. A standalone adapter gets the address both
            // in memory and in the database.
            if (!string.IsNullOrWhiteSpace(state.WebhookReceiverAddress))
            {
                var paId = protocolAdapter.Id;

                if (protocolAdapter.IsClusterMember())
                {
                    Log.Debug("Setting Webhook Receiver address for PA cluster with ID {ProtocolAdapterClusterProtocolAdapterId} to {StateWebhookReceiverAddress}",
                        protocolAdapter.ClusterProtocolAdapterId!.Value, state.WebhookReceiverAddress);
                    paId = protocolAdapter.ClusterProtocolAdapterId!.Value;
                }
                else
                {
                    Log.Debug("Setting Webhook Receiver address for protocol adapter {ProtocolAdapterInternalId} to {StateWebhookReceiverAddress}",
                        protocolAdapter.InternalId, state.WebhookReceiverAddress);
                    protocolAdapter.WebhookReceiverAddress = state.WebhookReceiverAddress;
                }

                // Save to database
                ProtocolAdaptersService.UpdateProtocolAdapterWebhookReceiverAddress(paId, state.WebhookReceiverAddress);
            }
        }

        /// <summary>
        /// Updates all MQTT API instance settings per protocol adapter for current topic and users separation toggle.
        /// </summary>
        private async Task SetTenantIdFlagInAllMqttPaApiInstanceSettingsAsync(ApplicationDbContext context, ProtocolAdapter protocolAdapter)
        {
            // Every registered instance's settings are decrypted, given UseTenantId = true,
            // re-encrypted, and written back in one bulk update keyed by instance id.
            Log.Debug("Applying tenant ID flag to all MQTT registration settings for protocol adapter with ID {ProtocolAdapterId}", protocolAdapter.Id);

            var protocolInstances = ProtocolAdaptersService.GetProtocolInstancesByProtocolAdapterId(protocolAdapter.Id, true, true)
                .Where(pi => !string.IsNullOrWhiteSpace(pi.RegisterAPISettingsJson))
                .ToList();

            // With no instance holding settings, the method returns before any database write.
            if (protocolInstances.Count == 0)
            {
                Log.Debug("No registered protocol instances found for protocol adapter with ID {ProtocolAdapterId}, no need to apply tenant ID flag to MQTT registration settings", protocolAdapter.Id);
                return;
            }

            // Only successfully rewritten instances are added. An instance whose settings fail to
            // decrypt, parse or encrypt keeps its old ciphertext, and its error is logged.
            var newSettingsCipherTexts = new Dictionary<int, string>();
            foreach (var protocolInstance in protocolInstances)
            {
                // Decryption, deserialization and encryption run inside this try, so one
                // instance's failure does not stop the loop.
                try
                {
                    // Deserialize current registration settings
                    var settings = JsonSerializer.Deserialize<MqttSettings>(EncryptionService.Decrypt(protocolInstance.RegisterAPISettingsJson!), JsonSerializerUtilities.DefaultOptions);
                    // Deserialize returns null when the decrypted text is the JSON literal null.
                    if (settings is null)
                    {
                        Log.Error("Failed to deserialize MQTT registration settings for protocol instance {PiAddress} and protocol adapter with ID {ProtocolAdapterId}",
                            protocolInstance.Address, protocolAdapter.Id);
                        continue;
                    }

                    // Set flag
                    settings.UseTenantId = true;

                    // Serialize and encrypt new registration settings
                    var newSettingsCipherText = EncryptionService.Encrypt(JsonSerializer.Serialize(settings, JsonSerializerUtilities.DefaultOptions));

                    // Add to dictionary for bulk update
                    newSettingsCipherTexts[protocolInstance.Id] = newSettingsCipherText;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Exception when applying tenant ID flag to MQTT registration settings for protocol instance {PiAddress} and protocol adapter with ID {ProtocolAdapterId}",
                        protocolInstance.Address, protocolAdapter.Id);
                }
            }

            // Save all updated settings to the database in one go
            await ProtocolAdaptersService.UpdateProtocolInstanceRegisterApiSettingsJsonAsync(context, newSettingsCipherTexts).ConfigureAwait(false);

            Log.Information("Successfully applied tenant ID flag to all MQTT registration settings for protocol adapter with ID {ProtocolAdapterId}", protocolAdapter.Id);
        }

        /// <summary>
        /// Applies only to MQTT PAs, and removes every instance on the adapter whose address
        /// differs from the new registration. For example, if the adapter holds A and B and B is
        /// registered, A is deleted.
        /// </summary>
        private async Task RemoveAnyConflictingProtocolInstancesFromAdapterAsync(ApplicationDbContext context, ProtocolAdapter protocolAdapter, Connect.TransactionEngine.Communication.ApiRegistered apiRegistered)
        {
            if (protocolAdapter.ComponentType != ComponentType.MqttPA)
            {
                return;
            }

            var protocolInstances = ProtocolAdaptersService.GetProtocolInstancesByProtocolAdapterId(protocolAdapter.Id, true, true)
                .Where(pi => pi.Address != apiRegistered.ProtocolInstanceAddress).ToList();
            
            foreach (var protocolInstance in protocolInstances)
            {
                // The protocol navigation is read only for the debug message.
                var protocol = protocolInstance.ProtocolToProtocolAdapter.Protocol;
                Log.Debug("Removing conflicting protocol instance {0} with protocol {1} from protocol adapter {2}",
                    protocolInstance.Address, protocol.Name, protocolAdapter.Name);
                await ProtocolAdaptersService
                    .DeleteProtocolInstanceByIdAsync(context, protocolInstance.Id)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Used when an MQTT PA unregisters. Every instance on the adapter is deleted one at a
        /// time, whatever its address or connection state.
        /// </summary>
        private async Task RemoveAllProtocolInstancesFromAdapterAsync(ApplicationDbContext context, ProtocolAdapter protocolAdapter)
        {
            var protocolInstances = ProtocolAdaptersService.GetProtocolInstancesByProtocolAdapterId(protocolAdapter.Id, true, true);
            
            foreach (var protocolInstance in protocolInstances)
            {
                var protocol = protocolInstance.ProtocolToProtocolAdapter.Protocol;
                Log.Debug("Removing protocol instance {0} with protocol {1} from protocol adapter {2}",
                    protocolInstance.Address, protocol.Name, protocolAdapter.Name);
                await ProtocolAdaptersService
                    .DeleteProtocolInstanceByIdAsync(context, protocolInstance.Id)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Registration settings arrive in plain text and are encrypted before they are stored.
        /// Blank settings return null, which the caller reports as missing credentials.
        /// </summary>
        private async Task<ProtocolInstance?> CreateOrUpdateProtocolInstance(ApplicationDbContext context, string apiInstanceAddress, int protocolId, int protocolAdapterId, string? registerApiSettingsJsonUnsecured)
        {
            if (string.IsNullOrWhiteSpace(registerApiSettingsJsonUnsecured))
            {
                Log.Error("Failed to create or update protocol instance with address {ApiInstanceAddress}: Registration credentials are missing", apiInstanceAddress);
                return null;
            }

            var registerApiSettingsJsonSecured = EncryptionService.Encrypt(registerApiSettingsJsonUnsecured);
            return await ProtocolAdaptersService
                .CreateOrUpdateProtocolInstanceAsync(context, apiInstanceAddress, protocolId, protocolAdapterId, registerApiSettingsJsonSecured, true)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// The null-forgiving operator only silences the compiler; on a false return the out value
        /// is null and must not be used.
        /// </summary>
        private bool TryGetProtocolAdapter(string internalId, out ProtocolAdapter protocolAdapter)
        {
            protocolAdapter = ProtocolAdaptersService.GetProtocolAdapterByInternalId(internalId)!;

            if (protocolAdapter == null)
            {
                Log.Error("Didn't find protocol adapter with internal Id {InternalId}", internalId);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same pattern as TryGetProtocolAdapter. On false, the out protocol is null and an error
        /// has already been logged.
        /// </summary>
        private bool TryGetProtocol(string internalId, out ProtocolDefinition protocol)
        {
            protocol = ProtocolAdaptersService.GetProtocolByInternalId(internalId)!;

            if (protocol == null)
            {
                Log.Error("Didn't find protocol with internal id: {InternalId}", internalId);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Protocols not yet linked to this adapter are linked when their imported definition file
        /// name contains the PA type, compared trimmed and case-insensitively. For example,
        /// "Sensor_MQTT.xml" matches paType "mqtt".
        /// </summary>
        private async Task AssociateNewProtocolsWithPaAsync(ApplicationDbContext context, ProtocolAdapter protocolAdapter, string paType)
        {
            // If new protocol definitions written to the PA, protocols will not be associated with PA
            // We should check DB again and match names with PA <-> PD and fix the association.
            var protocolsNotAssociated = ProtocolAdaptersService.GetProtocolsNotAssociated(protocolAdapter.Id).ToList();
            foreach (var protocol in protocolsNotAssociated)
            {
                // Protocols with no recorded definition file name are skipped and stay
                // unassociated.
                if (ProtocolDefinitionService.TryGetProtocolDefinitionFileName(protocol.InternalId, out var importedFileName) &&
                    importedFileName.Trim().ContainsIgnoreCase(paType.Trim()))
                {
                    await ProtocolAdaptersService
                        .AddProtocolToProtocolAdapter(context, protocol.Id, protocolAdapter.Id, protocol.IsInitializedByDefault)
                        .ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Fetches the certificate from the file store on every call. A missing certificate is
        /// logged and the PA gets nothing.
        /// </summary>
        private async Task SendFileStoreInfoToPaAsync(ProtocolAdapter protocolAdapter)
        {
            var fileStoreCertificateInfo = await GetFileStoreCertificateInfoAsync().ConfigureAwait(false);

            if (fileStoreCertificateInfo?.FileStoreRootCertificate == null)
            {
                Log.Warning("Failed to retrieve File Store root certificate info, unable to send certificate data to protocol adapter with internal id {ProtocolAdapterInternalId}", protocolAdapter.InternalId);
                return;
            }

            var fileStoreCertificateInfoJson = fileStoreCertificateInfo.FileStoreRootCertificate?.ToJson();
            await SendFileStoreInfoToPaAsync(protocolAdapter, fileStoreCertificateInfoJson!);
        }

        /// <summary>
        /// Shared by the single-PA path and the broadcast, which passes JSON it has already
        /// serialized.
        /// </summary>
        private async Task SendFileStoreInfoToPaAsync(ProtocolAdapter protocolAdapter, string fileStoreCertificateInfoJson)
        {
            var outgoingMessage = CreateFileStoreInfoMessage(protocolAdapter, fileStoreCertificateInfoJson);
            Log.Information("Sending File Store info to PA {ProtocolAdapterInternalId}", protocolAdapter.InternalId);
            await CommunicationService.SendMsgToTransactionEngineAsync(outgoingMessage, null);
        }

        /// <summary>
        /// Wraps the certificate JSON as the RootCertificateFile input of a low-priority
        /// UpdateFileStoreInfo action addressed to the PA's internal id. Each message gets a fresh
        /// request id.
        /// </summary>
        private IncomingTransactionEngineMessage CreateFileStoreInfoMessage(ProtocolAdapter protocolAdapter, string fileStoreCertificateInfoJson)
        {
            var action = ActionCreationService.CreateAction(
                "UpdateFileStoreInfo",
                "UpdateFileStoreInfo",
                inputs: new Dictionary<string, string>
                {
                    {
                        "RootCertificateFile", fileStoreCertificateInfoJson
                    }
                },
                priority: Priorities.Low);

            var protocolAdapterActionInvocation = new ProtocolAdapterActionInvocation
            {
                Action = action,
                ProtocolAdapterId = protocolAdapter.InternalId,
                ActionTrackingInfo = new ActionTrackingInfo(),
                RequestId = RequestIdHelper.GetNextRequestId()
            };

            var invocationMessage = new IncomingTransactionEngineMessage
            {
                ProtocolAdapterAction = protocolAdapterActionInvocation
            };
            return invocationMessage;
        }

        /// <summary>
        /// The raw certificate is packaged as a text/plain file named cacert.pem inside
        /// FileStoreInfo. A null certificate from the client yields null.
        /// </summary>
        private async Task<FileStoreInfo?> GetFileStoreCertificateInfoAsync()
        {
            var fileStoreCertificate = await FileStoreClient.GetFileStoreCertificateAsync().ConfigureAwait(false);
            if (fileStoreCertificate is null)
            {
                return null;
            }

            var fileStoreFile = new FileType(@"cacert.pem", "text/plain", fileStoreCertificate);
            var fileStoreInfoForPa = new FileStoreInfo(fileStoreFile);
            return fileStoreInfoForPa;
        }

        /// <summary>
        /// Sends only when the DirectPrint feature is enabled and this adapter's purpose is
        /// DirectPrint. Any exception is logged and swallowed, so the connect handling is not
        /// failed by print-server problems.
        /// </summary>
        private async Task SendCurrentPrintServerInfoToPaAsync(ApplicationDbContext context, ProtocolAdapter protocolAdapter)
        {
            try
            {
                if (!await FeatureManagerSnapshot.IsEnabledAsync("DirectPrint") ||
                    protocolAdapter.Purpose != ProtocolAdapterPurpose.DirectPrint)
                {
                    return;
                }

                // The print server configuration is read through the same database context used
                // for the connect event.
                var printServerConfigView = SettingsService.GetPrintServerConfig(context);
                await SendPrintServerInfoToPaAsync(protocolAdapter, printServerConfigView);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to send print server config to PA {ProtocolAdapterInternalId}", protocolAdapter.InternalId);
            }
        }

        /// <summary>
        /// Does nothing when no configuration or no host is set. Otherwise it sends one "host:port"
        /// entry; for example, host "printsrv" and port 9100 give "printsrv:9100".
        /// </summary>
        private async Task SendPrintServerInfoToPaAsync(ProtocolAdapter protocolAdapter, PrintServerConfigView? configView)
        {
            try
            {
                if (configView is null || string.IsNullOrEmpty(configView.Host))
                {
                    Log.Debug("Print Server info is not configured and will not be sent to PA {ProtocolAdapterInternalId}", protocolAdapter.InternalId);
                    return;
                }

                var action = ActionCreationService.CreateAction(
                    "SyncPrintServersList",
                    "SyncPrintServersList",
                    inputs: new Dictionary<string, string>
                    {
                        ["PrintServersList"] = $"{configView.Host}:{configView.Port}",
                    },
                    priority: Priorities.Low);

                var protocolAdapterActionInvocation = new ProtocolAdapterActionInvocation
                {
                    Action = action,
                    ProtocolAdapterId = protocolAdapter.InternalId,
                    ActionTrackingInfo = new ActionTrackingInfo(),
                    RequestId = RequestIdHelper.GetNextRequestId()
                };

                var invocationMessage = new IncomingTransactionEngineMessage
                {
                    ProtocolAdapterAction = protocolAdapterActionInvocation
                };
                Log.Information("Sending Print Server info to PA {ProtocolAdapterInternalId}", protocolAdapter.InternalId);
                await CommunicationService.SendMsgToTransactionEngineAsync(invocationMessage, null);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to send print server config to PA {ProtocolAdapterInternalId}", protocolAdapter.InternalId);
            }
        }

        /// <summary>
        /// Broadcasts the given configuration to connected DirectPrint adapters only. Cluster
        /// members are excluded, and nothing is sent while the DirectPrint feature is off.
        /// </summary>
        public async Task SendPrintServerInfoToAllConnectedPasAsync(PrintServerConfigView configView)
        {
            if (!await FeatureManagerSnapshot.IsEnabledAsync("DirectPrint")) {
                return;
            }

            await Parallel.ForEachAsync(
                ProtocolAdaptersService.GetProtocolAdapters()
                    .Where(pa => pa.Purpose == ProtocolAdapterPurpose.DirectPrint && pa.IsConnected && pa.ClusterRole != ProtocolAdapterClusterRole.ClusterMember), 
                async (pa, ct) =>
                    {
                        await SendPrintServerInfoToPaAsync(pa, configView);
                    });
        }

        /// <summary>
        /// Builds the messages with request ids and a fresh initialization status, then registers
        /// that status and sends the messages.
        /// </summary>
        public async Task CreateAndSendProtocolAdapterInitializationMessagesAsync(ApplicationDbContext context, ProtocolAdapter protocolAdapter, int? clusterProtocolAdapterId)
        {
            // Create messages
            var initializationMessages = CreateProtocolAdapterInitializationMessages(context, protocolAdapter, true, clusterProtocolAdapterId, out var paInitiInfo);

            Thread.Sleep(5000);

            await SendProtocolAdapterInitializationMessagesAsync(paInitiInfo, initializationMessages);
        }

        /// <summary>
        /// Produces one InitializeProtocol message for each protocol of the adapter that has a
        /// ProtocolAdapterDef. Protocols without a definition are skipped and left out of the
        /// status. The status marks every included protocol's database id as NotInitialized.
        /// </summary>
        private IEnumerable<IncomingTransactionEngineMessage> CreateProtocolAdapterInitializationMessages(ApplicationDbContext context, ProtocolAdapter protocolAdapter, bool includeRequestId, int? clusterProtocolAdapterId, out ProtocolAdapterInitializationStatus paInitiInfo)
        {
            var initializationMessages = new List<IncomingTransactionEngineMessage>();
            paInitiInfo = new ProtocolAdapterInitializationStatus(protocolAdapter.Id);

            // Only connected instances that have settings and a protocol-to-adapter link feed the
            // RegisterAPISettings lists.
            var registeredProtocolInstances = GetRegisteredProtocolInstancesFromProtocolAdapter(context, protocolAdapter);
            var protocols = ProtocolAdaptersService.GetProtocolsByProtocolAdapterId(protocolAdapter.Id);
            var registeredProtocolInstancesForEachProtocol = GroupProtocolInstancesByProtocolId(registeredProtocolInstances);

            // Without a cluster id, no cluster adapter is loaded and the messages carry no
            // ClusterSettings.
            var clusterProtocolAdapter = clusterProtocolAdapterId.HasValue 
                ? ProtocolAdaptersService.GetProtocolAdapterById(clusterProtocolAdapterId.Value) 
                : null;

            foreach (var protocol in protocols)
            {
                if (protocol.ProtocolAdapterDef != null)
                {
                    var action = CreateProtocolAdapterInitAction(protocol, registeredProtocolInstancesForEachProtocol, clusterProtocolAdapter);

                    var protocolInvocation = new ProtocolActionInvocation
                    {
                        Action = action,
                        ProtocolId = protocol.InternalId,
                        ProtocolAdapterId = protocolAdapter.InternalId,
                        ActionTrackingInfo = new ActionTrackingInfo()

                    };

                    // The validation path passes false, so its summaries contain no request id.
                    if (includeRequestId)
                    {
                        protocolInvocation.RequestId = RequestIdHelper.GetNextRequestId();
                    }

                    var invocationMessage = new IncomingTransactionEngineMessage
                    {
                        ProtocolAction = protocolInvocation
                    };
                    initializationMessages.Add(invocationMessage);
                    paInitiInfo.ProtocolsInitializedStatuses.Add(protocol.Id, ProtocolAdapterProtocolInitializationStatus.NotInitialized);
                }
            }

            return initializationMessages;
        }

        /// <summary>
        /// Assembles the message items: the definition file, TenantId, SessionId, the decrypted
        /// registration settings when the protocol has any, and ClusterSettings for clustered
        /// adapters. Everything is serialized into a single input prefixed with "OBJECT:".
        /// </summary>
        private Connect.ProtocolDefinitions.Models.Actions.Action CreateProtocolAdapterInitAction(ProtocolDefinition protocol, Dictionary<int, IEnumerable<ProtocolInstance>> registeredProtocolInstancesForEachProtocol, ProtocolAdapter? clusterProtocolAdapter = null)
        {
            var initializeProtocolMessage = new InitializeProtocolMessage();
            // The definition file is named after the protocol's internal id, has type text/xml,
            // and contains the stored definition.
            initializeProtocolMessage.AddOrUpdateItem(InitializeProtocolActionInputId, new FileType((protocol.InternalId), @"text/xml", protocol.ProtocolAdapterDef!));
            initializeProtocolMessage.AddOrUpdateItem("TenantId", MSParameterInfo.TenantId);
            initializeProtocolMessage.AddOrUpdateItem("SessionId", MSParameterInfo.SessionId);
            
            // Only protocols with registered instances get a RegisterAPISettings item, which holds
            // a list of decrypted JSON strings, one per instance.
            if(registeredProtocolInstancesForEachProtocol.TryGetValue(protocol.Id, out var registeredProtocolInstances))
            {
                var registerApiSettings = GetDecryptedRegistrationCredentials(registeredProtocolInstances);
                initializeProtocolMessage.AddOrUpdateItem("RegisterAPISettings", registerApiSettings);
            }

            if (clusterProtocolAdapter != null)
            {
                var clusterSettings = ProtocolAdapterUtilities.GetClusterInfo(clusterProtocolAdapter);
                initializeProtocolMessage.AddOrUpdateItem("ClusterSettings", clusterSettings);
            }

            // Unlike the other actions in this class, the priority is passed positionally rather
            // than as a named argument.
            return ActionCreationService.CreateAction("InitializeProtocol", "InitializeProtocol",
                inputs: new Dictionary<string, string>
                {
                    {
                        "InitializeProtocolMessageContentsJson", "OBJECT:" + initializeProtocolMessage.Serialize()
                    }
                },
            Priorities.Low);
        }

        /// <summary>
        /// A null Message reaches Deserialize, which throws ArgumentNullException. That exception,
        /// like any malformed-JSON error, is caught, logged and turned into null.
        /// </summary>
        private static InitializeProtocolSuccessResponse? ParseInitializeSuccessResponse(ActionResponse actionResponse)
        {
            try
            {
                return JsonSerializer.Deserialize<InitializeProtocolSuccessResponse>(actionResponse.Message!, JsonSerializerUtilities.DefaultOptions);
            }
            catch (Exception ex)
            {
                Log.Error("Exception when deserializing InitializeProtocol success info: {EMessage}", ex.Message);
            }

            return null;
        }

        private static InitializeProtocolErrorResponse? ParseInitializeErrorResponse(ProtocolAdapter protocolAdapter, ActionResponse actionResponse)
        {
            // These components have specific actionResponse.Message, from which we can deserialize the InitializeProtocolErrorResponse.
            // Others should have no message sent.
            if (protocolAdapter.ComponentType != ComponentType.MqttPA &&
                protocolAdapter.ComponentType != ComponentType.MqttRpcPA &&
                protocolAdapter.ComponentType != ComponentType.RestPA)
            {
                return null;
            }

            try
            {
                return JsonSerializer.Deserialize<InitializeProtocolErrorResponse>(actionResponse.Message!, JsonSerializerUtilities.DefaultOptions);
            }
            catch (Exception ex)
            {
                Log.Error("Exception when deserializing InitializeProtocol error info: {EMessage}", ex.Message);
            }

            return null;
        }


        /// <summary>
        /// The status is handed to BeginProtocolInitialization before any message is sent. The
        /// messages then go out one at a time, in protocol order, each awaited.
        /// </summary>
        private async Task SendProtocolAdapterInitializationMessagesAsync(ProtocolAdapterInitializationStatus paInitInfo, IEnumerable<IncomingTransactionEngineMessage> initializationMessages)
        {
            ProtocolAdaptersService.BeginProtocolInitialization(paInitInfo);
            foreach (var invitationMessage in initializationMessages)
            {
                // ProtocolAction is always set by CreateProtocolAdapterInitializationMessages.
                Log.Debug("Sending to PA the protocol definition for protocol:{ProtocolActionProtocolId}", invitationMessage.ProtocolAction.ProtocolId);
                await CommunicationService.SendMsgToTransactionEngineAsync(invitationMessage, null);
            }
        }

        /// <summary>
        /// Splits the servers into two inputs. Servers in Boss or BossElect mode are left out of
        /// the comma-separated list, and the first of them becomes ManagementServerBoss, or an
        /// empty string. Every entry uses the local ProtocolAdapterPort. For example, with h1 as
        /// Boss, h2 and h3 otherwise, and port 7000, the result is "h2:7000,h3:7000" with boss
        /// "h1:7000".
        /// </summary>
        private async Task SendManagementServersListMessageAsync(string protocolAdapterInternalId, List<ClusterComponentInfo> managementServers)
        {
            // A null list is treated as empty, which sends two empty strings.
            managementServers ??= new List<ClusterComponentInfo>();

            // Update the list of MSs
            var portForPAs = MSParameterInfo.ProtocolAdapterPort;

            var managementServersForPAs = managementServers
                .Where(x => x.ComponentMode != ComponentClusterMode.Boss && x.ComponentMode != ComponentClusterMode.BossElect)
                .Select(x => $"{x.Host}:{portForPAs}")
                .ToList();
            
            var managementServersListForPAs = string.Join(",", managementServersForPAs);

            var bossManagementServerForPAs = managementServers
                .Where(x => x.ComponentMode == ComponentClusterMode.Boss || x.ComponentMode == ComponentClusterMode.BossElect)
                .Select(x => $"{x.Host}:{portForPAs}")
                .FirstOrDefault() ?? "";


            var action = ActionCreationService.CreateAction(
                "SyncManagementServersList",
                "SyncManagementServersList",
                inputs: new Dictionary<string, string>
                {
                    {
                        "ManagementServersList", managementServersListForPAs
                    },
                    {
                        "ManagementServerBoss",  bossManagementServerForPAs
                    }
                },
                priority: Priorities.Low);

            var protocolAdapterActionInvocation = new ProtocolAdapterActionInvocation
            {
                Action = action,
                ProtocolAdapterId = protocolAdapterInternalId,
                ActionTrackingInfo = new ActionTrackingInfo(),
                RequestId = RequestIdHelper.GetNextRequestId()
            };

            var invocationMessage = new IncomingTransactionEngineMessage
            {
                ProtocolAdapterAction = protocolAdapterActionInvocation
            };
            await CommunicationService.SendMsgToTransactionEngineAsync(invocationMessage, null);
        }

        /// <summary>
        /// The result is materialized with ToList, so later grouping works on a fixed snapshot of
        /// the instances.
        /// </summary>
        private IEnumerable<ProtocolInstance> GetRegisteredProtocolInstancesFromProtocolAdapter(ApplicationDbContext context, ProtocolAdapter protocolAdapter)
        {
            return ProtocolAdaptersService.GetProtocolInstancesByProtocolAdapterId(protocolAdapter.Id, true, true)
                .Where(c => c.IsConnected && !string.IsNullOrWhiteSpace(c.RegisterAPISettingsJson) && c.ProtocolToProtocolAdapterId.HasValue).ToList();
        }

        /// <summary>
        /// Also requires the loaded ProtocolToProtocolAdapter link and groups by its ProtocolId.
        /// The keys are protocol database ids, matching protocol.Id in
        /// CreateProtocolAdapterInitAction.
        /// </summary>
        private static Dictionary<int, IEnumerable<ProtocolInstance>> GroupProtocolInstancesByProtocolId(IEnumerable<ProtocolInstance> protocolInstances)
        {
            return protocolInstances
                .Where(pi => pi.ProtocolToProtocolAdapter != null && 
                             !string.IsNullOrWhiteSpace(pi.RegisterAPISettingsJson))
                .GroupBy(pi => pi.ProtocolToProtocolAdapter!.ProtocolId)
                .ToDictionary(g => g.Key,
                              g => g.Select(pi => pi));
        }

        /// <summary>
        /// Settings are decrypted in input order; blank entries are dropped rather than sent as
        /// empty strings.
        /// </summary>
        private List<string> GetDecryptedRegistrationCredentials(IEnumerable<ProtocolInstance> protocolInstances)
        {
            return protocolInstances
                .Where(pi => !string.IsNullOrWhiteSpace(pi.RegisterAPISettingsJson))
                .Select(GetDecryptedRegistrationCredentials)
                .ToList();
        }

        private string GetDecryptedRegistrationCredentials(ProtocolInstance protocolInstance)
        {
            return EncryptionService.Decrypt(protocolInstance.RegisterAPISettingsJson!);
        }

        /// <summary>
        /// The PA type strings are matched exactly and case-sensitively. Any other value, including
        /// "mqtt" in lower case, maps to ComponentType.Unknown.
        /// </summary>
        private static ComponentType ProtocolAdapterTypeToComponentType(string protocolAdapterType)
        {
            return protocolAdapterType switch
            {
                "MQTT" => ComponentType.MqttPA,
                "REST" => ComponentType.RestPA,
                "MRPC" => ComponentType.MqttRpcPA,
                "SNMP" => ComponentType.SnmpPA,
                "ONVIF" => ComponentType.OnvifPA,
                _ => ComponentType.Unknown
            };
        }
    }
}
