using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Contract for choosing and tracking the boss adapter of each MQTT cluster.
/// </summary>
public interface IProtocolAdapterBossManagementService
{
    /// <summary>
    /// Remove the types specific keys in the dictionary tracking the current mqtt cluster boss to any of the given protocol adapters.
    /// </summary>
    /// <param name="protocolAdapterIdsToRemove">All protocol adapter id to remove.</param>
    void RemoveProtocolAdapters(IEnumerable<int> protocolAdapterIdsToRemove);

    /// <summary>
    /// Process a Boss Role change response from the protocol adapter.
    /// </summary>
    Task ProcessClusterRoleChangeResponseAsync(ProtocolAdapter protocolAdapter, bool success, uint requestId);

    /// <summary>
    /// This will start a job, or put the call in the buffer for processing, when the cluster member is boss capable and the state is not disabled.
    /// The call will also handle any cluster state or member role changes that triggered the refresh operations.
    /// </summary>
    /// <param name="protocolAdapterClusterMember">Protocol Adapter changed cluster state</param>
    /// <param name="clusterMemberState">State of cluster member protocol adapter</param>
    Task CheckAndUpdateMqttClusterBossPaStatusesAsync(ProtocolAdapter protocolAdapterClusterMember, ProtocolAdapterClusterState clusterMemberState);
}
