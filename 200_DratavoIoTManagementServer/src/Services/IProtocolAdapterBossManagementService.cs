using System.Threading.Tasks;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.Services;

/// <summary>
/// Provides methods for managing protocol adapter states and boss selection
/// </summary>
public interface IProtocolAdapterBossManagementService
{
    /// <summary>
    /// Removes the specified protocol adapters and performs cleanup operations.
    /// </summary>
    /// <param name="protocolAdapterIdsToRemove">A collection of protocol adapter IDs to remove.</param>
    void RemoveProtocolAdapters(IEnumerable<int> protocolAdapterIdsToRemove);

    /// <summary>
    /// Processes the response from a cluster role change request.
    /// </summary>
    /// <param name="protocolAdapter">The protocol adapter that requested the role change.</param>
    /// <param name="success">Whether the role change was successful.</param>
    /// <param name="requestId">The request ID that was assigned to the transaction for this role change attempt</param>
    Task ProcessClusterRoleChangeResponseAsync(ProtocolAdapter protocolAdapter, bool success, uint requestId);

    /// <summary>
    /// Updates the boss protocol adapter status for the specified Mqtt cluster.
    /// </summary>
    /// <param name="protocolAdapterClusterMember">The protocol adapter for which to update the boss status.</param>
    /// <param name="clusterMemberState">The new state of the protocol adapter.</param>
    Task CheckAndUpdateMqttClusterBossPaStatusesAsync(ProtocolAdapter protocolAdapterClusterMember, ProtocolAdapterClusterState clusterMemberState);
}
