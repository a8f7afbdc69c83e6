/*
 * Contract for the per-device state property cache. New property names are registered one at a
 * time and return an integer. State can be read as whole copies, history snapshots or single
 * values, and written per device or in bulk. The SyncUpToDBAsync and FlushUsersAsync methods push
 * pending changes out asynchronously.
 */
using Dratavo.IoT.ProtocolDefinitions.Models.State;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Cache
{
    public interface ICacheManagerDeviceState
    {
        int AddNewStateProperty(string propertyName);
        void DeleteProperties(List<string> propertyNames);
        void DeleteDevices(params int[] deviceIds);

        List<int> GetDeviceIdsUsingProperties(List<string> propertyNames);
        HashSet<int> GetDeviceIdsHavingAnyProperty();

        /// <summary>
        /// The property filter is optional and defaults to null, so callers can omit it.
        /// </summary>
        StateLite GetDeviceStateCopy(int deviceId, Predicate<string> propertyFilter = null);
        /// <summary>
        /// Batch form of GetDeviceStateCopy, keyed by device ID, with the same optional property
        /// filter.
        /// </summary>
        Dictionary<int, StateLite> GetDeviceStatesCopy(List<int> deviceIds, Predicate<string> propertyFilter = null);
        Dictionary<string, string> GetDeviceStateForHistory(int deviceId, IReadOnlyList<string> propIdsIWant, bool snapshot);
        /// <summary>
        /// Try pattern: the bool result reports whether a value was found for the out parameter.
        /// </summary>
        bool TryGetDeviceProp(int deviceId, string propName, out string value);

        Task InitAsync(
            string dbConnectionString,
            IDynamicPropertyValueInterceptor dynamicPropertyValueInterceptor,
            ICacheSyncScheduler cacheSyncScheduler);

        /// <summary>
        /// Writes one property name and value across a list of device IDs, unlike
        /// UpdateDeviceState, which takes many properties for one device.
        /// </summary>
        void UpdateDevicesStateProperty(string propertyName, string propertyValue, IList<int> deviceIds, int? userId);

        /// <returns>List of property names that were added or updated</returns>
        HashSet<string> UpdateDeviceState(int deviceId, Dictionary<string, string> properties, int? userId);

        List<string> GetPropIdMappingForDebug();

        /// <summary>
        /// Returns: device IDs that were updated
        /// </summary>
        Task<List<int>> SyncUpToDBAsync();

        /// <summary>
        /// Returns: device IDs that were updated
        /// </summary>
        Task<List<int>> FlushUsersAsync();

        void DeleteDeviceStateProperty(string propertyId, int deviceId);
    }
}
