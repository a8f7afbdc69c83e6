/*
 * Declares the database store behind cluster orchestration. It registers components, tracks which
 * one is boss and which is preferred, syncs management server records, stores health states,
 * records protocol adapter connections and keeps disabled-reason flags. Many writes return the
 * refreshed list of ClusterComponentInfo, so callers get the current cluster view in the same
 * call.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.WebEntities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ClusterOrchestration
{
public interface IClusterOrchestrationStorage
	{
		Task<ClusterComponentInfo> GetPreferableComponentAsync(ComponentType componentType);

		/// <summary>
		/// The bool accompanies the boss info; its meaning is set by the implementation.
		/// </summary>
		Task<(ClusterComponentInfo, bool)> GetBossInfoAsync();
		Task<ClusterComponentInfo> GetComponentInfoAsync(string componentId);

		/// <summary>
		/// The returned handle's Locked property tells whether the attempt succeeded. Release
		/// should be called on it to free the lock.
		/// </summary>
		Task<IBossDbLock> TrySetLockAsync(ClusterComponentInfo info);

		Task<List<ClusterComponentInfo>> GetClusterComponentInfosAsync();
		Task<List<ClusterComponentInfo>> RegisterNewComponentAsync(ClusterComponentInfo info);

		/// <summary>
		/// Only the arguments a caller supplies are meant to change. Nulls leave fields as they
		/// are, clearMaintenanceTime resets the maintenance finish time, and dontCreateIfNotExists
		/// stops a missing component from being created.
		/// </summary>
		Task<List<ClusterComponentInfo>> SyncManagementServersInfoAsync(
			string componentId,
			string version = null,
			string ip = null,
			int? port = null,
			ComponentClusterMode? componentMode = null,
			DateTimeOffset? maintenanceFinishTime = null,
			bool clearMaintenanceTime = false,
			bool dontCreateIfNotExists = false);
		/// <summary>
		/// Writes to a database named by its own connection string instead of the store's usual
		/// one.
		/// </summary>
		Task UpsertManagementServerInfoToRemoteDbAsync(ClusterComponentInfo info, string connectionStringToRemoteDb);
		Task<List<ClusterComponentInfo>> RemoveNotActiveManagementServerAsync(string componentId);

		Task DefinePreferredInstanceAsync(string componentId);

		Task SaveHealthStateAsync(string componentId, HealthStatusInternalView healthStatus);

		Task<Dictionary<string, ClusterMsHealthInfo>> GetHealthInfoForMSsAsync();

		Task CleanProtocolAdapterConnectionStatesAsync(string msComponentId);
		/// <summary>
		/// Records one connect or disconnect event of a protocol adapter as seen by a given
		/// management server. CleanProtocolAdapterConnectionStatesAsync clears those records for
		/// that server.
		/// </summary>
		Task RegisterProtocolAdapterConnectionStateChangedAsync(string msComponentId, string paComponentId, ComponentType type, bool isConnected);
		Task<List<ClusterManagementServerConnectedPa>> ConnectedProtocolAdaptersAsync(string componentId);

		/// <summary>
		/// Sets the disabled state together with its reasons in one call. The two methods below add
		/// or remove individual reason flags in a bit set.
		/// </summary>
		Task UpdateDisabledComponentInfoAsync(string componentId, bool isDisabled, ComponentClustersDisabledReason disabledReasons);
		Task SetDisabledReasonFlagsAsync(string componentId, ComponentClustersDisabledReason reasonsBitSet);
		Task ClearDisabledReasonFlagsAsync(string componentId, ComponentClustersDisabledReason reasonsBitSet);
	}
}
