using Microsoft.AspNetCore.Http;
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Common;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.DeviceViews.Forms;
using Dratavo.IoT.ManagementServer.WebEntities.ProtocolEntities;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.ManagementServer.Services;

/// <summary>
/// Service to manage protocol adapter related operations.
/// </summary>
public interface IProtocolAdaptersService
{
    /// <summary>
    /// Gets Protocol Adapter view by id.
    /// </summary>
    ProtocolAdapterView GetProtocolAdapterViewById(int adapterId);

    /// <summary>
    /// Gets all protocol adapters.
    /// </summary>
    IEnumerable<ProtocolAdapterView> GetAllProtocolAdapters();

    /// <summary>
    /// Gets all protocol adapters matching a query.
    /// </summary>
    PaginatedItems<ProtocolAdapterView> QueryProtocolAdapters(ProtocolAdapterViewItemsQuery query);

    /// <summary>
    /// Executes a protocol action.
    /// </summary>
    Task<Dictionary<string, string?>> ExecuteProtocolActionForProtocolAdapterAsync(ApplicationDbContext context, int adapterId, ProtocolActionExecutionView inputAction, int? userId, int protocolId);

    /// <summary>
    /// Executes a protocol action without knowing the protocol id.
    /// </summary>
    Task<Dictionary<string, string?>> ExecuteProtocolActionAsync(ApplicationDbContext context, ProtocolAdapterActionExecutionView executionView, int? userId, int protocolId);

    /// <summary>
    /// Executes a protocol adapter action.
    /// </summary>
    Task ExecuteProtocolAdapterActionAsync(ApplicationDbContext context, ProtocolAdapterActionExecutionView executionView, int? userId);

    /// <summary>
    /// Executes protocol instances action.
    /// </summary>
    Task ExecuteProtocolInstancesActionAsync(ApplicationDbContext context, ProtocolInstanceActionExecutionView executionView, int? userId, int protocolId);

    /// <summary>
    /// Gets all protocol adapters cached.
    /// </summary>
    ICachedCollection<ProtocolAdapter> GetProtocolAdapterCachedCollection(IEnumerable<int?> ids);

    /// <summary>
    /// Gets all instances view cached.
    /// </summary>
    ICachedCollection<ProtocolInstance> GetProtocolInstanceCachedCollection(IEnumerable<int?> ids);

    /// <summary>
    /// Cached lookup of protocol definitions by id. Unlike the adapter and instance lookups, the
    /// ids here are non-nullable, so a caller holding nullable foreign keys has to filter out nulls
    /// before passing them in.
    /// </summary>
    ICachedCollection<ProtocolDefinition> GetProtocolCachedCollection(IEnumerable<int> ids);

    /// <summary>
    /// Updates protocol adapter name.
    /// </summary>
    Task UpdateProtocolAdapterNameAsync(ApplicationDbContext context, int adapterId, string name, bool isUserAction);

    /// <summary>
    /// Gets all protocol info views for given protocol adapter id.
    /// </summary>
    IEnumerable<ProtocolView> GetProtocolsViewsForProtocolAdapterId(int adapterId);

    /// <summary>
    /// Deletes protocol adapters.
    /// </summary>
    Task DeleteProtocolAdaptersAsync(ApplicationDbContext context, IList<int> paIds);

    /// <summary>
    /// Updates protocol instance name.
    /// </summary>
    Task UpdateProtocolInstanceNameAsync(ApplicationDbContext context, int protocolInstanceId, string name);

    /// <summary>
    /// Gets all members of a cluster.
    /// </summary>
    IEnumerable<ProtocolAdapter> GetClusterMembers(int clusterProtocolAdapterId);

    /// <summary>
    /// Gets all members of a cluster.
    /// </summary>
    IEnumerable<ProtocolAdapter> GetClusterMembers(string clusterInternalId);

    /// <summary>
    /// Builds a cluster by promoting existing PA to cluster.
    /// </summary>
    Task<ProtocolAdapterView> BuildClusterFromProtocolAdapterAsync(ApplicationDbContext context, int adapterId);

    /// <summary>
    /// Add a new cluster PA member to a cluster.
    /// </summary>
    Task<ProtocolAdapterView> AddClusterMemberAsync(ApplicationDbContext context, int adapterClusterId, string memberInternalId, bool buildClusterIfRequired = true);

    /// <summary>
    /// Gets cluster validation data.
    /// </summary>
    Task<string?> GetClusterValidationSerializedDataAsync(ApplicationDbContext context, int adapterId);

    /// <summary>
    /// Gets all available protocol adapters.
    /// </summary>
    IEnumerable<ProtocolAdapter> GetProtocolAdapters();

    /// <summary>
    /// Gets all protocol adapters ignoring the cache.
    /// </summary>
    IEnumerable<ProtocolAdapter> GetProtocolAdaptersIgnoreCache(ApplicationDbContext context);

    /// <summary>
    /// Gets all protocol adapters for given protocol id. 
    /// </summary>
    IEnumerable<ProtocolAdapter> GetProtocolAdaptersByProtocolId(int protocolId, bool? initialized, bool includeClusterMembers);

