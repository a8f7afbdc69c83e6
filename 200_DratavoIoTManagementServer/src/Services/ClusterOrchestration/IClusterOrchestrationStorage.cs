using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.ManagementServer.DataStructures;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.ClusterOrchestration
{
    /// <summary>
    /// Persistent cluster state shared by all components through the database. Staleness of a
    /// record decides whether a component counts as present.
    /// </summary>
    public interface IClusterOrchestrationStorage
    {
        /// <summary>
        /// Returns component info if component is present in DB and not stale.
        /// In addition it checks and cleanups Db if it has stale records.
        /// Returns null otherwise.
        /// </summary>
        Task<ClusterComponentInfo?> GetPreferableComponentAsync(ComponentType componentType);

        /// <summary>
        /// Gets Boss info and it's current status in the database
        /// </summary>
        Task<(ClusterComponentInfo? info, bool isFreeToAcquire)> GetBossInfoAsync();

        /// <summary>
        /// Returns component info if component is present in DB and not stale.
        /// </summary>
        Task<ClusterComponentInfo?> GetComponentInfoAsync(string componentId);

        /// <summary>
        /// Takes a component level DB lock.Returns null, if failed.
        /// </summary>
        Task<IBossDbLock?> TrySetLockAsync(ClusterComponentInfo info);

        /// <summary>
        /// Returns full cluster information from DB sorted by UTCHello time descending.
        /// Does not modify DB in any way i.e. no cleanup and so on.
        /// </summary>
        Task<List<ClusterComponentInfo>> GetClusterComponentInfosAsync();

        /// <summary>
        /// Tries to register a new component with given info and returns formerly registered list of component infos. 
        /// </summary>
        Task<List<ClusterComponentInfo>> RegisterNewComponentAsync(ClusterComponentInfo info);

        /// <summary>
        /// Tries to update or create (optionally) ManagementServerInfo.
        /// For non-existing info creation - it requires "Ip" and "Port"
        /// Returns list of existed management servers except currently processed if available.
        /// Note, that if Autonomous mode is disabled, it will not be updated if not specified.
        /// If parameter componentId is not null, that method would not update Autonomous mode in db.
        /// </summary>
        Task<List<ClusterComponentInfo>> SyncManagementServersInfoAsync(string componentId, string? version, string? ip, int? port,
            ComponentClusterMode? mode, DateTimeOffset? maintenanceFinishTime, bool clearMaintenanceTime, bool dontCreateIfNotExists);

        /// <summary>
        /// Saves information about Management Server in remote database
        /// </summary>
        /// <param name="info">Information about Management Server</param>
        /// <param name="connectionStringToRemoteDb">Connection string to remote database</param>
        Task UpsertManagementServerInfoToRemoteDbAsync(ClusterComponentInfo info, string connectionStringToRemoteDb);

        /// <summary>
        /// Removes if not active (according to ManagementServerInfo.ManagementServerExpireTime)
        /// management servers from to a list of active management servers and returns information about it.
        /// </summary>
        Task<List<ClusterComponentInfo>> RemoveNotActiveManagementServerAsync(string componentId);

        /// <summary>
        /// Changes Preferred Management Server
        /// </summary>
        Task DefinePreferredInstanceAsync(string componentId);

        /// <summary>
        /// Saves new healthStatus
        /// </summary>
        Task SaveHealthStateAsync(string componentId, HealthStatusInternalView healthStatus);

        /// <summary>
        /// Gets health details of all management servers
        /// </summary>
        /// <returns>Dictionary key - component id, value - management server system status</returns>
        Task<Dictionary<string, ClusterMsHealthInfo>> GetHealthInfoForMSsAsync();

        /// <summary>
        /// Cleans ProtocolAdapterConnectionState.
        /// This is necessary on booting an empty protocol adapter instance when
        /// ConsoleProperty-s are reloaded from database.
        /// </summary>
        Task CleanProtocolAdapterConnectionStatesAsync(string msComponentId);

        /// <summary>
        /// Registers information about connection states between management server and protocol adapter.
        /// </summary>
        /// <param name="msComponentId">Management server component id</param>
        /// <param name="paComponentId">Protocol adapter component id</param>
        /// <param name="type">The connection state component type. </param>
        /// <param name="isConnected">Connection state between management server and protocol adapter</param>
        Task RegisterProtocolAdapterConnectionStateChangedAsync(string msComponentId, string paComponentId, ComponentType type,
            bool isConnected);

        /// <summary>
        /// Returns the list of protocol adapters connected to given management server.
        /// MS uses this to determine a set of protocol adapters to reset on own MaintenanceMode disabled.
        /// </summary>
        Task<List<ClusterManagementServerConnectedPa>> ConnectedProtocolAdaptersAsync(string componentId);
        /// <summary>
        /// Sets the disabled state and the reason flags together for one component.
        /// </summary>
        Task UpdateDisabledComponentInfoAsync(string componentId, bool isDisabled,
            ComponentClustersDisabledReason disabledReasons);
        /// <summary>
        /// The reasons are a bit set, so a single call can change several flags. Flags not named in
        /// the argument are meant to stay as they are.
        /// </summary>
        Task SetDisabledReasonFlagsAsync(string componentId, ComponentClustersDisabledReason reasonsBitSet);
        /// <summary>
        /// Clears only the named reason bits. For example, clearing one flag from a set of two
        /// leaves the other flag set.
        /// </summary>
        Task ClearDisabledReasonFlagsAsync(string componentId, ComponentClustersDisabledReason reasonsBitSet);
    }
}
