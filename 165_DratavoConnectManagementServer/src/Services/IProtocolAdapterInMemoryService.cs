using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.Common;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Contract for the in-memory cache of protocol adapters, protocol instances, protocol definitions
/// and cluster roles, read in place of the database.
/// </summary>
public interface IProtocolAdapterInMemoryService
{
    /// <summary>
    /// Loads/Re-Loads all the in-memory cached data.
    /// </summary>
    /// <param name="context">Database context.</param>
    void Reload(ApplicationDbContext context);
    
    #region ProtocolAdapter
    
    /// <summary>
    /// Sets the protocol adapter cluster state in the boss mqtt cluster protocol adapter connection status
    /// </summary>
    /// <param name="clusterProtocolAdapterId">the cluster pa id the member pertains to</param>
    /// <param name="newState">the new cluster state for the member</param>
    /// <param name="previousState">the previous MQTT-boss cluster state</param>
    /// <returns>whether the value really changed or stayed the same</returns>
    bool UpdateClusterConnectionStatus(int? clusterProtocolAdapterId, out bool newState, out bool previousState);

    /// <summary>
    /// Checks if a protocol adapter is a cluster member.
    /// </summary>
    /// <param name="protocolAdapter">the protocol adapter to check</param>
    /// <returns>Whether the protocol adapter is part of a Cluster (LB-ready or not).</returns>
    bool IsClusterMember(ProtocolAdapter protocolAdapter);

    /// <summary>
    /// Update protocol adapter name in the cache only, use this when need to update protocol adapter name without triggering the
    /// event to the clients.
    /// </summary>
    /// <param name="protocolAdapterId">Protocol Adapter id.</param>
    /// <param name="name">Protocol Adapter name.</param>
    void UpdateProtocolAdapterName(int protocolAdapterId, string name);

    /// <summary>
    /// Insert or update protocol adapters in the cache.
    /// </summary>
    /// <param name="protocolAdapter">Protocol Adapters to upsert in cache.</param>
    void UpsertProtocolAdapters(params ProtocolAdapter[] protocolAdapter);

    /// <summary>
    /// Delete protocol adapters from cache.
    /// </summary>
    /// <param name="protocolAdapterIds">Protocol Adapter ids to be removed from cache.</param>
    void DeleteProtocolAdapters(params int[] protocolAdapterIds);

    /// <summary>
    /// Get protocol adapter by id.
    /// </summary>
    /// <param name="protocolAdapterId">Protocol adapter id.</param>
    /// <returns>The matched protocol adapter.</returns>
    ProtocolAdapter? GetProtocolAdapterById(int protocolAdapterId);

    /// <summary>
    /// Get protocol adapters by id.
    /// </summary>
    /// <param name="protocolAdapterIds">Protocol adapter ids.</param>
    /// <returns>The matched protocol adapters.</returns>
    IEnumerable<ProtocolAdapter> GetProtocolAdaptersByIds(IEnumerable<int> protocolAdapterIds);

    /// <summary>
    /// Get protocol adapters by protocol id, which also match the internal 
    /// id saved in cache manager. Returns an empty enumeration if nothing matched.
    /// </summary>
    /// <param name="protocolId">Protocol id.</param>
    /// <param name="initialized">
    ///     The 'initialized' item state to use to filter List of protocol adapters returned.
    ///     Default is true (only initialized). Set to null to get both initialized and uninitialized
    ///     items (no filtering based on initialized state).
    /// </param>
    /// <returns>The matched protocol adapter list</returns>
    IEnumerable<ProtocolAdapter> GetProtocolAdaptersByProtocolId(int protocolId, bool? initialized = true);

    /// <summary>
    /// Get protocol adapter by the protocol instance Id.
    /// </summary>
    /// <param name="protocolInstanceId">The protocol instance Id.</param>
    /// <returns>The protocol adapter or null if not found.</returns>
    ProtocolAdapter? GetProtocolAdapterByProtocolInstanceId(int protocolInstanceId);
    
    /// <summary>
    /// Get protocol adapter by its internal id.
    /// </summary>
    /// <param name="protocolAdapterInternalId">The internal id of the protocol adapter.</param>
    /// <returns>The matched protocol adapter; or null if unmatched.</returns>
    ProtocolAdapter? GetProtocolAdapterByInternalId(string protocolAdapterInternalId);

