using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.ManagementServer.Services;

/// <summary>
/// In-memory view of adapters, instances, protocols and cluster state, filled by Reload from the
/// database.
/// </summary>
public interface IProtocolAdapterInMemoryService
{
    /// <summary>
    /// Reloads the data from the store
    /// </summary>
    /// <param name="context">Database context</param>
    void Reload(ApplicationDbContext context);
    /// <summary>
    /// Returns whether the connection status changed and gives both the new and previous values;
    /// the cluster id may be null.
    /// </summary>
    bool UpdateClusterConnectionStatus(int? clusterProtocolAdapterId, out bool newState, out bool previousState);
    /// <summary>
    /// Tells whether the adapter belongs to a cluster.
    /// </summary>
    bool IsClusterMember(ProtocolAdapter protocolAdapter);
    
    /// <summary>
    /// Updates the protocol adapter name
    /// </summary>
    /// <param name="protocolAdapterId">The protocol adapter id</param>
    /// <param name="name">New name to set</param>
    /// <exception cref="ArgumentException">When protocol instance not found</exception>
    void UpdateProtocolAdapterName(int protocolAdapterId, string name);
    
    /// <summary>
    /// Updates or Inserts protocol adapters depending on if they are already saved
    /// </summary>
    /// <param name="protocolAdapter">Protocol adapters to save</param>
    void UpsertProtocolAdapters(params ProtocolAdapter[] protocolAdapter);

    /// <summary>
    /// Delete protocol adapters
    /// </summary>
    /// <param name="protocolAdapterIds">Protocol adapter ids to delete</param>
    void DeleteProtocolAdapters(params int[] protocolAdapterIds);
    /// <summary>
    /// Look-ups by database id, internal id or protocol instance.
    /// </summary>
    ProtocolAdapter GetProtocolAdapterById(int protocolAdapterId);
    IEnumerable<ProtocolAdapter> GetProtocolAdaptersByIds(IEnumerable<int> protocolAdapterIds);
    /// <summary>
    /// By default returns only initialized adapters; pass null to get all of them.
    /// </summary>
    IEnumerable<ProtocolAdapter> GetProtocolAdaptersByProtocolId(int protocolId, bool? initialized = true);
    ProtocolAdapter GetProtocolAdapterByProtocolInstanceId(int protocolInstanceId);
    ProtocolAdapter GetProtocolAdapterByInternalId(string protocolAdapterInternalId);
    /// <summary>
    /// Returns every adapter held in memory.
    /// </summary>
    IEnumerable<ProtocolAdapter> GetAllProtocolAdapters();
    /// <summary>
    /// Changes only the in-memory cluster state of one adapter.
    /// </summary>
    void UpdateProtocolAdapterClusterState(int protocolAdapterId, ProtocolAdapterClusterState newState);

    #region Protocol Instance methods
    /// <summary>
    /// Returns the protocol instances of a specific protocol adapter
    /// </summary>
    /// <param name="paId">The id of the protocol adapter</param>
    /// <returns>Collection of protocol instances of a specific protocol adapter</returns>
    IEnumerable<ProtocolInstance> GetProtocolInstancesByProtocolAdapterId(int protocolAdapterId, bool mustBeConnected = true);
    
    /// <summary>
    /// By default returns only connected instances.
    /// </summary>
    IEnumerable<ProtocolInstance> GetProtocolInstancesByProtocolIdAndProtocolAdapterId(int protocolId, int protocolAdapterId, bool mustBeConnected = true);

    /// <summary>
    /// Queries the protocol instances of a specific protocol adapter
    /// The result will be ordered by ProtocolInstance dateTime, if the conversion fails iy will be ordered by Id
    /// </summary>
    /// <param name="paId">The id of the protocol adapter</param>
    /// <param name="query">The query for which the protocol instances should be filtered<</param>
    /// <returns>Collection of protocol instances of a specific protocol adapter for the specific query</returns>
    PaginatedItems<ProtocolInstance> QueryProtocolInstancesByProtocolId(int protocolId, ItemsQuery query);
    
