using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.ManagementServer.Services;

/// <summary>
/// Hooks that bring dependent data in line after protocol adapters, instances, devices or cluster
/// roles change.
/// </summary>
public interface IConsistencyManager
{
    /// <summary>
    /// Performs the necessary steps to make the system consatatnt with deleted protocol adapter.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <param name="transaction">Transaction in bounds whose changes should be made.</param>
    Task OnProtocolAdapterDeletedAsync(ApplicationDbContext dbContext, IDbContextTransactionProxy transaction, ProtocolAdapter deletedProtocolAdapter, ProtocolAdapter clusterProtocolAdapter = null);

    /// <summary>
    /// Performs the necessary steps to make the system consatatnt with provided protocol adapter which is disconnected from this management server.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <param name="protocolAdapters">Protocol adapters needed to be disconnected.</param>
    Task OnProtocolAdapterDisconnectedAsync(ApplicationDbContext dbContext, IReadOnlyList<ProtocolAdapter> protocolAdapters);

    /// <summary>
    /// Performs the necessary steps to make the system consatatnt with provided protocol adapter which is connected to this management server.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <param name="protocolAdapters">Protocol adapters needed to be connected.</param>
    Task OnProtocolAdapterConnectedAsync(ApplicationDbContext dbContext, IReadOnlyList<ProtocolAdapter> protocolAdapters);

    /// <summary>
    /// Performs the necessary steps to make the system consatatnt with and protocol instance that was did because of disappeared protocol adapter and was deleted.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <param name="protocolInstance">Protocol instance which belong protocol adapter that is deleted.</param>
    /// <param name="protocolAdapter">Protocol adapter that supports given protocol instance</param>
    /// <param name="protocol">Protocol definition of given protocol instance</param>
    /// <param name="protocolInstanceIsBeingDeleted">Is the protocol instance getting deleted or disconnected.</param>
    /// <returns>Waitable task.</returns>
    Task OnProtocolInstanceDisconnectedAsync(ApplicationDbContext dbContext, ProtocolInstance protocolInstance, ProtocolAdapter protocolAdapter, ProtocolDefinition protocol, bool protocolInstanceIsBeingDeleted = false);

    /// <summary>
    /// Performs the necessary steps to make the system consatatnt with config for negotiation interval between PA and MS.
    /// </summary>
    /// <param name="intervalInMinutes">Config value of interval in minutes</param>
    void OnSetConnectionPingIntervalConfig(int intervalInMinutes);

    /// <summary>
    /// Performs the necessary steps to make the system consistent with the deleted devices.
    /// </summary>
    /// <param name="deletedDevices">New list of hard deleted devices.</param>
    void OnDevicesHardDeleted(IReadOnlyList<IDevice> deletedDevices);

    /// <summary>
    /// Performs the necessary steps on Primary instance to make the system consistent with the updated Cluster member PA status.
    /// </summary>
    /// <param name="protocolAdapter">Updated PA instance</param>
    /// <param name="clusterState">New cluster state of the PA</param>
    /// <returns>Waitable task.</returns>
    Task OnProtocolAdapterClusterMemberStatusUpdateAsync(ProtocolAdapter protocolAdapter, ProtocolAdapterClusterState clusterState);

    /// <summary>
    /// Called when a protocol adapter takes on a different role in the cluster.
    /// </summary>
    Task OnProtocolAdapterClusterRoleChangeAsync(ProtocolAdapter protocolAdapter, ClusterPaRole newRole);

    /// <summary>
    /// Called after the file store root certificate is obtained by the periodic logic.
    /// </summary>
    Task OnFileStoreRootCertificateObtainedAfterPeriodicLogicAsync();
}