    /// <summary>
    /// Get all protocol adapters in cache.
    /// </summary>
    /// <returns>All protocol adapters in cache.</returns>
    IEnumerable<ProtocolAdapter> GetAllProtocolAdapters();
    
    /// <summary>
    /// Update the received Cluster State value into the ProtocolAdapter cache.
    /// </summary>
    /// <param name="protocolAdapterId">Protocol Adapter Id of the cluster member.</param>
    /// <param name="newState">Cluster State to save in memory.</param>
    void UpdateProtocolAdapterClusterState(int protocolAdapterId, ProtocolAdapterClusterState newState);
    
    /// <summary>
    /// Get protocol instances by protocol adapter id.
    /// </summary>
    /// <param name="protocolAdapterId">The protocol adapter Id.</param>
    /// <returns>The protocol instances list which enumerates the members</returns>
    IEnumerable<ProtocolInstance> GetProtocolInstancesByProtocolAdapterId(int protocolAdapterId, bool mustBeConnected = true);
    
    /// <summary>
    /// Get protocol instances by protocol instance Id and protocol adapter instance Id.
    /// </summary>
    /// <param name="protocolId">The protocol Id.</param>
    /// <param name="protocolAdapterId">The protocol adapter Id.</param>
    /// <returns>The protocol instance list which matches the parameters.</returns>
    IEnumerable<ProtocolInstance> GetProtocolInstancesByProtocolIdAndProtocolAdapterId(int protocolId, int protocolAdapterId, bool mustBeConnected = true);

    /// <summary>
    /// Get protocol instances by protocol instance Id and protocol adapter Id from cache.
    /// </summary>
    /// <param name="protocolId">Protocol id.</param>
    /// <param name="query">Query condition.</param>
    /// <returns>Objects which match the query.</returns>
    PaginatedItems<ProtocolInstance> QueryProtocolInstancesByProtocolId(int protocolId, ItemsQuery query);

    /// <summary>
    /// Get protocol instances by protocol adapter Id from cache.
    /// </summary>
    /// <param name="paId">Protocol Adapter id.</param>
    /// <param name="query">Query condition.</param>
    /// <returns>Objects which match the query.</returns>
    PaginatedItems<ProtocolInstance> QueryProtocolInstancesByProtocolAdapterId(int paId, ItemsQuery query);

    /// <summary>
    /// Get protocol instance by protocol instance Id from cache.
    /// </summary>
    /// <param name="protocolInstanceId">The protocol instance Id.</param>
    /// <returns>The protocol instance object.</returns>
    ProtocolInstance? GetProtocolInstanceById(int protocolInstanceId);

    /// <summary>
    /// Get protocol instances by protocol instance Ids from cache.
    /// </summary>
    /// <param name="protocolInstanceIds">The protocol instance Id.</param>
    /// <returns>The protocol instance list.</returns>
    IEnumerable<ProtocolInstance> GetProtocolInstancesByIds(IEnumerable<int> protocolInstanceIds);

    /// <summary>
    /// Get protocol instance by all its internal identifiers.
    /// </summary>
    /// <param name="protocolInternalId">Protocol internal id.</param>
    /// <param name="protocolAdapterInternalId">Protocol adapter internal id.</param>
    /// <param name="address">Protocol level address.</param>
    /// <param name="mustBeConnected">
    /// Optional (Default null): allow to narrow down the search to only protocol item which are connected, thus when connected technology is to be used
    /// to save array memory allocation cost.
    /// </param>
    /// <returns>The protocol instance (connection info).</returns>
    ProtocolInstance? GetProtocolInstanceByAllInternalInfo(
        string protocolInternalId, 
        string protocolAdapterInternalId, 
        string address,
        bool? mustBeConnected = null);

    /// <summary>
    /// Update protocol instance name in the cache only, which doesn't trigger the event to the clients.
    /// </summary>
    /// <param name="protocolInstanceId">Protocol instance id.</param>
    /// <param name="name">Protocol instance name.</param>
    void UpdateProtocolInstanceName(int protocolInstanceId, string name);