    /// <summary>
    /// Gets all protocol adapter view for given protocol id.
    /// </summary>
    IEnumerable<ProtocolAdapterView> GetProtocolAdapterViewsByProtocolId(int protocolId, bool? initialized, bool includeClusterMembers);

    /// <summary>
    /// Disconnects a protocol adapter.
    /// </summary>
    Task<ProtocolAdapter?> DisconnectProtocolAdapterAsync(ApplicationDbContext context, string internalId);

    /// <summary>
    /// Gets protocol adapter by internal id.
    /// </summary>
    ProtocolAdapter? GetProtocolAdapterByInternalId(string internalId);

    /// <summary>
    /// Gets protocol adapter by local id.
    /// </summary>
    ProtocolAdapter? GetProtocolAdapterById(int? id);

    /// <summary>
    /// Gets all available protocol adapters in a cluster.
    /// </summary>
    IList<ProtocolAdapter> GetAllAvailableProtocolAdaptersInCluster(int clusterProtocolAdapterId);

    /// <summary>
    /// Returns whether the given protocol adapter has at least one protocol adapter with given protocol initialized.
    /// </summary>
    bool ClusterHasAtLeastOneProtocolAdapterWithProtocolInitialized(int clusterProtocolAdapterId, int protocolId);

    /// <summary>
    /// Updates isInitialized status of given protocol and protocol adapter.
    /// </summary>
    Task UpdateProtocolToProtocolAdapterInitializedStateAsync(ApplicationDbContext context, int clusterOrStandalonePaId, int protocolId, bool isInitializedForDb);

    /// <summary>
    /// Connects protocol instance.
    /// </summary>
    Task ConnectProtocolInstanceAsync(ApplicationDbContext context, ProtocolInstance protocolInstance);

    /// <summary>
    /// Deletes a protocol instance.
    /// </summary>
    Task DeleteProtocolInstanceAsync(ApplicationDbContext context, string address, string protocolAdapterInternalId, string protocolInternalId);

    /// <summary>
    /// Deletes a protocol instance by its DB id.
    /// </summary>
    Task DeleteProtocolInstanceByIdAsync(ApplicationDbContext context, int protocolInstanceId);

    /// <summary>
    /// Creates or updates a protocol instance.
    /// </summary>
    Task<ProtocolInstance> CreateOrUpdateProtocolInstanceAsync(ApplicationDbContext context, string address, int protocolId, int protocolAdapterId, string? registerApiSettingsJsonSecured, bool createAsConnected = true);

    /// <summary>
    /// Updates corresponding registerApiSettingsJson for provided protocol instances.
    /// </summary>
    /// <param name="protocolInstanceIdsToUpdatedJson">
    /// Dictionary > Key => Protocol Instance id, Value => Updated Json string.
    /// </param>
    Task UpdateProtocolInstanceRegisterApiSettingsJsonAsync(ApplicationDbContext context, Dictionary<int, string?> protocolInstanceIdsToUpdatedJson);

    /// <summary>
    /// Gets protocol instance by its unique address-PA-Protocol id combination.
    /// </summary>
    ProtocolInstance? GetProtocolInstanceByAllInternalInfo(string address, string protocolAdapterInternalId, string protocolInternalId, bool mustBeConnected = true);

    /// <summary>
    /// Gets protocol instance by id.
    /// </summary>
    ProtocolInstance? GetProtocolInstanceById(int? protocolInstanceId);

    /// <summary>
    /// Gets protocol instances by protocol adapter id.
    /// </summary>
    IEnumerable<ProtocolInstance> GetProtocolInstancesByProtocolAdapterId(int protocolAdapterId, bool mustBeConnected = true, bool resolveClusterMemberToVirtualPa = true);

    /// <summary>
    /// Returns the instances that a single protocol adapter holds for a single protocol. By default
    /// only connected instances are returned; passing mustBeConnected as false also includes
    /// disconnected rows. There is no cluster-resolution flag here, unlike the lookup by adapter id
    /// alone.
    /// </summary>
    IEnumerable<ProtocolInstance> GetProtocolInstancesByProtocolIdAndProtocolAdapterId(int protocolId, int protocolAdapterId, bool mustBeConnected = true);

    /// <summary>
    /// Returns one page of instance views for a protocol across all adapters. Paging, sorting and
    /// filtering come from the given ItemsQuery.
    /// </summary>
    PaginatedItems<ProtocolInstanceView> QueryProtocolInstancesByProtocolId(int protocolId, ItemsQuery query);

    /// <summary>
    /// Same paging as the query by protocol id, but keyed by adapter id, so a cluster page and a
    /// member page can be built from one query shape.
    /// </summary>
    PaginatedItems<ProtocolInstanceView> QueryProtocolInstancesByProtocolAdapterId(int paId, ItemsQuery query);