    /// <summary>
    /// Queries the protocol instances of a specific protocol adapter
    /// The result will be ordered by ProtocolInstance dateTime, if the conversion fails iy will be ordered by Id
    /// </summary>
    /// <param name="paId">The id of the protocol adapter</param>
    /// <param name="query">The query for which the protocol instances should be filtered<</param>
    /// <returns>Collection of protocol instances of a specific protocol adapter for the specific query</returns>
    PaginatedItems<ProtocolInstance> QueryProtocolInstancesByProtocolAdapterId(int paId, ItemsQuery query);

    /// <summary>
    /// Returns a protocol instance
    /// </summary>
    /// <param name="protocolInstanceId">The id of the protocol instance</param>
    /// <returns>The protocol instance for the specific id, otherwise null</returns>
    ProtocolInstance GetProtocolInstanceById(int protocolInstanceId);

    /// <summary>
    /// Look-up by a set of instance ids.
    /// </summary>
    IEnumerable<ProtocolInstance> GetProtocolInstancesByIds(IEnumerable<int> protocolInstanceIds);

    /// <summary>
    /// By default matches instances whether or not they are connected.
    /// </summary>
    ProtocolInstance GetProtocolInstanceByAllInternalInfo(string protocolInternalId, string protocolAdapterInternalId, string address, bool mustBeConnected = false);

    /// <summary>
    /// Update a protocol instance name
    /// </summary>
    /// <param name="protocolInstanceId">ProcotolInstance identifier</param>
    /// <param name="name">new name</param>
    /// <exception cref="ArgumentException">When protocol instance not found</exception>
    void UpdateProtocolInstanceName(int protocolInstanceId, string name);

    /// <summary>
    /// Deletes a specific protocol instance
    /// </summary>
    /// <param name="protocolInstanceId">The id of the protocol instance</param>
    void DeleteProtocolInstance(int protocolInstanceId);

    /// <summary>
    /// Updates or Inserts protocol instances depending on if they are already saved
    /// </summary>
    /// <param name="protocolInstances">Protocol adapter to save</param>
    void UpsertProtocolInstances(params ProtocolInstance[] protocolInstances);

    /// <summary>
    /// List overload of the params upsert above.
    /// </summary>
    void UpsertProtocolInstances(IList<ProtocolInstance> protocolInstances);

    /// <summary>
    /// Sets Protocol Instance connected state
    /// </summary>
    /// <param name="protocolInstanceId"></param>
    /// <param name="isConnected"></param>
    void SetProtocolInstanceIsConnected(int protocolInstanceId, bool isConnected);

    #endregion

    #region ProtocolToProtocolAdapters Methods
    /// <summary>
    /// Updates or Inserts ProtocolToProtocolAdapter depending on if they are already saved
    /// </summary>
    /// <param name="protocolToProtocolAdapters">ProtocolToProtocolAdapter to save</param>
    void UpsertProtocolToProtocolAdapter(params ProtocolToProtocolAdapter[] protocolToProtocolAdapters);

    /// <summary>
    /// Return all the ProtocolToProtocolAdapter that use the given Protocol
    /// </summary>
    /// <param name="protocolId">The id of the protocol</param>
    /// <returns>The ProtocolToProtocolAdapter if the were found, otherwise null</returns>
    IEnumerable<ProtocolToProtocolAdapter> GetProtocolToProtocolAdapterByProtocolId(int protocolId);

    /// <summary>
    /// Return all the ProtocolToProtocolAdapter that which are configured on a specific protocol adapter
    /// </summary>
    /// <param name="protocolAdapterId">The protocol adapter id</param>
    /// <returns>A maybe empty collection of ProtocolToProtocolAdapter</returns>
    IEnumerable<ProtocolToProtocolAdapter> GetProtocolToProtocolAdaptersByProtocolAdapterId(int protocolId);

