using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Cache
{
    /// <summary>
    /// Raised after a flush; the first list holds the ids of the flushed items and the second the
    /// ids of the users who made the changes.
    /// </summary>
    public delegate void OnAfterSyncToDbDelegate(List<int> deviceIds, List<int> userIds);
    public interface ICacheManager
    {
        /// <summary>
        /// Gets triggered after any device, device states or groups got flushed to the DB
        /// First argument is lits of deviceIds or groupIds that got flushed
        /// Second argument is the list of user Ids that made the changes
        /// </summary>
        event OnAfterSyncToDbDelegate OnAfterSyncToDb;

        /// <summary>
        /// Gets number of failed sync attempts in the row
        /// </summary>
        int SyncConsecutiveFailures { get; }

        /// <summary>
        /// Loads every sub-cache from the database; the getters below assume this has completed.
        /// </summary>
        Task InitAsync(
            string dbConnectionString,
            List<string> syntheticProps,
            IDeviceInfoResolver deviceInfoResolver,
            IDynamicPropertyValueInterceptor dynamicPropertyValueInterceptor,
            ICacheSyncScheduler cacheSyncScheduler);

        /// <summary>
        /// Adds one cached device for each template in the list.
        /// </summary>
        void AddDevicesByTemplates(List<DeviceTemplate> deviceTemplates);

        /// <summary>
        /// Can be used for double checking type IDs when committing changes to a group
        /// </summary>
        TypeGroupTreeLookup GetTypeGroupTreeLookup();
        /// <summary>
        /// The sub-cache accessors return the same cache this manager flushes, so changes made
        /// through them are picked up by the next scheduled sync.
        /// </summary>
        ICacheManagerDeviceState GetCacheManagerDeviceState();
        ICacheManagerDevice GetCacheManagerDevice();
        ICacheManagerDeviceGroup GetCacheManagerDeviceGroup();
        /// <summary>
        /// Removes the devices from the cache rather than only marking them deleted as SetDeleted
        /// does.
        /// </summary>
        void DeleteDevicesHard(params int[] deviceIds);
        List<int> LookupDeviceIdsByType(int deviceTypeId);
        /// <summary>
        /// Each entry pairs a type id with its parent id; a null parent marks a root type.
        /// </summary>
        void UpdateTypeStructure(List<(int typeId, int? parentId)> allTypes);
        /// <summary>
        /// Flushes at once and completes only when the write has finished, instead of waiting for
        /// the scheduler.
        /// </summary>
        Task SyncToDBNowBlockingAsync();

        #region Synthetic states
        /// <summary>
        /// The Synth accessors read and write device values through the manager; each setter takes
        /// the id of the user making the change, or null.
        /// </summary>
        DateTimeOffset? GetSynthLastConnectionCheckTime(int deviceId);
        void SetSynthLastConnectionCheckTime(int deviceId, DateTimeOffset? dto, int? userId);

        DateTimeOffset? GetSynthLastSeenTime(int deviceId);
        void SetSynthLastSeenTime(int deviceId, DateTimeOffset? dto, int? userId);

        DateTimeOffset? GetSynthLastConnectionUpdateTime(int deviceId);
        void SetSynthLastConnectionUpdateTime(int deviceId, DateTimeOffset? dto, int? userId);

        ConnectionStatus GetSynthConnectionStatus(int deviceId);
        void SetSynthConnectionStatus(int deviceId, ConnectionStatus conn, int? userId);

        DeviceStatus GetSynthDeviceStatus(int deviceId);
        void SetSynthDeviceStatus(int deviceId, DeviceStatus conn, int? userId);

        string GetSynthName(int deviceId);
        ComplianceStatus GetSynthComplianceStatus(int deviceId);
        void SetSynthComplianceStatus(int deviceId, ComplianceStatus conn, int? userId);

        string GetSyntActiveIpAddress(int deviceId);
        /// <summary>
        /// Unlike the other setters this one returns a bool, so callers can tell the outcome of the
        /// set.
        /// </summary>
        bool SetSynthActiveIpAddress(int deviceId, string value, int? userId);

        void SetSynthName(int deviceId, string name, int? userId);

        bool GetSynthNewFirmwareAvailable(int deviceId);
        void SetSynthNewFirmwareAvailable(int deviceId, bool value, int? userId);

        /// <summary>
        /// This is meant to be used by the ConnectionUpdateQueueProcessor and nothing else
        /// </summary>
        void UpdateDeviceActiveConnectionInfo(int deviceId, int protocolId, string protocolInternalId, int? protocolInstanceId, int? protocolAdapterId, ConnectionStatus status, int? userId = null);

        /// <summary>
        /// Gives access to the per-device activity repeat tracker.
        /// </summary>
        ICacheDeviceActivityRepeats GetCacheDeviceActivityRepeats();
        #endregion
    }
}