    /// <summary>
    /// Keys and values are both strings, and each value set holds addresses without duplicates.
    /// Because the result is a dictionary, an adapter with nothing unreachable can be returned as
    /// an empty map.
    /// </summary>
    Task<IDictionary<string, HashSet<string>>> GetUnreachableInstanceAddressesByPaIdAsync(int paId);

    /// <summary>
    /// Adds a protocol to a protocol adapter.
    /// </summary>
    Task AddProtocolToProtocolAdapter(ApplicationDbContext context, int protocolId, int protocolAdapterId, bool isInitialized);

    /// <summary>
    /// Updates isInitialized status of given protocol and protocol adapter.
    /// </summary>
    Task UpdateProtocolInitializedStateOfProtocolAdapterAsync(ApplicationDbContext context, int protocolAdapterId, int protocolId, bool isInitialized, InitializeProtocolSuccessResponse? initializeSuccessDetails = null);

    /// <summary>
    /// Gets current status of given protocol and protocol adapter. 
    /// </summary>
    bool GetProtocolInitializedStateOfProtocolAdapter(int protocolId, int protocolAdapterId);

    /// <summary>
    /// Begins the initialization process for a protocol adapter.
    /// </summary>
    void BeginProtocolInitialization(ProtocolAdapterInitializationStatus paInitInfo);

    /// <summary>
    /// Gets the current initialization status (progress) for a protocol adapter.
    /// </summary>
    ProtocolAdapterInitializationStatus GetProtocolAdapterProtocolInitializeStatus(int protocolAdapterId);

    /// <summary>
    /// Gets all protocols.
    /// </summary>
    IEnumerable<ProtocolDefinition> GetProtocols();

    /// <summary>
    /// Gets list of protocols by protocol adapter info.
    /// </summary>
    IEnumerable<ProtocolDefinition> GetProtocolsByProtocolAdapterId(int protocolAdapterId);

    /// <summary>
    /// Gets Protocol info view by id.
    /// </summary>
    ProtocolDefinition? GetProtocolById(int? protocolId);

    /// <summary>
    /// Gets Protocol info view by internal id.
    /// </summary>
    ProtocolDefinition? GetProtocolByInternalId(string protocolInternalId);

    /// <summary>
    /// Gets list of protocols that don't belong to given protocol adapter id.
    /// </summary>
    IEnumerable<ProtocolDefinition> GetProtocolsNotAssociated(int protocolAdapterId);

    /// <summary>
    /// Gets protocol info view for given protocol adapter and protocol instance pair.
    /// </summary>
    /// <param name="protocolAdapterId">Protocol adapter id.</param>
    /// <param name="protocolInstanceId">Protocol instance id.</param>
    ProtocolDefinition? GetProtocolByPaIdAndProtocolInstanceId(int protocolAdapterId, int protocolInstanceId);

    /// <summary>
    /// Gets device supported protocol names based on device type .
    /// </summary>
    /// <param name="deviceProtocol"></param>
    List<string> GetSupportedProtocolNamesForDevice(DeviceType deviceType, ProtocolDefinition deviceProtocol);

    /// <summary>
    /// Get the role of protocol adapter, in case of standalone PA, will return Undefined
    /// </summary>
    bool TryGetProtocolAdapterRole(string protocolAdapterInternalId, out ClusterPaRole paRole);

    /// <summary>
    /// Determines the status of protocol
    /// </summary>
    ProtocolStatus DetermineProtocolAdapterStatus(int? protocolId, ProtocolAdapter pa);

    /// <summary>
    /// Determines the status of protocol adapter by considering its protocols status
    /// </summary>
    ProtocolStatus DetermineProtocolAdapterStatus(ProtocolAdapter pa);

    /// <summary>
    /// Updates the cluster weight for protocol adapter member.
    /// </summary>
    void UpdateProtocolAdapterClusterWeight(int protocolAdapterId, double clusterPaWeight);

    /// <summary>
    /// Sets or clears the webhook receiver address of an adapter; null is accepted. Like the
    /// cluster weight update, this method is synchronous and takes no database context, so it does
    /// not join a caller's transaction.
    /// </summary>
    void UpdateProtocolAdapterWebhookReceiverAddress(int protocolAdapterId, string? webhookReceiverAddress);

    /// <summary>
    /// Try to connect protocol adapter.
    /// </summary>
    Task<(ProtocolAdapter protocolAdapter, bool isNewConnection)> TryConnectProtocolAdapterAsync(ApplicationDbContext context, string internalId, string address, string version, ComponentType componentType);

    /// <summary>
    /// Gets ActionForms for protocol adapter actions enumeration.
    /// </summary>
    IEnumerable<ActionFormView> GetProtocolActionForms(IEnumerable<ProtocolDefinitions.Models.Actions.Action> actions);

    /// <summary>
    /// Gets all actions at protocol adapter level
    /// </summary>
    IEnumerable<ActionFormView> GetAllProtocolAdapterLevelActions(bool includeActionsNotRunnableFromUi = false);

    /// <summary>
    /// Gets the update status for a protocol adapter
    /// </summary>
    ProtocolAdapterUpdateStatus GetUpdateStatus(int protocolAdapterId, string version);
}
