using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.TransactionEngine.Communication;
namespace Dratavo.IoT.ManagementServer.Services.ProtocolAdapters;

/// <summary>
/// A service to manage cluster status information of a heterogeneous PA cluster.
/// Ensures that protocol adapter connections are aligned with the reachability of registered API instances.
/// Provides functionality to initialize / update the cluster status, dereference from old cluster status.
/// </summary>
public interface IProtocolAdapterClusterStatusService
{
    /// <summary>
    /// Updates the ClusterState of a PA. The update happens only if one of the following holds:
    ///  1. Ping message is processed and the new cluster state is the same as the last one
    ///     (update of cluster state LastUpdated needs to be performed to prevent restroking of health monitor).
    ///  2. count(protocolMembersOfCluster) &gt;= clusterState.GetAllMemberIds().Length.
    ///     If the size is less, then by this point we have updated the members of the cluster so that they may include missing PAs.
    ///  3. This is the update when PA connects.
    ///  4. This if the update to remove the stale reference of cluster PA.
    /// </summary>
    /// <param name="protocolAdapter">PA to update.</param>
    /// <param name="newClusterState">Cluster state to set.</param>
    Task UpdateProtocolAdapterClusterStatusAsync(ProtocolAdapter protocolAdapter, ProtocolAdapterClusterState newClusterState);

    /// <summary>
    /// Updates the ClusterState of a PA, if the given PA is a Cluster.
    /// </summary>
    /// <param name="protocolAdapterId">ID of PA to update.</param>
    /// <param name="clusterState">Cluster state to set.</param>
    Task UpdateProtocolAdapterClusterStatusAsync(int protocolAdapterId, ProtocolAdapterClusterState clusterState);

    /// <summary>
    /// Update the cluster status for cluster and all its members when the cluster registers the API.
    /// </summary>
    /// <param name="clusterProtocolAdapterId">The ID of the universal (cluster) protocol adapter.</param>
    /// <param name="isAtLeastOneSuccess">Indicates there is at least one success for API instantiation.</param>
    /// <param name="clusterResponseMetadata">Cluster response metadata.</param>
    /// <param name="paComponentType">The component type for PA</param>
    Task UpdateClusterMemberStatusesAfterApiRegistrationAsync(int clusterProtocolAdapterId, bool isAtLeastOneSuccess, ActionResponseClusterMetadata clusterResponseMetadata, ComponentType paComponentType);

    /// <summary>
    /// Updates the cluster status for PA when the API reconnection happens.
    /// </summary>
    /// <param name="clusterMember">PA in a Cluster whose state we want to update.</param>
    /// <param name="protocolId">Protocol ID for which we are updating the PA status</param>
    Task UpdateClusterMemberAfterApiInstanceReconnectionAsync(ProtocolAdapter clusterMember, int protocolId);

    /// <summary>
    /// Updates the cluster status for each PA when the API disconnects, based on the API Id in the websocket.
    /// </summary>
    /// <param name="clusterMember">PA in a Cluster whose state we want to update.</param>
    /// <param name="protocolId">Protocol ID for which we are updating the PA status</param>
    Task UpdateClusterMemberAfterApiInstanceDisconnectsAsync(ProtocolAdapter clusterMember, int protocolId);

    /// <summary>
    /// Updates the cluster status when PA is disconnected or deleted.
    /// </summary>
    /// <param name="protocolInstance">Disconnected or deleted API instance.</param>
    /// <param name="protocolAdapter">Disconnected or deleted PA</param>
    Task UpdateClusterStateOnProtocolInstanceDisconnectionOrDeletionAsync(ProtocolInstance protocolInstance, ProtocolAdapter protocolAdapter);
}
