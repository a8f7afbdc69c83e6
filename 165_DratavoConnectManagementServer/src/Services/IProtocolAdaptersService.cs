using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews.Forms;
using Dratavo.Connect.ManagementServer.WebEntities.ProtocolEntities;
using Dratavo.Connect.Protocols.Utilities.PACommon;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Members that take an ApplicationDbContext work through the caller's context; the rest take none
/// and may read from a cached store.
/// </summary>
public interface IProtocolAdaptersService
{
    ProtocolAdapterView GetProtocolAdapterViewById(int adapterId);

    IEnumerable<ProtocolAdapterView> GetAllProtocolAdapters();

    PaginatedItems<ProtocolAdapterClusterStructureView> QueryProtocolAdapters(ItemsQuery query);

    /// <summary>
    /// Returns a string-to-string dictionary of results; userId is nullable, so an action may run
    /// without a user.
    /// </summary>
    Task<Dictionary<string, string>> ExecuteProtocolActionForProtocolAdapterAsync(ApplicationDbContext context, int adapterId, ProtocolActionExecutionView inputAction, int? userId, int protocolId);

    Task<Dictionary<string, string>> ExecuteProtocolActionAsync(ApplicationDbContext context, ProtocolAdapterActionExecutionView executionView, int? userId, int protocolId);

    Task ExecuteProtocolAdapterActionAsync(ApplicationDbContext context, ProtocolAdapterActionExecutionView executionView, int? userId);

    Task ExecuteProtocolInstancesActionAsync(ApplicationDbContext context, ProtocolInstanceActionExecutionView executionView, int? userId, int protocolId);

    #region COMMANDS

    /// <summary>
    /// Ids are nullable ints here, unlike the protocol overload, which takes plain ints.
    /// </summary>
    ICachedCollection<ProtocolAdapter> GetProtocolAdapterCachedCollection(IEnumerable<int?> ids);

    ICachedCollection<ProtocolInstance> GetProtocolInstanceCachedCollection(IEnumerable<int?> ids);

    ICachedCollection<ProtocolDefinition> GetProtocolCachedCollection(IEnumerable<int> ids);

    Task UpdateProtocolAdapterNameAsync(ApplicationDbContext context, int adapterId, string name, bool isUserAction);

    IEnumerable<ProtocolView> GetProtocolsViewsForProtocolAdapterId(int adapterId);

    Task DeleteProtocolAdaptersAsync(ApplicationDbContext context, IList<int> paIds);

    Task UpdateProtocolInstanceNameAsync(ApplicationDbContext context, int protocolInstanceId, string name);

    IEnumerable<ProtocolAdapter> GetClusterMembers(int clusterProtocolAdapterId);

    /// <summary>
    /// Overload that looks up the cluster by its internal id string instead of the numeric adapter
    /// id.
    /// </summary>
    IEnumerable<ProtocolAdapter> GetClusterMembers(string clusterInternalId);

    Task<ProtocolAdapterView> BuildClusterFromProtocolAdapterAsync(ApplicationDbContext context, int adapterId);

    /// <summary>
    /// buildClusterIfRequired defaults to true, so a plain adapter id may be turned into a cluster
    /// before the member is added.
    /// </summary>
    Task<ProtocolAdapterView> AddClusterMemberAsync(ApplicationDbContext context, int adapterClusterId, string memberInternalId, bool buildClusterIfRequired = true);

    Task<string> GetClusterValidationSerializedDataAsync(ApplicationDbContext context, int adapterId);

    IEnumerable<ProtocolAdapter> GetProtocolAdapters();

    /// <summary>
    /// Takes the caller's context and, going by its name, skips the cache that GetProtocolAdapters
    /// reads.
    /// </summary>
    IEnumerable<ProtocolAdapter> GetProtocolAdaptersIgnoreCache(ApplicationDbContext context);

    IEnumerable<ProtocolAdapter> GetProtocolAdaptersByProtocolId(int protocolId, bool? initialized = true, bool includeClusterMembers = false);

    IEnumerable<ProtocolAdapterView> GetProtocolAdapterViewsByProtocolId(int protocolId, bool? initialized, bool includeClusterMembers);

    Task<ProtocolAdapter> DisconnectProtocolAdapterAsync(ApplicationDbContext context, string internalId);

    ProtocolAdapter GetProtocolAdapterByInternalId(string internalId);

    ProtocolAdapter GetProtocolAdapterById(int? id);

    IList<ProtocolAdapter> GetAllAvailableProtocolAdaptersInCluster(int clusterProtocolAdapterId);

    bool ClusterHasAtLeastOneProtocolAdapterWithProtocolInitialized(int clusterProtocolAdapterId, int protocolId);

    /// <summary>
    /// The adapter id may point to a cluster or to a standalone adapter.
    /// </summary>
    Task UpdateProtocolToProtocolAdapterInitializedStateAsync(ApplicationDbContext context,
        int clusterOrStandalonePaId, int protocolId, bool isInitializedForDb);

    Task ConnectProtocolInstanceAsync(ApplicationDbContext context, ProtocolInstance protocolInstance);

    Task DeleteProtocolInstanceAsync(ApplicationDbContext context, string address, string protocolAdapterInternalId, string protocolInternalId);

