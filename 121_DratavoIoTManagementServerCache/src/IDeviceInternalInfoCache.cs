using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Cache
{
    /// <summary>
    /// An interface for accessing the device internal info cache.
    /// - Provides methods for adding or updating mapping between API device ID.
    /// - Provides methods of flush updates to db periodically.
    /// 
    /// API device id maps 1-1 to a protocol instance, if more than one api device id will be assigned
    /// to the same device in the future, then the DeviceCacheManager will need to be refactored to support
    /// synchronisation with other caches (device internal info cache for instance).
    /// </summary>
    public interface IDeviceInternalInfoCache
    {
        /// <summary>
        /// Initialize the cache if it was never initialized, or reinitializes it if previous initialization failed.
        /// expects an db connection string.
        /// </summary>
        Task InitAsync(string dbConnectionString);

        /// <summary>
        /// Sets the mapping between the iotd and the api device id for this protocol instance.
        /// </summary>
        void SetApiDeviceIdForProtocolInstance(int deviceId, int pInstanceId, string apiDeviceId);

        /// <summary>
        /// Moves all internal id that belong to device with deviceIdExtra to belong to device with deviceIdKeep in the cache.
        /// </summary>
        void MergeDevicesInternalIds(int deviceIdKeep, int deviceIdExtra);

        /// <summary>
        /// Gets API device id associated to this device ID, or null if it doesn't exist.
        /// </summary>
        string GetApiDeviceId(int deviceId, int pInstanceId);

        /// <summary>
        /// Gets device ID associated with given API device id, or returns -1 in case one does not exist.
        /// </summary>
        int GetDeviceIdByApiDeviceId(string apiDeviceId);

        /// <summary>
        /// Syncs software states with database
        /// Returns: device IDs that were updated
        /// </summary>
        Task<List<int>> SyncUpToDbAsync(ICacheSyncScheduler cacheSyncScheduler);
    }
}
