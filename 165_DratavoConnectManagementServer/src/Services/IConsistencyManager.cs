/*
 * Declares notification methods, each named On..., for changes to protocol adapters, protocol
 * instances, devices, adapter cluster state, the connection ping interval, the file store root
 * certificate and the print server configuration. Most are asynchronous. The adapter and instance
 * callbacks take the caller's ApplicationDbContext. The cluster, certificate and print server
 * callbacks and the two synchronous ones take no context.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.DeviceFiles;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;
using Dratavo.Connect.Protocols.Utilities.PACommon;

namespace Dratavo.Connect.ManagementServer.Services;

public interface IConsistencyManager
{
    /// <summary>
    /// Also takes the caller's open transaction proxy. clusterProtocolAdapter is optional and is
    /// null when omitted.
    /// </summary>
    Task OnProtocolAdapterDeletedAsync(ApplicationDbContext dbContext, IDbContextTransactionProxy transaction, ProtocolAdapter deletedProtocolAdapter, ProtocolAdapter? clusterProtocolAdapter = null);

    /// <summary>
    /// Takes a read-only list, so one call can report several adapters at once.
    /// </summary>
    Task OnProtocolAdapterDisconnectedAsync(ApplicationDbContext dbContext, IReadOnlyList<ProtocolAdapter> protocolAdapters);

    /// <summary>
    /// Mirrors OnProtocolAdapterDisconnectedAsync with the same batch of adapters and context.
    /// </summary>
    Task OnProtocolAdapterConnectedAsync(ApplicationDbContext dbContext, IReadOnlyList<ProtocolAdapter> protocolAdapters);

    /// <summary>
    /// protocolInstanceIsBeingDeleted defaults to false, so only deletion paths need to pass it.
    /// </summary>
    Task OnProtocolInstanceDisconnectedAsync(
        ApplicationDbContext dbContext,
        ProtocolInstance protocolInstance,
        ProtocolAdapter protocolAdapter,
        ProtocolDefinition protocol,
        bool protocolInstanceIsBeingDeleted = false);

    /// <summary>
    /// Synchronous and takes no database context. The interval is given in whole minutes.
    /// </summary>
    void OnSetConnectionPingIntervalConfig(int intervalInMinutes);

    /// <summary>
    /// Synchronous and takes no context. It receives the devices as IDevice objects, not as ids.
    /// </summary>
    void OnDevicesHardDeleted(IReadOnlyList<IDevice> deletedDevices);

    Task OnProtocolAdapterClusterMemberStatusUpdateAsync(
        ProtocolAdapter protocolAdapter,
        ProtocolAdapterClusterState clusterState);

    Task OnProtocolAdapterClusterRoleChangeAsync(
        ProtocolAdapter protocolAdapter,
        ClusterPaRole newRole);

    /// <summary>
    /// Takes no arguments and no context.
    /// </summary>
    Task OnFileStoreRootCertificateObtainedAfterPeriodicLogicAsync();
    Task OnUpdatePrintServerConfigAsync(PrintServerConfigView printServerConfigView);
}