    /// <summary>
    /// Delete a protocol instance from cache.
    /// </summary>
    /// <param name="protocolInstanceId">Protocol instance id to be removed from cache.</param>
    void DeleteProtocolInstance(int protocolInstanceId);

    /// <summary>
    /// Insert or update protocol instances in cache.
    /// </summary>
    /// <param name="protocolInstances">Protocol instances to upsert in cache.</param>
    void UpsertProtocolInstances(params ProtocolInstance[] protocolInstances);
        
    /// <summary>
    /// Insert or update protocol instances in cache.
    /// </summary>
    /// <param name="protocolInstances">Protocol instances to upsert in cache.</param>
    void UpsertProtocolInstances(IList<ProtocolInstance> protocolInstances);
    
    /// <summary>
    /// Set protocol instance connection status.
    /// </summary>
    /// <param name="protocolInstanceId">The protocol instance Id to save connection status.</param>
    /// <param name="isConnected">The connection status to save (true: connected, false: disconnected).</param>
    /// <exception cref="InvalidOperationException">Thrown when given protocol instance doesn't found in cache.</exception>
    void SetProtocolInstanceIsConnected(int protocolInstanceId, bool isConnected);
    
    /// <summary>
    /// Insert or update protocol to protocol adapter record in cache.
    /// </summary>
    /// <param name="protocolToProtocolAdapters">Data to upsert.</param>
    void UpsertProtocolToProtocolAdapter(params ProtocolToProtocolAdapter[] protocolToProtocolAdapters);
        
    /// <summary>
    /// Get protocol record by protocol id.
    /// </summary>
    /// <param name="protocolId">The protocol id to search.</param>
    /// <returns>The matched record.</returns>
    IEnumerable<ProtocolToProtocolAdapter> GetProtocolToProtocolAdapterByProtocolId(int protocolId);

    /// <summary>
    /// Get protocol to protocol adapter records by protocol adapter id.
    /// </summary>
    /// <param name="protocolId">The protocol id to search.</param>
    /// <returns>the matched records.</returns>
    IEnumerable<ProtocolToProtocolAdapter> GetProtocolToProtocolAdaptersByProtocolAdapterId(int protocolId);

    /// <summary>
    /// Get protocol to protocol adapter record by protocol adapter id and protocol id.
    /// </summary>
    /// <param name="protocolAdapterId">The protocol adapter id to search.</param>
    /// <param name="protocolId">The protocol id to search.</param>
    /// <returns>The matched record.</returns>
    ProtocolToProtocolAdapter? GetProtocolToProtocolAdapterByPaIdAndProtocolId(int protocolAdapterId, int protocolId);

    /// <summary>
    /// Get protocol to protocol adapter record by the proto_to_proto_adap id.
    /// Throw information exception if record not found in cache.
    /// </summary>
    /// <param name="protocolToProtocolAdapterId">The proto_to_proto_adap id to search.</param>
    /// <returns>The matched protocol_to_protocol_adapter record.</returns>
    ProtocolToProtocolAdapter GetProtocolToProtocolAdapterById(int protocolToProtocolAdapterId);

    /// <summary>
    /// Update protocol to protocol record initialized state.
    /// </summary>
    /// <param name="protocolAdapterId">The protocol adapter id to identify the record.</param>
    /// <param name="protocolId">The protocol id to identify the record.</param>
    /// <param name="isInitialized">The new initialized state of the record.</param>
    void UpdateProtocolToProtocolAdapterInitializedState(int protocolAdapterId, int protocolId, bool isInitialized);
    
    #region Protocol Initialization

    /// <summary>
    /// Upserts in memory protocol initialization status and type mapping
    /// </summary>
    /// <param name="paInitInfo">protocol initialization data</param>
    void BeginProtocolAdapterProtocolInitialization(ProtocolAdapterInitializationStatus paInitInfo);

    /// <summary>
    /// Returns protocol adapter initialization status.
    /// If given protocol adapter is not initializing, returns null.
    /// </summary>
    /// <param name="protocolAdapterId">the protocol adapter id to get initialization information</param>
    /// <returns>PA initialization information</returns>
    /// <exception cref="InformationException">thrown either if a PA isn't initializing or a PA didn't begin initialization already</exception>
    ProtocolAdapterInitializationStatus GetProtocolAdapterProtocolInitializeStatus(int protocolAdapterId);