    /// <summary>
    /// Returns the ProtocolToProtocolAdapter for the specified protocol adapter and protocol
    /// </summary>
    /// <param name="protocolAdapterId">The id of the Protocol Adapter</param>
    /// <param name="protocolId">The id of the Protocol</param>
    /// <returns>Null or the matching ProtocolToProtocolAdapter</returns>
    ProtocolToProtocolAdapter GetProtocolToProtocolAdapterByPaIdAndProtocolId(int protocolAdapterId, int protocolId);

    /// <summary>
    /// Returns the ProtocolToProtocolAdapter with the specified id
    /// </summary>
    /// <param name="protocolToProtocolAdapterId">The id of the ProtocolToProtocolAdapter</param>
    /// <returns>Null or the ProtocolToProtocolAdapter with the specified id</returns>
    ProtocolToProtocolAdapter GetProtocolToProtocolAdapterById(int protocolToProtocolAdapterId);

    /// <summary>
    /// Updates the initialized state of a ProtocolToProtocolAdapter
    /// </summary>
    /// <param name="protocolAdapterId">The id of the Protocol Adapter</param>
    /// <param name="protocolId">The id of the Protocol</param>
    /// <param name="isInitialized">The initialized state</param>
    void UpdateProtocolToProtocolAdapterInitializedState(int protocolAdapterId, int protocolId, bool isInitialized);
    
    /// <summary>
    /// Starts tracking per-protocol initialization for one adapter.
    /// </summary>
    void BeginProtocolAdapterProtocolInitialization(ProtocolAdapterInitializationStatus paInitInfo);
    /// <summary>
    /// Returns the adapter's current initialization progress.
    /// </summary>
    ProtocolAdapterInitializationStatus GetProtocolAdapterProtocolInitializeStatus(int protocolAdapterId);

    /// <summary>
    /// Records the status of one protocol and returns the updated overall status.
    /// </summary>
    ProtocolAdapterInitializationStatus UpdateProtocolAdapterProtocolInitializeStatus(int protocolAdapterId,
        int protocolId, ProtocolAdapterProtocolInitializationStatus status);
    /// <summary>
    /// Drops the adapter's initialization tracking.
    /// </summary>
    void CleanProtocolAdapterProtocolInitializeStatus(int protocolAdapterId);

    /// <summary>
    /// Returns the initialization status keyed by adapter id.
    /// </summary>
    Dictionary<int, ProtocolAdapterInitializationStatus> GetClusterMemberProtocolAdapterProtocolInitializedStates(
        IEnumerable<int> protocolAdapterIds);

    #endregion

    #region Protocol Methods
    /// <summary>
    /// Members of a cluster, found by the cluster adapter's id.
    /// </summary>
    IEnumerable<ProtocolAdapter> GetClusterMembers(int clusterProtocolAdapterId);
    /// <summary>
    /// Same, by the cluster adapter's internal id.
    /// </summary>
    IEnumerable<ProtocolAdapter> GetClusterMembers(string clusterProtocolAdapterInternalId);
    /// <summary>
    /// Returns all Protocols in the store
    /// </summary>
    /// <returns>All Protocols in the store</returns>
    IEnumerable<ProtocolDefinition> GetProtocols();

    /// <summary>
    /// Returns all Protocols that have a relation with the specified Protocol Adapter
    /// </summary>
    /// <param name="protocolAdapterId">The Protocol Adapter Id</param>
    /// <returns>The Protocols related to the Protocol Adapter</returns>
    IEnumerable<ProtocolDefinition> GetProtocolDefinitionsByProtocolAdapterId(int protocolAdapterId);
    
    /// <summary>
    /// Gets Protocols given their ids
    /// </summary>
    /// <param name="protocolIds">Protocol Ids to search for</param>
    /// <returns>Protocols found</returns>
    IEnumerable<ProtocolDefinition> GetProtocolDefinitionsByIds(IEnumerable<int> protocolIds);