    Task DeleteProtocolInstanceByIdAsync(ApplicationDbContext context, int protocolInstanceId);

    /// <summary>
    /// Creates the instance as connected unless createAsConnected is false.
    /// </summary>
    Task<ProtocolInstance> CreateOrUpdateProtocolInstanceAsync(ApplicationDbContext context, string address, int protocolId, int protocolAdapterId, string registerApiSettingsJsonSecured,
        bool createAsConnected = true);

    Task UpdateProtocolInstanceRegisterApiSettingsJsonAsync(ApplicationDbContext context, Dictionary<int, string> protocolInstanceIdsToUpdatedJson);

    /// <summary>
    /// mustBeConnected defaults to true, so a lookup that ignores disconnected instances is the
    /// default.
    /// </summary>
    ProtocolInstance GetProtocolInstanceByAllInternalInfo(string address, string protocolAdapterInternalId, string protocolInternalId,
        bool mustBeConnected = true);

    ProtocolInstance GetProtocolInstanceById(int? protocolInstanceId);

    /// <summary>
    /// resolveClusterMemberToVirtualPa defaults to true, so by default a cluster member id is
    /// resolved to its virtual cluster adapter.
    /// </summary>
    IEnumerable<ProtocolInstance> GetProtocolInstancesByProtocolAdapterId(int protocolAdapterId, bool mustBeConnected = true, bool resolveClusterMemberToVirtualPa = true);

    IEnumerable<ProtocolInstance> GetProtocolInstancesByProtocolIdAndProtocolAdapterId(int protocolId, int protocolAdapterId, bool mustBeConnected = true);

    PaginatedItems<ProtocolInstanceView> QueryProtocolInstancesByProtocolId(int protocolId, ItemsQuery query);

    PaginatedItems<ProtocolInstanceView> QueryProtocolInstancesByProtocolAdapterId(int paId, ItemsQuery query);

    /// <summary>
    /// The result maps a string key to a set of addresses, so each address appears once per key.
    /// </summary>
    Task<IDictionary<string, HashSet<string>>> GetUnreachableInstanceAddressesByPaIdAsync(int paId);

    Task AddProtocolToProtocolAdapter(ApplicationDbContext context, int protocolId, int protocolAdapterId, bool isInitialized);

    Task UpdateProtocolInitializedStateOfProtocolAdapterAsync(ApplicationDbContext context, int protocolAdapterId, int protocolId, bool isInitialized, InitializeProtocolSuccessResponse initializeSuccessDetails = null);

    bool GetProtocolInitializedStateOfProtocolAdapter(int protocolId, int protocolAdapterId);

    void BeginProtocolInitialization(ProtocolAdapterInitializationStatus paInitInfo);

    ProtocolAdapterInitializationStatus GetProtocolAdapterProtocolInitializeStatus(int protocolAdapterId);

    IEnumerable<ProtocolDefinition> GetProtocols();

    IEnumerable<ProtocolDefinition> GetProtocolsByProtocolAdapterId(int protocolAdapterId);

    ProtocolDefinition GetProtocolById(int? protocolId);

    ProtocolDefinition GetProtocolByInternalId(string protocolInternalId);

    IEnumerable<ProtocolDefinition> GetProtocolsNotAssociated(int protocolAdapterId);

    ProtocolDefinition GetProtocolByPaIdAndProtocolInstanceId(int protocolAdapterId, int protocolInstanceId);

    List<string> GetSupportedProtocolNamesForDevice(DeviceType deviceType, ProtocolDefinition deviceProtocol);

    bool TryGetProtocolAdapterRole(string protocolAdapterInternalId, out ClusterPaRole paRole);

    /// <summary>
    /// Overload with a nullable protocol id; the other overload takes only the adapter.
    /// </summary>
    ProtocolStatus DetermineProtocolAdapterStatus(int? protocolId, ProtocolAdapter pa);

    ProtocolStatus DetermineProtocolAdapterStatus(ProtocolAdapter pa);

    void UpdateProtocolAdapterClusterWeight(int protocolAdapterId, double clusterPaWeight);

    void UpdateProtocolAdapterWebhookReceiverAddress(int protocolAdapterId, string webhookReceiverAddress);

    /// <summary>
    /// Returns the adapter together with a flag that tells whether it is new.
    /// </summary>
    Task<(ProtocolAdapter protocolAdapter, bool isNewPa)> TryConnectProtocolAdapterAsync(
        ApplicationDbContext context,
        string internalId,
        string address,
        string version,
        ComponentType componentType,
        string runtimeIdentifier,
        string paPurposeStr);

    #endregion

    #region COMMANDS_INTERNAL_ONLY

    IEnumerable<ActionFormView> GetProtocolActionForms(IEnumerable<Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action> actions);

    /// <summary>
    /// Actions that cannot run from the UI are left out unless the flag is set.
    /// </summary>
    IEnumerable<ActionFormView> GetAllProtocolAdapterLevelActions(bool includeActionsNotRunnableFromUi = false);

    ProtocolAdapterUpdateStatus GetUpdateStatus(int protocolAdapterId, string version);

    #endregion
}