    /// <summary>
    /// Updates protocol initialization status of a protocol adapter for a specific protocol
    /// </summary>
    /// <param name="protocolAdapterId">the protocol adapter id for which the protocol is initialized</param>
    /// <param name="protocolId">the protocol id which got initialized</param>
    /// <param name="status">the current protocol initialization status</param>
    /// <returns>Protocol Adapter's total protocol initialization status</returns>
    ProtocolAdapterInitializationStatus UpdateProtocolAdapterProtocolInitializeStatus(int protocolAdapterId, int protocolId, ProtocolAdapterProtocolInitializationStatus status);

    /// <summary>
    /// Cleans protocol initialization status and mapping from in memory cache
    /// </summary>
    /// <param name="protocolAdapterId">the protocol adapter id to clean information for</param>
    void CleanProtocolAdapterProtocolInitializeStatus(int protocolAdapterId);

    /// <summary>
    /// Gets protocol initialization status for the protocol adapters provided
    /// </summary>
    /// <param name="protocolAdapterIds">single bulk request to get the initialization status for multiple protocol adapters</param>
    /// <returns>Dictionary of protocol adapter id to initialization status</returns>
    Dictionary<int, ProtocolAdapterInitializationStatus> GetClusterMemberProtocolAdapterProtocolInitializedStates(IEnumerable<int> protocolAdapterIds);
    
    #endregion

    #endregion

    #region Cluster Members
    
    /// <summary>
    /// Get protocol adapter's members, which are the protocol adapter items set as part of this clustered protocol adapter.
    /// </summary>
    /// <param name="clusterProtocolAdapterId">The virtual cluster pa id.</param>
    IEnumerable<ProtocolAdapter> GetClusterMembers(int clusterProtocolAdapterId);

    /// <summary>
    /// Get protocol adapter's members, which are the protocol adapter items set as part of this clustered protocol adapter.
    /// </summary>
    /// <param name="clusterProtocolAdapterInternalId">The virtual cluster pa internal cluster id.</param>
    IEnumerable<ProtocolAdapter> GetClusterMembers(string clusterProtocolAdapterInternalId);

    #endregion
    
    #region ProtocolDefinition
    /// <summary>
    /// Gets all protocol definitions in cache.
    /// </summary>
    /// <returns>List of protocol definitions in the cache</returns>
    IEnumerable<ProtocolDefinition> GetProtocols();
    /// <summary>
    /// Gets protocol definitions related to protocol adapter in cache.
    /// </summary>
    /// <param name="protocolAdapterId">Protocol adapter id in the database.</param>
    IEnumerable<ProtocolDefinition> GetProtocolDefinitionsByProtocolAdapterId(int protocolAdapterId);
    /// <summary>
    /// Get protocol definitions by their ids.
    /// </summary>
    /// <param name="protocolIds">Id list to search.</param>
    /// <returns>The protocol definition list which matches the input.</returns>
    IEnumerable<ProtocolDefinition> GetProtocolDefinitionsByIds(IEnumerable<int> protocolIds);
    /// <summary>
    /// Gets protocol definition from cache by its id.
    /// </summary>
    /// <param name="protocolDefinitionId">The id of the protocol definition (in the DB/Cache).</param>
    /// <returns>The matched protocol definition, or null if unmatched.</returns>
    ProtocolDefinition? GetProtocolDefinitionById(int protocolDefinitionId);

    /// <summary>
    /// Gets protocol definition from cache by its internal id.
    /// </summary>
    /// <param name="protocolDefinitionInternalId">The internal id of the protocol definition.</param>
    /// <returns>The matched protocol definition or null if unmatched.</returns>
    ProtocolDefinition? GetProtocolDefinitionByInternalId(string protocolDefinitionInternalId);

