using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Cache
{
    /// <summary>
    /// Controls when identical device activity entries are suppressed (not written to DB)
    /// because they happened too close together.
    /// </summary>
    /// <remarks>
    /// Example: if a device goes online, offline, online, offline, online, offline within seconds
    /// this cache will suppress the duplicate "online" events that follow the first one until
    /// the repeat limit resets.
    /// </remarks>
    public interface ICacheDeviceActivityRepeats
    {
        /// <summary>
        /// Configure how many entries to store per device and how many consecutive duplicates to allow.
        /// </summary>
        /// <param name="maxQueueSizePerDevice">Number of device activity entries to keep per device.</param>
        /// <param name="maxRepeats">Maximum number of consecutive identical entries allowed before suppressing.</param>
        void Configure(int maxQueueSizePerDevice, int maxRepeats);

        /// <summary>
        /// Called when devices are activated that are not yet in the cache.
        /// </summary>
        void Initialize(IEnumerable<int> deviceIds);

        /// <summary>
        /// Returns the number of consecutive entries matching this item for the given device.
        /// </summary>
        int Count(int deviceId, DeviceActivityCacheItem item);

        /// <summary>
        /// Processes a device activity event and returns the list of device IDs that should be saved.
        /// Devices that exceeded the repeat threshold are excluded.
        /// </summary>
        List<int> OnDeviceActivity(IEnumerable<int> deviceIds, DeviceActivityCacheItem item);

        /// <summary>
        /// Removes the given devices from the cache.
        /// </summary>
        void DeleteDevices(int[] deviceIds);

        /// <summary>
        /// Returns the current chain id.
        /// </summary>
        uint GetChainId();
    }
}