    /// <summary>
    /// Gets a Protocol given its id
    /// </summary>
    /// <param name="protocolDefinitionId">Protocol Id to search for</param>
    /// <returns>Protocol or null if not found</returns>
    ProtocolDefinition GetProtocolDefinitionById(int protocolDefinitionId);

    /// <summary>
    /// Gets a Protocol given its internal id
    /// </summary>
    /// <param name="protocolDefinitionInternalId">Protocol internal Id to search for</param>
    /// <returns>Protocol or null if not found</returns>
    ProtocolDefinition GetProtocolDefinitionByInternalId(string protocolDefinitionInternalId);
    
    /// <summary>
    /// Gets Protocols that are not assigned to a ProtocolAdapter
    /// </summary>
    /// <param name="protocolAdapterId">Protocol Adapter Id</param>
    /// <returns>Protocols</returns>
    IEnumerable<ProtocolDefinition> GetProtocolsNotAssociated(int protocolAdapterId);

    /// <summary>
    /// The adapter id comes first, before the instance id.
    /// </summary>
    ProtocolDefinition GetProtocolDefinitionByProtocolInstanceIdAndPaId(int protocolAdapterId, int protocolInstanceId);

    #endregion

    /// <summary>
    /// Role info for each of the given cluster members.
    /// </summary>
    IList<ProtocolAdapterClusterRoleInfo> GetProtocolAdapterClusterRoleInfoForCluster(
        IEnumerable<ProtocolAdapter> clusterMembers);

    /// <summary>
    /// Takes the id of a physical adapter, not a cluster adapter.
    /// </summary>
    ProtocolAdapterClusterRoleInfo GetProtocolAdapterClusterRoleInfo(int physicalProtocolAdapterId);
    /// <summary>
    /// Returns false when the MQTT cluster has no boss recorded.
    /// </summary>
    bool TryGetMqttClusterProtocolAdapterBoss(int clusterProtocolAdapterId, out int bossPhysicalProtocolAdapterId);
    /// <summary>
    /// Sets the MQTT cluster role of a physical adapter.
    /// </summary>
    void UpdateMqttProtocolAdapterClusterRole(int physicalProtocolAdapterId, ClusterPaRole newRole);

    /// <summary>
    /// Records when the adapter last tried to be promoted.
    /// </summary>
    void UpdateClusterProtocolAdapterLastPromotionAttempt(int physicalProtocolAdapterId,
        DateTimeOffset lastPromotionAttempt);

    /// <summary>
    /// Updates or inserts a Mqtt protocol adapter cluster boss, cluster status and weight.
    /// </summary>
    /// <param name="clusterProtocolAdapterId">The identifier of the cluster protocol adapter.</param>
    /// <param name="newBossProtocolAdapterId">The identifier of the boss protocol adapter within the cluster.</param>
    void UpsertMqttClusterProtocolAdapterBoss(int clusterProtocolAdapterId, int newBossProtocolAdapterId);

    /// <summary>
    /// Clears the recorded boss of the cluster.
    /// </summary>
    void RemoveMqttClusterProtocolAdapterBoss(int clusterProtocolAdapterId);
    
    /// <summary>
    /// Sets the adapter's weight within its cluster.
    /// </summary>
    void UpdateProtocolAdapterClusterWeight(int protocolAdapterId, double clusterPaWeight);

    /// <summary>
    /// Stores the adapter's webhook receiver address.
    /// </summary>
    void UpdateProtocolAdapterWebhookReceiverAddress(int protocolAdapterId, string webhookReceiverAddress);

    /// <summary>
    /// Marks the adapter as disconnected in memory.
    /// </summary>
    void SetProtocolAdapterStatusDisconnected(int protocolAdapterId);
    /// <summary>
    /// Stores the version the adapter reports.
    /// </summary>
    void UpdateProtocolAdapterVersion(int protocolAdapterId, string version);
}