    /// <summary>
    /// Gets protocol definitions that are not associated with the given protocol adapter.
    /// </summary>
    /// <param name="protocolAdapterId">The protocol adapter id to filter out the protocol list.</param>
    /// <returns>The protocol list which are not in the given protocol adapter.</returns>
    IEnumerable<ProtocolDefinition> GetProtocolsNotAssociated(int protocolAdapterId);
    /// <summary>
    /// Gets protocol definition from cache for specific protocol adapter.
    /// </summary>
    /// <param name="protocolAdapterId">Protocol adapter id in the database.</param>
    /// <param name="protocolInstanceId">The protocol instance id in the database</param>
    ProtocolDefinition? GetProtocolDefinitionByProtocolInstanceIdAndPaId(int protocolAdapterId, int protocolInstanceId);
    #endregion

    #region ProtocolAdapter Cluster Info
        
    /// <summary>
    /// Get the cluster role info for the given set of cluster members from in memory cache.
    /// </summary>
    /// <param name="clusterMembers">Set of protocol adapter cluster members to get the role for.</param>
    /// <returns>List of ProtocolAdapterClusterRoleInfo for all cluster members from in-memory cache</returns>
    public IList<ProtocolAdapterClusterRoleInfo> GetProtocolAdapterClusterRoleInfoForCluster(IEnumerable<ProtocolAdapter> clusterMembers);

    /// <summary>
    /// Get the cluster role info for the given physical protocol adapter based on its member presence in cluster as per in-memory cache.
    /// </summary>
    /// <param name="physicalProtocolAdapterId">PA id to find the role for.</param>
    /// <returns>Cluster role and PA info.</returns>
    public ProtocolAdapterClusterRoleInfo GetProtocolAdapterClusterRoleInfo(int physicalProtocolAdapterId);
    
    /// <summary>
    /// Try to get the cluster boss PA id from in memory cache.
    /// </summary>
    bool TryGetMqttClusterProtocolAdapterBoss(int clusterProtocolAdapterId, out int bossPhysicalProtocolAdapterId);
    
    /// <summary>
    /// Updates memory with the new role information as provided.
    /// </summary>
    /// <param name="physicalProtocolAdapterId">Protocol adapter to update the role for.</param>
    /// <param name="newRole">The new cluster role</param>
    void UpdateMqttProtocolAdapterClusterRole(int physicalProtocolAdapterId, ClusterPaRole newRole);

    /// <summary>
    /// Updates last promotion attempt time with the time provided
    /// </summary>
    void UpdateClusterProtocolAdapterLastPromotionAttempt(int physicalProtocolAdapterId, DateTimeOffset lastPromotionAttempt);

    /// <summary>
    /// Add or update the cluster PA to boss PA pair.
    /// </summary>
    void UpsertMqttClusterProtocolAdapterBoss(int clusterProtocolAdapterId, int newBossProtocolAdapterId);
        
    /// <summary>
    /// Removes the cluster PA entry from the cache.
    /// </summary>
    void RemoveMqttClusterProtocolAdapterBoss(int clusterProtocolAdapterId);
    
    /// <summary>
    /// Updates the protocol adapter's cluster weight in cache.
    /// </summary>
    /// <param name="protocolAdapterId">protocol adapter ID</param>
    /// <param name="clusterPaWeight">protocol adapter's new cluster weight</param>
    void UpdateProtocolAdapterClusterWeight(int protocolAdapterId, double clusterPaWeight);
    
    /// <summary>
    /// Updates the protocol adapter's webhook receiver address in cache.
    /// </summary>
    /// <param name="protocolAdapterId">protocol adapter ID</param>
    /// <param name="webhookReceiverAddress">protocol adapter's webhook receiver address</param>
    void UpdateProtocolAdapterWebhookReceiverAddress(int protocolAdapterId, string webhookReceiverAddress);

    /// <summary>
    /// Updates the protocol adapter's cluster status to disconnected in cache.
    /// </summary>
    /// <param name="protocolAdapterId">daprotocol adapter ID</param>
    void SetProtocolAdapterStatusDisconnected(int protocolAdapterId);

    /// <summary>
    /// Updates the protocol adapter's version in cache.
    /// </summary>
    /// <param name="protocolAdapterId">protocol adapter ID</param>
    /// <param name="version">protocol adapter's version</param>
    void UpdateProtocolAdapterVersion(int protocolAdapterId, string version);
    
    #endregion
}
