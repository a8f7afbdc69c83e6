/*
 * Reacts to protocol adapter (PA) connect and disconnect events and to action responses that
 * adapters send back, updating stored adapter, protocol and protocol instance data through the
 * adapters service and replying with actions sent via the transaction engine. Run subscribes the
 * state handler and the management server list handler, and Dispose removes them. On a connect
 * event the adapter is marked connected, the management server list is pushed, matching protocols
 * are associated, stale instances are removed, startup parameters are applied, the File Store
 * certificate is sent, and one InitializeProtocol action per protocol follows. Register,
 * Unregister and InitializeProtocol responses create, delete or flag records, and cluster members
 * are routed through the consensus and cluster status services. In standby mode most of this is
 * skipped, but connection state is still reported to cluster orchestration.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.ProcessingPriorities;
using Dratavo.IoT.Common.SemanticEngine.Operators;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.Services.Actions;
using Dratavo.IoT.ManagementServer.Services.ClusterOrchestration;
using Dratavo.IoT.ManagementServer.Services.Encryption;
using Dratavo.IoT.ManagementServer.Services.FileStore;
using Dratavo.IoT.ManagementServer.Services.ProtocolAdapters;
using Dratavo.IoT.ManagementServer.Services.ProtocolDefinitions;
using Dratavo.IoT.ManagementServer.Utilities;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.TransactionEngine.Communication;
using ActionResponseFactory = Dratavo.IoT.TransactionEngine.Communication.ActionResponse;
using ILogger = Serilog.ILogger;
using Log = Serilog.Log;

namespace Dratavo.IoT.ManagementServer.Services.Communication;

/// <summary>
/// Service that encapsulates the logic that is taking place after data is received from a protocol adapter.
/// This service, goal is to analyze the received data and to send to the interested protocol adapter the relevant message.
/// </summary>
public class ProtocolAdapterStateProcessorService : IProtocolAdapterStateProcessorService, IDisposable
{
    /// <summary>
    /// Per-class Serilog logger tagged with this type; inside the class it hides the aliased
    /// Serilog Log, so the static parse helpers also write through it.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Key under which the protocol definition XML file is placed in the InitializeProtocol message
    /// contents built by CreateProtocolAdapterInitAction.
    /// </summary>
    private const string InitializeProtocolActionInputId = "File";

    /// <summary>
    /// Only stores the dependencies; no listener is attached until Run is called, so events
    /// arriving before that never reach this service.
    /// </summary>
    public ProtocolAdapterStateProcessorService(IProtocolAdaptersService protocolAdaptersService,
        ICommunicationService communicationService,
        IProtocolDefinitionService protocolDefinitionService,
        IEncryptionService encryptionService,
        IClusterOrchestrationService clusterOrchestrationService,
        IMsUrlService msUrlService,
        IFileStoreClient fileStoreClient,
        IActionCreationService actionCreationService,
        IProtocolAdapterApiRegisteredConsensusService protocolAdapterApiRegisteredConsensusService,
        IProtocolAdapterApiInstanceStatusConsensusService protocolAdapterApiInstanceStatusConsensusService,
        IProtocolAdapterClusterStatusService protocolAdapterClusterStatusService)
    {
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
    }

    public void Run()
    {
        // The method group creates a delegate equal by target and method to the one Dispose
        // passes, which is what lets the unregister calls find and remove these handlers.
        CommunicationService.RegisterProtocolAdapterStateEventAsyncListener(ProcessProtocolAdapterStateUpdateAsync);
        ClusterOrchestrationService.RegisterComponentListUpdatedHandler(ManagementServerListUpdatedHandlerAsync);
    }

    public void Dispose()
    {
        CommunicationService?.UnRegisterProtocolAdapterStateEventAsyncListener(ProcessProtocolAdapterStateUpdateAsync);
        ClusterOrchestrationService.UnRegisterComponentListUpdatedHandler(ManagementServerListUpdatedHandlerAsync);
    }

    /// <summary>
    /// Unlike the other dependencies this property has a private setter, but here it is only
    /// assigned in the constructor.
    /// </summary>
    private IProtocolAdaptersService ProtocolAdaptersService { get; set; }

    private ICommunicationService CommunicationService { get; }

    private IProtocolDefinitionService ProtocolDefinitionService { get; }

    private IEncryptionService EncryptionService { get; }

    private IClusterOrchestrationService ClusterOrchestrationService { get; }

    private IMsUrlService MsUrlService { get; }

    private IFileStoreClient FileStoreClient { get; }

    private IActionCreationService ActionCreationService { get; }

    private IProtocolAdapterApiRegisteredConsensusService ProtocolAdapterApiRegisteredConsensusService { get; }

    private IProtocolAdapterApiInstanceStatusConsensusService ProtocolAdapterApiInstanceStatusConsensusService { get; }

    private IProtocolAdapterClusterStatusService ProtocolAdapterClusterStatusService { get; }

    /// <summary>
    /// Update ProtocolAdapterService protocol adapters states
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="actionResponse">the action response</param>
    public async Task ProcessProtocolActionResponseAsync(ApplicationDbContext context, ActionResponseFactory actionResponse)
    {
        // A standby node makes no changes for action responses, so the database is only updated by
        // the active node.
        if (ClusterOrchestrationService.IsStandbyMode)
        {
            Log.Debug("Ignoring ProcessProtocolActionResponseAsync in 'standby' mode");
            return;
        }

        // Both the protocol and the adapter must resolve; the Try helpers log the missing one and
        // the response is then dropped, and because of the short-circuit the adapter is not looked
        // up when the protocol is unknown.
        if (TryGetProtocol(actionResponse.ProtocolInternalId, out var protocol) &&
            TryGetProtocolAdapter(actionResponse.ProtocolAdapterInternalId, out var protocolAdapter))
        {
            // string.Equals here is ordinal and case-sensitive; any ActionId other than the three
            // handled values is ignored without a log.
            if (actionResponse.ActionId.Equals("Register"))
            {
                // A protocol instance is only created for a successful response that carries an
                // address; missing credentials are caught later in CreateOrUpdateProtocolInstance.
                if (actionResponse.Success && !string.IsNullOrEmpty(actionResponse.ProtocolInstanceAddress))
                {
                    // The response is reshaped into the same ApiRegistered object that
                    // registration notifications use, so both reach ProcessApiRegisteredAsync
                    // through one path.
                    var apiRegistered = new ApiRegistered
                    {
                        ProtocolAdapterInternalId = protocolAdapter.InternalId,
                        ProtocolInstanceAddress = actionResponse.ProtocolInstanceAddress,
                        ProtocolInternalId = protocol.InternalId,
                        RegisterAPISettingsJson = actionResponse.RegisterAPISettingsJson,
                    };

                    await ProcessApiRegisteredAsync(context, apiRegistered, protocolAdapter, protocol).ConfigureAwait(false);
                }

                // This branch runs for failed responses too, so cluster status and consensus also
                // learn about failed registrations.
                if (protocolAdapter.ClusterRole is ProtocolAdapterClusterRole.ClusterMember)
                {
                    ActionResponseClusterMetadata clusterMetadata = null;
                    // Metadata is optional; if the key is missing or holds another type, the as
                    // cast leaves clusterMetadata null and null is passed on.
                    if (actionResponse.Metadata != null && actionResponse.Metadata.TryGetValue(ActionResponseMetadataIds.ClusterDetails, out var clusterMetaObj))
                    {
                        clusterMetadata = clusterMetaObj as ActionResponseClusterMetadata;
                    }

                    // The fully qualified name is needed because the property of the same name
                    // hides the type; this static check decides which of the two cluster services
                    // records the outcome for this component type.
                    if (Services.ProtocolAdapters.ProtocolAdapterApiInstanceStatusConsensusService.ProtocolAdapterSupportsApiInstanceConsensus(protocolAdapter.ComponentType))
                    {
                        await ProtocolAdapterApiInstanceStatusConsensusService.OnApiInstanceRegisterAction(protocolAdapter.Id, actionResponse.Success,
                                actionResponse.ProtocolInternalId, actionResponse.ProtocolInstanceAddress, clusterMetadata, protocolAdapter.ComponentType)
                            .ConfigureAwait(false);
                    }
                    else
                    {
                        await ProtocolAdapterClusterStatusService.UpdateClusterMemberStatusesAfterApiRegistrationAsync(protocolAdapter.Id,
                                actionResponse.Success, clusterMetadata, protocolAdapter.ComponentType)
                            .ConfigureAwait(false);
                    }
                }
            }
            else if (actionResponse.ActionId.Equals("Unregister"))
            {
                // An empty address means there is nothing to delete, so the response is ignored.
                if (!string.IsNullOrEmpty(actionResponse.ProtocolInstanceAddress))
                {
                    // Success only changes the log level; in both cases the instance record is
                    // deleted below.
                    if (actionResponse.Success)
                    {
                        Log.Debug("Protocol with InternalId:{ProtocolInternalId} and protocol adapter with InternalId: {ProtocolAdapterInternalId} successfully unregistered from {ActionResponseProtocolInstanceAddress}", protocol.InternalId, protocolAdapter.InternalId, actionResponse.ProtocolInstanceAddress);
                    }
                    else
                    {
                        Log.Warning("Failed to unregister protocol instance {ActionResponseProtocolInstanceAddress} from protocol with InternalId: {ProtocolInternalId} and protocol adapter with InternalId: {ProtocolAdapterInternalId}. Removing the protocol instance from the database", actionResponse.ProtocolInstanceAddress, protocol.InternalId, protocolAdapter.InternalId);
                    }

                    // Deletion is keyed by address plus both internal ids, so an instance at the
                    // same address under another adapter or protocol is left alone.
                    await ProtocolAdaptersService
                        .DeleteProtocolInstanceAsync(context, actionResponse.ProtocolInstanceAddress, protocolAdapter.InternalId, protocol.InternalId)
                        .ConfigureAwait(false);
                }
            }
            else if (actionResponse.ActionId.Equals("InitializeProtocol"))
            {
                if (actionResponse.Success)
                {
                    Log.Debug("Updating protocol with InternalId:{ProtocolInternalId} and protocol adapter with InternalId: {ProtocolAdapterInternalId} to INITIALIZED", protocol.InternalId, protocolAdapter.InternalId);

                    // May be null when Message is null or not valid JSON; the null is passed to
                    // the state update and to the consensus call unchanged.
                    InitializeProtocolSuccessResponse successDetails = ParseInitializeSuccessResponse(actionResponse);

                    await ProtocolAdaptersService
                        .UpdateProtocolInitializedStateOfProtocolAdapterAsync(context, protocolAdapter.Id, protocol.Id, true, successDetails)
                        .ConfigureAwait(false);

                    // For a cluster member the consensus service is told under the cluster adapter
                    // id, with the member id and any unreachable addresses reported by the member.
                    if (protocolAdapter.IsClusterMember())
                    {
                        // The null-forgiving operators only silence the compiler:
                        // ClusterProtocolAdapterId is read as set because IsClusterMember returned
                        // true, and the address list can still be null when parsing failed.
                        await ProtocolAdapterApiInstanceStatusConsensusService.OnPaInitializeSuccess(
                                protocolAdapter.ClusterProtocolAdapterId!.Value, protocolAdapter.Id, protocol.InternalId,
                                successDetails?.UnreachableApiInstanceAddresses!)
                            .ConfigureAwait(false);
                    }
                }
                else
                {
                    // The failure text in Message is only logged; the initialized flag is set to
                    // false with no success details.
                    Log.Debug("Updating protocol with InternalId:{ProtocolInternalId} and protocol adapter with InternalId: {ProtocolAdapterInternalId} to NOT INITIALIZED. Details: {ActionResponseMessage}", protocol.InternalId, protocolAdapter.InternalId, actionResponse.Message ?? "-");

                    await ProtocolAdaptersService
                        .UpdateProtocolInitializedStateOfProtocolAdapterAsync(context, protocolAdapter.Id, protocol.Id, false, null)
                        .ConfigureAwait(false);
                }
            }
        }
    }

    /// <summary>
    /// Returns the created or updated instance, or null when in standby, when cluster consensus
    /// says not to proceed, or when credentials are missing.
    /// </summary>
    public async Task<ProtocolInstance> ProcessApiRegisteredAsync(ApplicationDbContext context, ApiRegistered apiRegistered, ProtocolAdapter protocolAdapter, ProtocolDefinition protocol)
    {
        // Standby nodes create no protocol instances; callers must accept a null result.
        if (ClusterOrchestrationService.IsStandbyMode)
        {
            Log.Debug("Ignoring ProcessApiRegisteredAsync in 'standby' mode");
            return null;
        }

        // Members of a PA cluster do not own instances directly: the consensus service first
        // decides whether this member's notification should lead to an instance.
        if (protocolAdapter.IsClusterMember())
        {
            // Resolve cluster PA by its ID
            var clusterProtocolAdapter = ProtocolAdaptersService.GetProtocolAdapterById(protocolAdapter.ClusterProtocolAdapterId!.Value);

            // The consensus service receives both the cluster adapter and the reporting member, so
            // it can weigh this notification against the other members.
            var processApiRegisteredResult = await ProtocolAdapterApiRegisteredConsensusService
                .ProcessApiRegisteredNotificationAsync(
                    context, apiRegistered, clusterProtocolAdapter, protocolAdapter, protocol)
                .ConfigureAwait(false);
            // A false ProceedWithCreatingProtocolInstance stops here, so nothing is stored for
            // this notification.
            if (!processApiRegisteredResult.ProceedWithCreatingProtocolInstance)
            {
                return null;
            }

            // From here the instance is created and connected under the cluster adapter's Id, not
            // the member's.
            protocolAdapter = clusterProtocolAdapter;
        }

        return await FinalizeCreationOfProtocolInstanceAsync(context, apiRegistered, protocolAdapter, protocol)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Stores the instance with encrypted credentials and then marks it connected; the connect step
    /// is only reached when a stored instance was returned.
    /// </summary>
    public async Task<ProtocolInstance> FinalizeCreationOfProtocolInstanceAsync(ApplicationDbContext context, ApiRegistered apiRegistered, ProtocolAdapter protocolAdapter, ProtocolDefinition protocol)
    {
        Log.Debug("Protocol with InternalId:{ProtocolInternalId} and protocol adapter with InternalId: {ProtocolAdapterInternalId} successfully registered to ${ApiRegisteredProtocolInstanceAddress}", protocol.InternalId, protocolAdapter.InternalId, apiRegistered.ProtocolInstanceAddress);

        var protocolInstance = await CreateOrUpdateProtocolInstance(context, apiRegistered.ProtocolInstanceAddress, protocol.Id, protocolAdapter.Id, apiRegistered.RegisterAPISettingsJson).ConfigureAwait(false);
        // The error text names missing credentials, the case for which
        // CreateOrUpdateProtocolInstance returns null.
        if (protocolInstance == null)
        {
            Log.Error("Failed to process API registration message: Registration credentials are missing");
            return null;
        }

        // Connecting needs the stored entity, which is why it follows the create-or-update call.
        await ProtocolAdaptersService.ConnectProtocolInstanceAsync(context, protocolInstance).ConfigureAwait(false);

        return protocolInstance;
    }

    /// <summary>
    /// Handle a PA state change (connected / disconnected) and determine the right messages to send back
    /// </summary>
    /// <param name="context">Database context</param>
    /// <param name="state">PA state</param>
    public async Task ProcessProtocolAdapterStateUpdateAsync(ApplicationDbContext context, ProtocolAdapterState state)
    {
        // The PA type string is mapped first because both branches report the component type to
        // cluster orchestration; an unrecognised type becomes Unknown.
        var componentType = ProtocolAdapterTypeToComponentType(state.PaType);

        // Disconnect path: the state change is reported to cluster orchestration before the
        // standby check, so standby nodes also track it, but unlike the connect path no management
        // server list is sent.
        if (!state.IsConnected)
        {
            await ClusterOrchestrationService.RegisterProtocolAdapterConnectionStateChanged(
                state.ProtocolAdapterId, componentType, false).ConfigureAwait(false);

            if (ClusterOrchestrationService.IsStandbyMode)
            {
                Log.Debug("Ignoring part of a ProcessProtocolAdapterStateUpdateAsync logic in 'standby' mode");
                return;
            }

            Log.Debug("PA state NOT connected: {StateProtocolAdapterId} @ {StateIpAddress}", state.ProtocolAdapterId,
                state.IpAddress);

            // A null result means no adapter with this internal id is known, which is logged as an
            // error.
            if (await ProtocolAdaptersService.DisconnectProtocolAdapterAsync(context, state.ProtocolAdapterId).ConfigureAwait(false)
                is null)
            {
                Log.Error(
                    "Receive a 'protocol adapter is disconnected' event for an unknown protocol adapter with internalId {StateProtocolAdapterId}.",
                    state.ProtocolAdapterId);
            }

            return;
        }

        // A standby node still reports the connection and sends the current management server list
        // to the adapter, then stops before any database work.
        if (ClusterOrchestrationService.IsStandbyMode)
        {
            await RegisterStateChangeWithClusterAsync(state.ProtocolAdapterId, componentType, isConnected: true);
            Log.Debug("Ignoring part of a ProcessProtocolAdapterStateUpdateAsync logic in 'standby' mode");
            return;
        }

        Log.Debug("PA ({StatePaType}) state is CONNECTED: {StateProtocolAdapterId} @ {StateIpAddress}. ComponentType = {ComponentType}",
            state.PaType, state.ProtocolAdapterId, state.IpAddress, componentType);

        // associate all the unassociated protocols with the pa that just connected
        var (protocolAdapter, versionUpdateStarted) = await ProtocolAdaptersService
            .TryConnectProtocolAdapterAsync(context, state.ProtocolAdapterId, state.IpAddress, state.Version, componentType)
            .ConfigureAwait(false);

        // When a remote version update has started the adapter is reported as not connected, so
        // cluster orchestration does not treat it as usable during the update.
        await RegisterStateChangeWithClusterAsync(
            state.ProtocolAdapterId, componentType, isConnected: !versionUpdateStarted);

        // The update path returns before the null check, so an update that started is never logged
        // as an unknown adapter.
        if (versionUpdateStarted)
        {
            // If MS is initiating a remote update, do not do any other communication or initialization with the PA,
            // because MSs versions is different
            Log.Debug("PA disconnected for remote update: {StateProtocolAdapterId} @ {StateIpAddress}. ComponentType = {ComponentType}",
                state.ProtocolAdapterId, state.IpAddress, componentType);
            return;
        }

        // TryConnectProtocolAdapterAsync returned no adapter for this internal id, so none of the
        // initialization below can run.
        if (protocolAdapter is null)
        {
            Log.Error(
                "Receive a 'protocol adapter is connected' event for an unknown protocol adapter with internalId {StateProtocolAdapterId}.",
                state.ProtocolAdapterId);
            return;
        }

        // Association runs before the initialization messages are built, so a newly associated
        // protocol gets its InitializeProtocol action in this same pass.
        await AssociateNewProtocolsWithPaAsync(context, protocolAdapter, state.PaType).ConfigureAwait(false);

        // Instances that are connected but have no stored credentials are removed before the
        // messages are built; the message builder also filters them out itself.
        await DisconnectProtocolInstancesWithMissingRegistrationCredentialsAsync(context, protocolAdapter).ConfigureAwait(false);

        // Applies name, weight, webhook address and the MQTT tenant flag from the state before the
        // credentials are read into the initialization messages.
        await CheckProtocolAdapterInitialConnectionParametersAsync(context, protocolAdapter, state).ConfigureAwait(false);

        Log.Information("ProcessProtocolAdapterStateUpdate");

        // The File Store certificate goes out before the InitializeProtocol actions.
        await SendFileStoreInfoToPaAsync(protocolAdapter).ConfigureAwait(false);

        // Passes the adapter's own cluster id, so cluster members get ClusterSettings in each
        // initialization message.
        await CreateAndSendProtocolAdapterInitializationMessagesAsync(context, protocolAdapter, protocolAdapter.ClusterProtocolAdapterId);
    }

    /// <summary>
    /// Reports the state and then pushes the current management server list to that adapter; unlike
    /// the list-updated handler this also sends to cluster members.
    /// </summary>
    private async Task RegisterStateChangeWithClusterAsync(string protocolAdapterId, ComponentType componentType, bool isConnected)
    {
        await ClusterOrchestrationService
            .RegisterProtocolAdapterConnectionStateChanged(protocolAdapterId, componentType, isConnected)
            .ConfigureAwait(false);

        // Components is read after the state change is registered, so the list sent reflects the
        // cluster as it stands at that point.
        var currentMsCluster = ClusterOrchestrationService.Components;
        await SendManagementServersListMessageAsync(protocolAdapterId, currentMsCluster);
    }

    /// <summary>
    /// Get the validation and input data for the given PA.
    /// </summary>
    /// <param name="context">Database context to use.</param>
    /// <param name="protocolAdapter">PA for which to get the data.</param>
    public List<JsonObject> GetProtocolAdapterValidationData(ApplicationDbContext context, ProtocolAdapter protocolAdapter)
    {
        // Request ids are left out and the tracking status is discarded, so nothing is registered
        // with BeginProtocolInitialization and nothing is sent.
        var paInitializationMessages = CreateProtocolAdapterInitializationMessages(context, protocolAdapter, includeRequestId: false, protocolAdapter.ClusterProtocolAdapterId, out _);

        // Construct the list that is returned to the caller
        var result = new List<JsonObject>();

        if (paInitializationMessages != null)
        {
            // Every message from CreateProtocolAdapterInitializationMessages carries a
            // ProtocolAction, which holds the action and protocol id read below.
            var paInitializationMessageData = paInitializationMessages.Select(x => x.ProtocolAction);

            foreach (var paMessageData in paInitializationMessageData)
            {
                var jsonObj = new JsonObject();

                // Get the initialization message contents as a string
                if (!paMessageData.Action.Inputs.TryGetValue("InitializeProtocolMessageContentsJson", out var messageContentsInput))
                {
                    // Every protocol built by CreateProtocolAdapterInitAction should carry this
                    // input, so its absence ends the whole request with a REST error rather than
                    // skipping one protocol.
                    throw new FailedOperationException(ErrorCode.GenericRestError, "Failed to retrieve initialization message contents from action input");
                }

                // The first stored value of the input is used; a missing chain of values or an
                // empty string is rejected the same way as a missing input.
                var messageContentsJson = messageContentsInput?.Values?.Value?.FirstOrDefault();

                if (string.IsNullOrWhiteSpace(messageContentsJson))
                {
                    throw new FailedOperationException(ErrorCode.GenericRestError, "Failed to retrieve initialization message contents from action input");
                }

                // Each entry has the shape
                // {"Resource":{"InitializeProtocolMessageContentsJson":...},"ApiId":...}, with
                // ApiId set to the protocol internal id.
                jsonObj["Resource"] = new JsonObject
                {
                    ["InitializeProtocolMessageContentsJson"] = messageContentsJson
                };
                jsonObj["ApiId"] = paMessageData.ProtocolId;

                result.Add(jsonObj);
            }
        }

        return result;
    }

    /// <summary>
    /// Fetches the certificate once and sends it to every adapter currently marked connected;
    /// adapters that connect later get it through the connect path.
    /// </summary>
    public async Task SendFileStoreInfoToAllConnectedPasAsync()
    {
        var fileStoreCertificateInfo = await GetFileStoreCertificateInfoAsync().ConfigureAwait(false);

        // Without a root certificate nothing is sent to any adapter.
        if (fileStoreCertificateInfo?.FileStoreRootCertificate is null)
        {
            Log.Warning("Failed to retrieve File Store root certificate info, unable to send certificate data to all connected protocol adapters");
            return;
        }

        var fileStoreCertificateInfoJson = fileStoreCertificateInfo.FileStoreRootCertificate?.ToJson();

        // Sends run concurrently with default parallelism; an exception from one send stops the
        // loop and is thrown to the caller.
        await Parallel.ForEachAsync(
            ProtocolAdaptersService.GetProtocolAdapters().Where(pa => pa.IsConnected),
            async (pa, _) => await SendFileStoreInfoToPaAsync(pa, fileStoreCertificateInfoJson));
    }

    /// <summary>
    /// Called by cluster orchestration when the management server list changes; a standby node
    /// sends nothing.
    /// </summary>
    private async Task ManagementServerListUpdatedHandlerAsync(List<ClusterComponentInfo> msList)
    {
        if (ClusterOrchestrationService.IsStandbyMode)
        {
            return;
        }

        // A null list is treated as empty, so adapters receive an empty server list and an empty
        // boss value.
        msList ??= new List<ClusterComponentInfo>();

        var protocolAdapters = ProtocolAdaptersService.GetProtocolAdapters();
        foreach (var pa in protocolAdapters)
        {
            // Only connected adapters that are not cluster members receive the updated list.
            if (pa.IsConnected && pa.ClusterRole != ProtocolAdapterClusterRole.ClusterMember)
            {
                await SendManagementServersListMessageAsync(pa.InternalId, msList);
            }
        }
    }

    /// <summary>
    /// Removes, rather than only disconnecting, every connected instance of this adapter that has
    /// no stored credentials.
    /// </summary>
    private async Task DisconnectProtocolInstancesWithMissingRegistrationCredentialsAsync(ApplicationDbContext context, ProtocolAdapter protocolAdapter)
    {
        var protocolInstances = ProtocolAdaptersService.GetProtocolInstancesByProtocolAdapterId(protocolAdapter.Id, includeProtocolToProtocolAdapter: true, includeProtocols: true)
            .Where(c => c.IsConnected &&
                        string.IsNullOrWhiteSpace(c.RegisterAPISettingsJson)).ToList();
        // The common case with no such instances returns without logging.
        if (protocolInstances.Count == 0)
        {
            return;
        }

        Log.Information("Disconnecting protocol instances {Join} from protocol adapter {ProtocolAdapterInternalId}",
            string.Join(", ",
                protocolInstances.Select(c => c.Address).ToArray()), protocolAdapter.InternalId);

        foreach (var protocolInstance in protocolInstances)
        {
            Log.Debug("Disconnecting protocol instance with address {Address} and protocol adapter ID {ProtocolAdapterInternalId}", protocolInstance.Address, protocolAdapter.InternalId);
            await ProtocolAdaptersService.DeleteProtocolInstanceByIdAsync(context, protocolInstance.Id).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Applies optional startup settings reported in the connect state; each setting is only
    /// applied when the state carries a value for it.
    /// </summary>
    private async Task CheckProtocolAdapterInitialConnectionParametersAsync(
        ApplicationDbContext context, ProtocolAdapter protocolAdapter, ProtocolAdapterState state)
    {
        // This flag makes stored MQTT registration settings of this adapter's instances be
        // rewritten with UseTenantId enabled.
        if (state.MqttPa25HasLegacyTenantIdToggle)
        {
            await SetTenantIdFlagInAllMqttPaApiInstanceSettingsAsync(context, protocolAdapter).ConfigureAwait(false);
        }

        if (!String.IsNullOrEmpty(state.OverridePaName))
        {
            // A non-empty override name replaces the stored adapter name.
            await ProtocolAdaptersService.UpdateProtocolAdapterNameAsync(context, protocolAdapter.Id, state.OverridePaName, false);
        }

        if (state.ClusterPaWeight.HasValue)
        {
            // The weight is raised to at least 1; for example a reported 0.5 becomes 1, while 3
            // stays 3.
            var paWeight = Math.Max(state.ClusterPaWeight.Value, 1d);
            Log.Debug("Setting PA weight for protocol adapter {ProtocolAdapterInternalId} to {PaWeight}",
                protocolAdapter.InternalId, paWeight);
            // The in-memory entity is updated as well as the stored value, so later steps of this
            // connect pass see the new weight.
            protocolAdapter.ClusterPaWeight = paWeight;
            ProtocolAdaptersService.UpdateProtocolAdapterClusterWeight(protocolAdapter.Id, paWeight);
        }

        if (!string.IsNullOrWhiteSpace(state.WebhookReceiverAddress))
        {
            // For a cluster member the address is stored on the cluster adapter record and the
            // member entity itself is not changed.
            if (protocolAdapter.IsClusterMember())
            {
                Log.Debug("Setting Webhook Receiver address for PA cluster with ID {ProtocolAdapterClusterProtocolAdapterId} to {StateWebhookReceiverAddress}",
                    protocolAdapter.ClusterProtocolAdapterId!.Value, state.WebhookReceiverAddress);
                ProtocolAdaptersService.UpdateProtocolAdapterWebhookReceiverAddress(protocolAdapter.ClusterProtocolAdapterId!.Value, state.WebhookReceiverAddress);
            }
            else
            {
                Log.Debug("Setting Webhook Receiver address for protocol adapter {ProtocolAdapterInternalId} to {StateWebhookReceiverAddress}",
                    protocolAdapter.InternalId, state.WebhookReceiverAddress);
                protocolAdapter.WebhookReceiverAddress = state.WebhookReceiverAddress;
                ProtocolAdaptersService.UpdateProtocolAdapterWebhookReceiverAddress(protocolAdapter.Id, state.WebhookReceiverAddress);
            }
        }
    }

    /// <summary>
    /// Decrypts each registered MQTT settings JSON of the adapter, sets UseTenantId, re-encrypts it
    /// and writes all changed values back in one batch call.
    /// </summary>
    private async Task SetTenantIdFlagInAllMqttPaApiInstanceSettingsAsync(ApplicationDbContext context, ProtocolAdapter protocolAdapter)
    {
        Log.Debug("Applying tenant ID flag to all MQTT registration settings for protocol adapter with ID {ProtocolAdapterId}",
            protocolAdapter.Id);

        // Only instances with stored settings are read; instances without credentials have nothing
        // to update.
        var protocolInstances = ProtocolAdaptersService.GetProtocolInstancesByProtocolAdapterId(
            protocolAdapter.Id,
            includeProtocolToProtocolAdapter: true,
            includeProtocols: true)
            .Where(pi => !string.IsNullOrWhiteSpace(pi.RegisterAPISettingsJson))
            .ToList();

        if (protocolInstances.Count == 0)
        {
            Log.Debug("No registered protocol instances found for protocol adapter with ID {ProtocolAdapterId}, " +
                      "no need to apply tenant ID flag to MQTT registration settings",
                protocolAdapter.Id);
            return;
        }

        // Dictionary Key: protocol instance Id; Value: protocol instance (MQTT registration settings JSON encrypted)
        var updatedProtocolInstances = new Dictionary<int, string>();

        foreach (var protocolInstance in protocolInstances)
        {
            try
            {
                // Stored settings are encrypted, so they must be decrypted before deserializing
                // them as MqttSettings.
                var registerApiSettings = JsonSerializer.Deserialize<MqttSettings>(
                    EncryptionService.Decrypt(protocolInstance.RegisterAPISettingsJson),
                    JsonSerializerUtilities.DefaultOptions);
                // A JSON null literal deserializes to null; such an instance is skipped and keeps
                // its old settings.
                if (registerApiSettings is null)
                {
                    Log.Error("Failed to deserialize MQTT registration settings for protocol instance {PiAddress} and protocol adapter with ID {ProtocolAdapterId}",
                        protocolInstance.Address, protocolAdapter.Id);
                    continue;
                }

                // Modify the MQTT registration settings to include tenant ID flag
                registerApiSettings.UseTenantId = true;

                var encryptedJson =
                    EncryptionService.Encrypt(JsonSerializer.Serialize(registerApiSettings, JsonSerializerUtilities.DefaultOptions));

                // Indexed assignment means a repeated instance Id keeps the last value instead of
                // throwing.
                updatedProtocolInstances[protocolInstance.Id] = encryptedJson;
            }
            catch (Exception ex)
            {
                // A decrypt, parse or encrypt failure for one instance is logged and that instance
                // keeps its old settings, while the others are still updated.
                Log.Error(ex,
                    "Exception when applying tenant ID flag to MQTT registration settings for protocol instance {PiAddress} and protocol adapter with ID {ProtocolAdapterId}",
                    protocolInstance.Address, protocolAdapter.Id);
            }
        }

        await ProtocolAdaptersService.UpdateProtocolInstanceRegisterApiSettingsJsonAsync(context, updatedProtocolInstances).ConfigureAwait(false);
        Log.Information("Successfully applied tenant ID flag to all MQTT registration settings for protocol adapter with ID {ProtocolAdapterId}",
            protocolAdapter.Id);
    }

    /// <summary>
    /// Returns null without touching storage when the plain settings JSON is empty or whitespace;
    /// otherwise the JSON is encrypted before it is stored.
    /// </summary>
    private async Task<ProtocolInstance> CreateOrUpdateProtocolInstance(ApplicationDbContext context, string apiInstanceAddress,
        int protocolId, int protocolAdapterId, string? registerApiSettingsJsonUnsecured)
    {
        if (string.IsNullOrWhiteSpace(registerApiSettingsJsonUnsecured))
        {
            Log.Error("Failed to create or update protocol instance with address {ApiInstanceAddress}: Registration credentials are missing", apiInstanceAddress);
            return null;
        }

        // Only encrypted settings are passed to storage; they are decrypted again when
        // initialization messages are built.
        var registerApiSettingsJson = EncryptionService.Encrypt(registerApiSettingsJsonUnsecured);

        return await ProtocolAdaptersService.CreateOrUpdateProtocolInstanceAsync(context,
                apiInstanceAddress, protocolId, protocolAdapterId, registerApiSettingsJson, true)
            .ConfigureAwait(false);
    }

    private bool TryGetProtocolAdapter(string internalId, out ProtocolAdapter protocolAdapter)
    {
        // Looks the adapter up by its internal string id, as carried in action responses.
        protocolAdapter = ProtocolAdaptersService.GetProtocolAdapterByInternalId(internalId);
        if (protocolAdapter == null)
        {
            Log.Error("Didn't find protocol adapter with internal Id {InternalId}", internalId);
            return false;
        }

        return true;
    }

    private bool TryGetProtocol(string internalId, out ProtocolDefinition protocol)
    {
        // Looks the protocol up by its internal string id; a miss is logged and reported through
        // the false return.
        protocol = ProtocolAdaptersService.GetProtocolByInternalId(internalId);
        if (protocol == null)
        {
            Log.Error("Didn't find protocol with internal id: {InternalId}", internalId);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Attaches to the adapter each not yet associated protocol whose definition file name,
    /// trimmed, contains the trimmed adapter type according to ContainsIgnoreCase.
    /// </summary>
    private async Task AssociateNewProtocolsWithPaAsync(ApplicationDbContext context, ProtocolAdapter protocolAdapter, string paType)
    {
        var unassociatedProtocols = ProtocolAdaptersService.GetProtocolsNotAssociated(protocolAdapter.Id).ToList();
        foreach (var unassociatedProtocol in unassociatedProtocols)
        {
            // Protocols without a known definition file name are skipped and stay unassociated.
            if (ProtocolDefinitionService.TryGetProtocolDefinitionFileName(unassociatedProtocol.InternalId, out var protocolDefinitionFileName) &&
                protocolDefinitionFileName.Trim().ContainsIgnoreCase(paType.Trim()))
            {
                // The protocol's IsInitializedByDefault value is passed along when it is added to
                // the adapter.
                await ProtocolAdaptersService.AddProtocolToProtocolAdapter(context,
                    unassociatedProtocol.Id, protocolAdapter.Id, unassociatedProtocol.IsInitializedByDefault).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Single-adapter variant used on connect; it fetches the certificate itself for each call.
    /// </summary>
    private async Task SendFileStoreInfoToPaAsync(ProtocolAdapter protocolAdapter)
    {
        var fileStoreCertificateInfo = await GetFileStoreCertificateInfoAsync().ConfigureAwait(false);

        // Without a root certificate the adapter gets no File Store message, and only a warning is
        // logged.
        if (fileStoreCertificateInfo?.FileStoreRootCertificate is null)
        {
            Log.Warning("Failed to retrieve File Store root certificate info, unable to send certificate data to protocol adapter with internal id {ProtocolAdapterInternalId}", protocolAdapter.InternalId);
            return;
        }

        var fileStoreCertificateInfoJson = fileStoreCertificateInfo.FileStoreRootCertificate?.ToJson();

        await SendFileStoreInfoToPaAsync(protocolAdapter, fileStoreCertificateInfoJson);
    }

    /// <summary>
    /// Shared by both paths, which pass in the serialized certificate so the bulk send does not
    /// fetch it once per adapter.
    /// </summary>
    private async Task SendFileStoreInfoToPaAsync(ProtocolAdapter protocolAdapter, string fileStoreCertificateInfoJson)
    {
        var ipcMessage = CreateFileStoreInfoMessage(protocolAdapter, fileStoreCertificateInfoJson);

        Log.Information("Sending File Store info to PA {ProtocolAdapterInternalId}", protocolAdapter.InternalId);

        // The message goes to the transaction engine, which routes it to the adapter named in the
        // invocation.
        await CommunicationService.SendMsgToTransactionEngineAsync(ipcMessage, null);
    }

    /// <summary>
    /// Builds an adapter-level action, not tied to a protocol, with the serialized certificate file
    /// as its only input, high priority and a fresh request id.
    /// </summary>
    private IncomingTransactionEngineMessage CreateFileStoreInfoMessage(ProtocolAdapter protocolAdapter, string fileStoreCertificateInfoJson)
    {
        var action = ActionCreationService.CreateAction(
            "UpdateFileStoreInfo",
            "UpdateFileStoreInfo",
            new Dictionary<string, string>
            {
                { "RootCertificateFile", fileStoreCertificateInfoJson }
            },
            Priorities.High);

        var protocolAdapterActionInvocation = new ProtocolAdapterActionInvocation
        {
            Action = action,
            ProtocolAdapterId = protocolAdapter.InternalId,
            ActionTrackingInfo = new ActionTrackingInfo(),
            RequestId = RequestIdHelper.GetNextRequestId()
        };

        return new IncomingTransactionEngineMessage { ProtocolAdapterAction = protocolAdapterActionInvocation };
    }

    /// <summary>
    /// Wraps the certificate content as a text file named cacert.pem; returns null when the File
    /// Store client returns no certificate.
    /// </summary>
    private async Task<FileStoreInfo> GetFileStoreCertificateInfoAsync()
    {
        var cert = await FileStoreClient.GetFileStoreCertificateAsync().ConfigureAwait(false);

        return cert is null
            ? null
            : new FileStoreInfo(new FileType("cacert.pem", "text/plain", cert));
    }

    /// <summary>
    /// Builds and sends the InitializeProtocol actions for all protocols of the adapter; request
    /// ids are included because these messages are really sent.
    /// </summary>
    public async Task CreateAndSendProtocolAdapterInitializationMessagesAsync(ApplicationDbContext context, ProtocolAdapter protocolAdapter, int? clusterProtocolAdapterId)
    {
        // Prepare initialization messages for PA
        var paInitializationMessages = CreateProtocolAdapterInitializationMessages(context, protocolAdapter, includeRequestId: true, clusterProtocolAdapterId, out var paInitInfo);

        //For some test cases, small delay is required for new PA connections.
        Thread.Sleep(5000);
        // The tracking status returned by the builder is registered before the messages go out.
        await SendProtocolAdapterInitializationMessagesAsync(paInitInfo, paInitializationMessages);
    }

    /// <summary>
    /// Creates one InitializeProtocol message per protocol of the adapter that has a
    /// ProtocolAdapterDef, and records each such protocol as SentToPa in the returned status.
    /// </summary>
    private IEnumerable<IncomingTransactionEngineMessage> CreateProtocolAdapterInitializationMessages(
        ApplicationDbContext context, ProtocolAdapter protocolAdapter, bool includeRequestId,
        int? clusterProtocolAdapterId, out ProtocolAdapterInitializationStatus paInitiInfo)
    {
        var messages = new List<IncomingTransactionEngineMessage>();

        // create tracker information
        paInitiInfo = new ProtocolAdapterInitializationStatus(protocolAdapter.Id);

        // Only connected instances with credentials and a protocol-to-adapter link supply
        // credentials to the messages.
        var registeredProtocolInstancesFromProtocolAdapter =
            GetRegisteredProtocolInstancesFromProtocolAdapter(context, protocolAdapter);

        var protocolDefinitionsFromAdapter = ProtocolAdaptersService.GetProtocolsByProtocolAdapterId(protocolAdapter.Id);

        // Grouping by protocol Id lets each protocol's message carry only its own instances'
        // credentials.
        var registeredProtocolInstancesForEachProtocol = GroupProtocolInstancesByProtocolId(registeredProtocolInstancesFromProtocolAdapter);

        // The cluster adapter is resolved once here, not per protocol; with no cluster id no
        // ClusterSettings are added.
        var clusterProtocolAdapter = clusterProtocolAdapterId is not null
            ? ProtocolAdaptersService.GetProtocolAdapterById(clusterProtocolAdapterId.Value)
            : null;

        foreach (var protocol in protocolDefinitionsFromAdapter)
        {
            // Protocols without an adapter definition get no message and are not tracked, so they
            // are never marked SentToPa.
            if (protocol.ProtocolAdapterDef != null)
            {
                var action = CreateProtocolAdapterInitAction(protocol, registeredProtocolInstancesForEachProtocol, clusterProtocolAdapter);

                var ipcMessageData = new ProtocolActionInvocation
                {
                    Action = action,
                    ProtocolId = protocol.InternalId,
                    ProtocolAdapterId = protocolAdapter.InternalId,
                    ActionTrackingInfo = new ActionTrackingInfo()
                };

                // Request ids are drawn only when asked for, so the validation path does not
                // consume ids.
                if (includeRequestId)
                {
                    ipcMessageData.RequestId = RequestIdHelper.GetNextRequestId();
                }

                var ipcMessage = new IncomingTransactionEngineMessage
                {
                    ProtocolAction = ipcMessageData,
                };
                // The message is added before the tracking entry, and the two stay in step for
                // every protocol that has a definition.
                messages.Add(ipcMessage);

                // add tracking state.
                paInitiInfo.ProtocolsInitializedStatuses.Add(protocol.Id,
                    ProtocolAdapterProtocolInitializationStatus.SentToPa);
            }
        }

        return messages;
    }

    /// <summary>
    /// Packs the definition file, TenantId, SessionId, optional decrypted credentials and optional
    /// cluster settings into one InitializeProtocolMessage and serializes it into a single action
    /// input.
    /// </summary>
    private Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action CreateProtocolAdapterInitAction(
        ProtocolDefinition protocol,
        Dictionary<int, IEnumerable<ProtocolInstance>>? registeredProtocolInstancesForEachProtocol,
        ProtocolAdapter? clusterProtocolAdapter = null)
    {
        InitializeProtocolMessage MessageContents = new InitializeProtocolMessage();

        // The definition XML is sent as a file named after the protocol internal id.
        MessageContents.AddOrUpdateItem(InitializeProtocolActionInputId, new FileType(protocol.InternalId, "text/xml", protocol.ProtocolAdapterDef));

        MessageContents.AddOrUpdateItem("TenantId", MSParameterInfo.TenantId);
        MessageContents.AddOrUpdateItem("SessionId", MSParameterInfo.SessionId);

        // The RegisterAPISettings key is only added when the protocol has registered instances;
        // otherwise the message has no credentials entry.
        if (registeredProtocolInstancesForEachProtocol.TryGetValue(protocol.Id, out var registeredProtocolInstances))
        {
            // Credentials are decrypted here, so the message carries plain settings JSON, one
            // string per instance.
            var registrationCredentials = GetDecryptedRegistrationCredentials(registeredProtocolInstances);
            MessageContents.AddOrUpdateItem("RegisterAPISettings", registrationCredentials);
        }

        // ClusterSettings are only present when the message is for a cluster member.
        if (clusterProtocolAdapter is not null)
        {
            var cluster = ProtocolAdapterUtilities.GetClusterInfo(clusterProtocolAdapter);
            MessageContents.AddOrUpdateItem("ClusterSettings", cluster);
        }

        // The serialized contents are prefixed with "OBJECT:" and passed as the only input of a
        // high-priority InitializeProtocol action.
        var action = ActionCreationService.CreateAction(
            "InitializeProtocol",
            "InitializeProtocol",
            new Dictionary<string, string>
            {
                { "InitializeProtocolMessageContentsJson", "OBJECT:" + MessageContents.Serialize() }
            },
            Priorities.High);

        return action;
    }

    /// <summary>
    /// Returns null for any failure, including a null Message, which makes JsonSerializer throw,
    /// and invalid JSON; a JSON null literal also yields null.
    /// </summary>
    private static InitializeProtocolSuccessResponse ParseInitializeSuccessResponse(ActionResponseFactory actionResponse)
    {
        try
        {
            return JsonSerializer.Deserialize<InitializeProtocolSuccessResponse>(
                actionResponse.Message, JsonSerializerUtilities.DefaultOptions);
        }
        catch (Exception ex)
        {
            // Only the exception message is logged; the caller continues with null details.
            Log.Error("Exception when deserializing InitializeProtocol success info: {EMessage}", ex.Message);
        }

        return null;
    }

    /// <summary>
    /// Only MQTT, MRPC and REST adapters have their error message parsed; any other component type
    /// yields null without reading Message.
    /// </summary>
    private static InitializeProtocolErrorResponse ParseInitializeErrorResponse(ProtocolAdapter protocolAdapter, ActionResponseFactory actionResponse)
    {
        if (protocolAdapter.ComponentType is not (
            ComponentType.Mqtt or
            ComponentType.Mrpc or
            ComponentType.Rest))
        {
            return null;
        }

        try
        {
            // Parse failures are logged and turned into null, as in the success parser.
            return JsonSerializer.Deserialize<InitializeProtocolErrorResponse>(
                actionResponse.Message, JsonSerializerUtilities.DefaultOptions);
        }
        catch (Exception ex)
        {
            Log.Error("Exception when deserializing InitializeProtocol error info: {EMessage}", ex.Message);
        }

        return null;
    }

    /// <summary>
    /// Registers the tracking status with the adapters service and then sends each message in turn.
    /// </summary>
    private async Task SendProtocolAdapterInitializationMessagesAsync(ProtocolAdapterInitializationStatus paInitInfo,
        IEnumerable<IncomingTransactionEngineMessage> initializationMessages)
    {
        // Register tracking state of this Protocol Adapter Startup process.
        ProtocolAdaptersService.BeginProtocolInitialization(paInitInfo);

        // Sends are awaited one by one, so messages leave in the order the protocols were listed.
        foreach (var ipcMessage in initializationMessages)
        {
            // Send IPC message
            Log.Debug("Sending to PA the protocol definition for protocol:{ProtocolActionProtocolId}",
                ipcMessage.ProtocolAction.ProtocolId);
            await CommunicationService.SendMsgToTransactionEngineAsync(ipcMessage, null);
        }
    }

    /// <summary>
    /// Sends the adapter the list of management servers it may use plus one boss address, all using
    /// the port configured for adapters.
    /// </summary>
    private async Task SendManagementServersListMessageAsync(string protocolAdapterInternalId, List<ClusterComponentInfo> managementServers)
    {
        managementServers ??= new List<ClusterComponentInfo>();
        // Hosts are paired with this port rather than their own; for example with port 5000, ms1
        // as Master and ms2 and ms3 in other modes, the list is "ms2:5000,ms3:5000" and the boss
        // is "ms1:5000".
        var portForPAs = MSParameterInfo.ProtocolAdapterPort;

        // Master and Backup servers are left out of the general list; any other mode is included.
        var managementServersList = managementServers
            .Where(x => x.ComponentMode is not ComponentClusterMode.Master and not ComponentClusterMode.Backup)
            .Select(x => $"{x.Host}:{portForPAs}")
            .ToList();

        var managementServersListString = string.Join(",", managementServersList);
        // The boss is the first Master or Backup in list order, so a Backup listed before the
        // Master is chosen; with none the value is an empty string.
        var managementServerBoss = managementServers
            .Where(x => x.ComponentMode is ComponentClusterMode.Master or ComponentClusterMode.Backup)
            .Select(x => $"{x.Host}:{portForPAs}")
            .FirstOrDefault() ?? "";

        // Both values travel as string inputs of a high-priority SyncManagementServersList action.
        var syncAction = ActionCreationService.CreateAction(
            "SyncManagementServersList",
            "SyncManagementServersList",
            new Dictionary<string, string>
            {
                { "ManagementServersList", managementServersListString },
                { "ManagementServerBoss", managementServerBoss },
            },
            Priorities.High);

        // An adapter-level invocation with a fresh request id, addressed by the adapter internal
        // id.
        var ipcMessageData = new ProtocolAdapterActionInvocation
        {
            Action = syncAction,
            ProtocolAdapterId = protocolAdapterInternalId,
            ActionTrackingInfo = new ActionTrackingInfo(),
            RequestId = RequestIdHelper.GetNextRequestId()
        };

        var ipcMessage = new IncomingTransactionEngineMessage
        {
            ProtocolAdapterAction = ipcMessageData,
        };

        await CommunicationService.SendMsgToTransactionEngineAsync(ipcMessage, null);
    }

    /// <returns>
    /// All protocol instances, registered via the given protocol adapter,
    /// with initialized parameters and an existing protocol-to-protocol-adapter record.
    /// </returns>
    private IEnumerable<ProtocolInstance> GetRegisteredProtocolInstancesFromProtocolAdapter(ApplicationDbContext context, ProtocolAdapter protocolAdapter)
    {
        return ProtocolAdaptersService.GetProtocolInstancesByProtocolAdapterId(protocolAdapter.Id, includeProtocolToProtocolAdapter: true, includeProtocols: true)
            .Where(c =>
                c.IsConnected &&
                !string.IsNullOrWhiteSpace(c.RegisterAPISettingsJson) &&
                c.ProtocolToProtocolAdapterId is not null).ToList();
    }

    /// <param name="protocolInstances">A collection of protocol instances.</param>
    /// <returns>
    /// Dictionary of protocol instances sorted by protocol,
    /// where each protocol is paired with protocol instance
    /// which has its protocol-to-protocol-adapter record present and valid.
    /// </returns>
    private static Dictionary<int, IEnumerable<ProtocolInstance>> GroupProtocolInstancesByProtocolId(IEnumerable<ProtocolInstance> protocolInstances)
    {
        // Instances without a loaded link or without credentials are dropped again here, since the
        // grouping key reads the link.
        return protocolInstances
            .Where(pi =>
                pi.ProtocolToProtocolAdapter != null &&
                !string.IsNullOrWhiteSpace(pi.RegisterAPISettingsJson))
            .GroupBy(pi => pi.ProtocolToProtocolAdapter.ProtocolId)
            .ToDictionary(g => g.Key, g => g.Select(pi => pi));
    }

    /// <summary>
    /// Decrypts the stored settings of each instance that has any, giving the plain JSON strings
    /// placed in RegisterAPISettings.
    /// </summary>
    private List<string> GetDecryptedRegistrationCredentials(IEnumerable<ProtocolInstance> protocolInstances)
    {
        return protocolInstances
            .Where(pi => !string.IsNullOrWhiteSpace(pi.RegisterAPISettingsJson))
            .Select(pi => EncryptionService.Decrypt(pi.RegisterAPISettingsJson))
            .ToList();
    }

    /// <summary>
    /// Exact, case-sensitive match on the reported PA type; for example "mqtt" in lower case maps
    /// to Unknown.
    /// </summary>
    private static ComponentType ProtocolAdapterTypeToComponentType(string protocolAdapterType)
    {
        return protocolAdapterType switch
        {
            "MQTT" => ComponentType.Mqtt,
            "REST" => ComponentType.Rest,
            "MRPC" => ComponentType.Mrpc,
            "SNMP" => ComponentType.Snmp,
            "ONVIF" => ComponentType.Onvif,
            _ => ComponentType.Unknown
        };
    }
}
