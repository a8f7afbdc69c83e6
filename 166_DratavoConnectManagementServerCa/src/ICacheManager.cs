using Dratavo.Connect.ManagementServer.Cache.Orchestration;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Cache
{
    /// <summary>
    /// Provides access to all management server caches and orchestrates database synchronization.
    /// </summary>
    public interface ICacheManager
    {
        /// <summary>
        /// Initializes the cache manager asynchronously.
        /// </summary>
        Task InitAsync(string dbConnectionString, List<string> syntheticProps, IDeviceInfoResolver deviceInfoResolver, ICacheSyncScheduler cacheSyncScheduler);

        /// <summary>
        /// Bridges the cache to notify other components about sync events.
        /// </summary>
        ICachesExternalSynchronization<int> CachesExternalSynchronization { get; }

        /// <summary>
        /// Adds devices to the cache using enrollment templates.
        /// </summary>
        void AddDevicesByTemplates(List<DeviceTemplate> deviceTemplates);

        /// <summary>
        /// Returns the type-to-group mapping lookup table.
        /// </summary>
        TypeGroupTreeLookup GetTypeGroupTreeLookup();

        /// <summary>
        /// Gets the device cache manager instance.
        /// </summary>
        ICacheManagerDevice GetCacheManagerDevice();

        /// <summary>
        /// Gets the device group cache manager instance.
        /// </summary>
        ICacheManagerDeviceGroup GetCacheManagerDeviceGroup();

        /// <summary>
        /// Permanently deletes devices from the system and cache.
        /// </summary>
        void DeleteDevicesHard(params int[] deviceIds);

        /// <summary>
        /// Retrieves device IDs by device type.
        /// </summary>
        List<int> LookupDeviceIdsByType(int deviceTypeId);

        /// <summary>
        /// Updates the type structure based on new hierarchy data.
        /// </summary>
        void UpdateTypeStructure(List<(int Id, int? ParentId)> allTypes);

        /// <summary>
        /// Forces a synchronous flush of all in-memory changes to the database immediately.
        /// Only for super urgent and super rare cases! Very rare cases only
        /// </summary>
        Task SyncToDBNowBlockingAsync();

        /// <summary>
        /// Updates device connection information in the cache.
        /// </summary>
        /// <remarks>
        ///<paramref name="isSuccessfulContact"/> should be true whenever we know for sure that we successfully talked with the device.
        /// </remarks>
        void UpdateDeviceActiveConnectionInfo(
            int deviceId,
            int protocolId,
            string protocolInternalId,
            int? protocolInstanceId,
            int? protocolAdapterId,
            ConnectionStatus status,
            int? userId = null,
            bool isSuccessfulContact = false);

        /// <summary>
        /// Gets the device activity repeats cache.
        /// </summary>
        ICacheDeviceActivityRepeats GetCacheDeviceActivityRepeats();

        /// <summary>
        /// Number of consecutive failures we encounter while trying to write into DB.
        /// We will see in case that we encounter more than N failures in a row then DB is not reachable for some reasons, so we could re-initialize SqlConnection if needed
        /// </summary>
        int SyncConsecutiveFailures { get; }
    }
}
