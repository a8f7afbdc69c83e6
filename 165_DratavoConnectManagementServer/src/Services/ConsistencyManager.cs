/*
 * Passes lifecycle events about protocol adapters, protocol instances, devices and configuration
 * on to the services that keep state about them, so that caches, consensus data, device
 * assignments and connection statuses stay in step. Dependencies are supplied through Initialize
 * rather than the constructor, and each event method then calls one or more of those services in a
 * fixed order. Adapter deletion starts with database cleanup inside the caller's transaction,
 * before the other services are told. Disconnects of cluster-role adapters, from either the
 * adapter or one of its protocol instances, also reset the transaction engine's cluster-related
 * cache. The other handlers are thin single-call forwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.DeviceConnectionStatus;
using Dratavo.Connect.ManagementServer.Services.ProtocolAdapters;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.TransactionEngine;

namespace Dratavo.Connect.ManagementServer.Services
{
    /// <summary>
    /// Holds no state of its own beyond the injected services, which are all null until Initialize
    /// runs, so every handler depends on Initialize having been called first.
    /// </summary>
    public class ConsistencyManager : IConsistencyManager
    {

        private INetworkInventoryService NetworkInventoryService { get; set; }
        private IDevicesService DevicesService { get; set; }
        private IDevicePingActionInMemoryService DevicePingActionInMemoryService { get; set; }
        private ITransactionEngine TransactionEngine { get; set; }
        private IProtocolAdapterBossManagementService ProtocolAdapterBossManagementService { get; set; }
        private IProtocolAdapterAssignedDevicesManagerService ProtocolAdapterAssignedDevicesManagerService { get; set; }
        private IProtocolAdapterStateProcessorService ProtocolAdapterStateProcessorService { get; set;}
        private IProtocolAdapterClusterStatusService ProtocolAdapterClusterStatusService { get; set; }
        private IProtocolAdapterApiInstanceStatusConsensusService ProtocolAdapterApiInstanceStatusConsensusService { get; set; }
        private IProtocolAdapterApiRegisteredConsensusService ProtocolAdapterApiRegisteredConsensusService { get; set; }

        private IDeviceProtocolConnectionService DeviceProtocolConnectionService { get; set; }

        /// <summary>
        /// Stores the given service references as they are, with no null checks, and later calls
        /// use them directly.
        /// </summary>
        public void Initialize(
            INetworkInventoryService networkInventoryService,
            IDevicesService devicesService,
            IDevicePingActionInMemoryService devicePingActionInMemoryService,
            ITransactionEngine transactionEngine,
            IProtocolAdapterBossManagementService protocolAdapterBossManagementService,
            IProtocolAdapterAssignedDevicesManagerService protocolAdapterAssignedDevicesManagerService,
            IProtocolAdapterStateProcessorService protocolAdapterStateProcessorService,
            IProtocolAdapterClusterStatusService protocolAdapterClusterStatusService,
            IProtocolAdapterApiInstanceStatusConsensusService protocolAdapterApiInstanceStatusConsensusService,
            IProtocolAdapterApiRegisteredConsensusService protocolAdapterApiRegisteredConsensusService,
            IDeviceProtocolConnectionService deviceProtocolConnectionService)
        {
            NetworkInventoryService = networkInventoryService;
            DevicesService = devicesService;
            DevicePingActionInMemoryService = devicePingActionInMemoryService;
            TransactionEngine = transactionEngine;
            ProtocolAdapterBossManagementService = protocolAdapterBossManagementService;
            ProtocolAdapterAssignedDevicesManagerService = protocolAdapterAssignedDevicesManagerService;
            ProtocolAdapterStateProcessorService = protocolAdapterStateProcessorService;
            ProtocolAdapterClusterStatusService = protocolAdapterClusterStatusService;
            ProtocolAdapterApiInstanceStatusConsensusService = protocolAdapterApiInstanceStatusConsensusService;
            ProtocolAdapterApiRegisteredConsensusService = protocolAdapterApiRegisteredConsensusService;
            DeviceProtocolConnectionService = deviceProtocolConnectionService;
        }

        /// <param name="dbContext">Database context for removing the protocol adapter</param>
        /// <param name="transaction">Database transaction used for removing the protocol adapter</param>
        /// <param name="deletedProtocolAdapter">Removed protocol adapter itself</param>
        /// <param name="clusterProtocolAdapter">Removed protocol adapter's cluster</param>
        public async Task OnProtocolAdapterDeletedAsync(ApplicationDbContext dbContext, IDbContextTransactionProxy transaction, ProtocolAdapter deletedProtocolAdapter, ProtocolAdapter clusterProtocolAdapter = null)
        {
            // Downstream cleanup APIs take collections of ids, so the single deleted adapter's id
            // is wrapped in a one-element array.
            var protocolAdapterIds = new[] {deletedProtocolAdapter.Id};
            
            // Database cleanup runs first, using the caller's context and transaction, before any
            // of the other services are notified.
            await NetworkInventoryService.CleanupWhenProtocolAdapterDeletedAsync(dbContext, transaction, protocolAdapterIds).ConfigureAwait(false);

            // Runs for every deleted adapter, whether or not it belonged to a cluster.
            ProtocolAdapterBossManagementService.RemoveProtocolAdapters(protocolAdapterIds);

            // The cluster adapter is optional; when it is null only the inventory cleanup and boss
            // removal above happen, and assignment and consensus services are left untouched.
            if (clusterProtocolAdapter != null)
            {
                await ProtocolAdapterAssignedDevicesManagerService.RemoveProtocolAdaptersAsync(protocolAdapterIds, clusterProtocolAdapter.Id, clusterProtocolAdapter.ComponentType).ConfigureAwait(false);

                // Instance-status consensus is told the cluster id together with the removed
                // adapter ids, after the device assignments for those adapters have been dropped.
                await ProtocolAdapterApiInstanceStatusConsensusService.OnPhysicalPaDisconnectedOrDeletedAsync(clusterProtocolAdapter.Id, protocolAdapterIds).ConfigureAwait(false);
                await ProtocolAdapterApiRegisteredConsensusService.OnProtocolAdapterDeleteAsync(dbContext, deletedProtocolAdapter, clusterProtocolAdapter).ConfigureAwait(false);
            }
        }

        public async Task OnProtocolAdapterDisconnectedAsync(ApplicationDbContext dbContext, IReadOnlyList<ProtocolAdapter> protocolAdapters)
        {
            // A null list ends the call with no effect, while an empty list still goes through and
            // sends an empty id list to the connection status update.
            if (protocolAdapters == null)
            {
                return;
            }

            // Reset the cache for all cluster PA-related entities on cluster's PA disconnect.

            IEnumerable<string> clusterProtocolAdapterInternalIds = protocolAdapters
                .Where(x => x.ClusterRole == ProtocolAdapterClusterRole.Cluster)
                .Select(x => x.InternalId);

            // The query above is deferred: Any runs it once and the cache call runs it again, and
            // the cache reset is skipped when no adapter has the Cluster role; for example, with
            // three adapters of which one is Cluster, exactly one internal id is passed.
            if (clusterProtocolAdapterInternalIds.Any())
            {
                TransactionEngine.CleanClusterPARelatedCache(clusterProtocolAdapterInternalIds);
            }

            // Ids of all given adapters, cluster-role or not, are collected, so every adapter's
            // devices get the PaDisconnected event.
            var protocolAdaptersIds = protocolAdapters.Select(x => x.Id).ToList();
            await DeviceProtocolConnectionService.ProcessDeviceConnectionStatusUpdateByProtocolAdapterIdsAsync(protocolAdaptersIds, ConnectionStatusEvent.PaDisconnected);
        }

        /// <summary>
        /// Mirror of the disconnect handler for reconnection; it only marks devices with
        /// PaReconnected and resets no cache.
        /// </summary>
        public async Task OnProtocolAdapterConnectedAsync(ApplicationDbContext dbContext, IReadOnlyList<ProtocolAdapter> protocolAdapters)
        {
            if (protocolAdapters == null)
            {
                return;
            }

            var protocolAdaptersIds = protocolAdapters.Select(x => x.Id).ToList();
            await DeviceProtocolConnectionService.ProcessDeviceConnectionStatusUpdateByProtocolAdapterIdsAsync(protocolAdaptersIds, ConnectionStatusEvent.PaReconnected);
        }

        /// <summary>
        /// Handles both a plain disconnect and a deletion of a protocol instance, with the flag
        /// deciding which of the two it is.
        /// </summary>
        public async Task OnProtocolInstanceDisconnectedAsync(
            ApplicationDbContext dbContext, 
            ProtocolInstance protocolInstance, 
            ProtocolAdapter protocolAdapter,
            ProtocolDefinition protocol,
            bool protocolInstanceIsBeingDeleted = false)
        {

            // Cluster state is updated in both cases, before any deletion-specific step.
            await ProtocolAdapterClusterStatusService.UpdateClusterStateOnProtocolInstanceDisconnectionOrDeletionAsync(protocolInstance, protocolAdapter).ConfigureAwait(false);

            // Unregistering from API instance status consensus happens only on deletion, not on an
            // ordinary disconnect.
            if (protocolInstanceIsBeingDeleted)
            {
                await ProtocolAdapterApiInstanceStatusConsensusService.OnApiInstanceUnregisterAsync(protocolInstance, protocolAdapter, protocol).ConfigureAwait(false);
            }

            // Only an owning adapter with the Cluster role causes the cache reset, keyed by its
            // internal id.
            if (protocolAdapter.ClusterRole == ProtocolAdapterClusterRole.Cluster)
            {
                // Cluster's PA disconnected or deleted, resetting cache for all cluster PA-related entities.

                TransactionEngine.CleanClusterPARelatedCache(new[] {protocolAdapter.InternalId});
            }

            // The deletion flag is passed on so the connection service can treat a deleted
            // instance differently from a disconnected one.
            await DeviceProtocolConnectionService.ProcessDeviceConnectionStatusUpdatesByProtocolInstancesAsync(new List<ProtocolInstance>(){ protocolInstance }, ConnectionStatusEvent.ProtocolInstanceDisconnected, protocolInstanceIsBeingDeleted);
        }

        public void OnSetConnectionPingIntervalConfig(int intervalInMinutes)
        {
            // The interval is passed on as given, in minutes, with no range check here.
            DevicePingActionInMemoryService.SetConnectionPingInterval(intervalInMinutes);
        }

        /// <summary>
        /// Cleanup after devices hard delete.
        /// Can't be under transaction because of transaction engine calls inside.
        /// </summary>
        public void OnDevicesHardDeleted(IReadOnlyList<IDevice> deletedDevices)
        {
            // Null or empty input returns before the transaction engine is touched.
            if (deletedDevices == null || !deletedDevices.Any())
            {
                return;
            }

            // The cache is cleared in a single call keyed by internal ids, and the connection
            // service is then told about each device by its Id, one call per device.
            TransactionEngine.CleanDevicesRelatedCache(deletedDevices.Select(x => x.InternalId));
            foreach (var deletedDevice in deletedDevices)
            {
                DeviceProtocolConnectionService.OnDeviceHardDelete(deletedDevice.Id);
            }
        }

        /// <summary>
        /// Runs the MQTT cluster boss check only for adapters with the ClusterMember role that name
        /// a cluster adapter, and a null adapter skips it through the null-conditional; the
        /// assignment manager is notified on every call, including with a null adapter.
        /// </summary>
        public async Task OnProtocolAdapterClusterMemberStatusUpdateAsync(ProtocolAdapter protocolAdapter, ProtocolAdapterClusterState clusterState)
        {
            // Update cluster boss if the sender is the cluster PA.
            if (protocolAdapter?.ClusterProtocolAdapterId != null 
                && protocolAdapter.ClusterRole == ProtocolAdapterClusterRole.ClusterMember)
            {
                // MQTT cluster boss updates affect only not approved by device client connections, which does not require approvals when PA is not connected.
                // Logical PAs update instance statuses, which was UNAVAILABLE until now to be able to assign devices.
                await ProtocolAdapterBossManagementService.CheckAndUpdateMqttClusterBossPaStatusesAsync(protocolAdapter, clusterState).ConfigureAwait(false);
            }

            // Notify device assignment, every time cluster PA reports and adds statuses with every report.
            await ProtocolAdapterAssignedDevicesManagerService.OnProtocolAdapterClusterStateUpdateAsync(protocolAdapter, clusterState).ConfigureAwait(false);
        }


        /// <summary>
        /// Forwards a role change straight to the device assignment manager.
        /// </summary>
        public async Task OnProtocolAdapterClusterRoleChangeAsync(ProtocolAdapter protocolAdapter, ClusterPaRole newRole)
        {
            await ProtocolAdapterAssignedDevicesManagerService.OnProtocolAdapterClusterRoleChangeAsync(protocolAdapter, newRole).ConfigureAwait(false);
        }

        /// <summary>
        /// After the periodic logic obtains the file store root certificate, file store info is
        /// sent again to all connected adapters.
        /// </summary>
        public async Task OnFileStoreRootCertificateObtainedAfterPeriodicLogicAsync()
        {
            await ProtocolAdapterStateProcessorService.SendFileStoreInfoToAllConnectedPasAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the updated print server settings to all connected adapters.
        /// </summary>
        public async Task OnUpdatePrintServerConfigAsync(PrintServerConfigView printServerConfigView)
        {
            await ProtocolAdapterStateProcessorService.SendPrintServerInfoToAllConnectedPasAsync(printServerConfigView);
        }

    }
}
