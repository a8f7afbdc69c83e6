using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Cache
{
    /// <summary>
    /// Device records held in memory and flushed to the database by SyncUpToDBAsync.
    /// </summary>
    public interface ICacheManagerDevice
    {
        void AddDeviceByTemplate(DeviceTemplate template);

        void DeleteDevices(params int[] deviceIds);

        /// <summary>
        /// exceptDeviceId lets a caller skip one device, such as the one being checked; the default
        /// of -1 skips none.
        /// </summary>
        int? GetDeviceIdByFingerprint(string fingerprint, int exceptDeviceId = -1);
        IEnumerable<int> GetAllDeviceIds();
        /// <summary>
        /// Returns the cached device objects, while GetDeviceByIdCopy returns a separate
        /// CachedDevice.
        /// </summary>
        IEnumerable<IDevice> GetDeviceByIds(IEnumerable<int> ids);
        IDevice GetDeviceById(int id);
        /// <summary>
        /// Returns a copy, so changing the result does not change the cache.
        /// </summary>
        CachedDevice GetDeviceByIdCopy(int id);


        /// <summary>
        /// The returned int is the result of the load.
        /// </summary>
        Task<int> InitAsync(
            string dbConnectionString,
            IDeviceInfoResolver deviceInfoResolver,
            ICacheSyncScheduler cacheSyncScheduler);

        /// <summary>
        /// Returns: device IDs that were updated
        /// </summary>
        Task<List<int>> SyncUpToDBAsync();

        /// <summary>
        /// Returns: device IDs that were updated
        /// </summary>
        Task<List<int>> FlushUsersAsync();

        /// <summary>
        /// Every setter takes the id of the user making the change, or null; those ids are reported
        /// after the flush.
        /// </summary>
        DateTimeOffset? GetLastSeenTime(int deviceId);
        void SetLastSeenTime(int deviceId, DateTimeOffset? dto, int? userId);

        DateTimeOffset? GetLastConnectionUpdateTime(int deviceId);
        void SetLastConnectionUpdateTime(int deviceId, DateTimeOffset? dto, int? userId);

        ConnectionStatus GetConnectionStatus(int deviceId);
        DeviceStatus GetDeviceStatus(int deviceId);
        void SetDeviceStatus(int deviceId, DeviceStatus conn, int? userId);

        string GetName(int deviceId);
        void SetName(int deviceId, string name, int? userId);

        bool GetApproved(int deviceId);
        void SetApproved(int deviceId, bool flag, int? userId);

        /// <summary>
        /// Marks a device as deleted while keeping it in the cache, unlike DeleteDevices.
        /// </summary>
        void SetDeleted(int deviceId, bool flag, int? userId);
        bool GetDeleted(int deviceId);

        DateTimeOffset? GetApprovalDate(int deviceId);
        void SetApprovalDate(int deviceId, DateTimeOffset? value, int? userId);

        DateTimeOffset? GetLastConnectionCheckTime(int deviceId);
        void SetLastConnectionCheckTime(int deviceId, DateTimeOffset? value, int? userId);

        int? GetRemoteControlPaId(int deviceId);
        void SetRemoteControlPaId(int deviceId, int? value, int? userId);

        /// <summary>
        /// Lets callers check a device is in the cache before using the per-device getters.
        /// </summary>
        bool GetDeviceExists(int deviceId);

        string GetDescription(int deviceId);
        void SetDescription(int deviceId, string value, int? userId);

        string GetActiveIpAddress(int deviceId);
        void SetActiveIpAddress(int deviceId, string value, int? userId);

        DateTimeOffset? GetLastUpdate(int deviceId);
        void SetLastUpdate(int deviceId, DateTimeOffset? value, int? userId);

        int? GetProtocolAdapterId(int deviceId);
        /// <summary>
        /// This is meant to be used by the ConnectionUpdateQueueProcessor and nothing else
        /// 
        /// It does not take additional parameters because we are calling it from multiple
        /// places and users calling it from some places will change the value of other places.
        /// </summary>
        void SetProtocolAdapterId(int deviceId, int? value, int? userId);

        int? GetProtocolInstanceId(int deviceId);
        /// <summary>
        /// This is meant to be used by the ConnectionUpdateQueueProcessor and nothing else
        /// 
        /// It does not take additional parameters because we are calling it from multiple
        /// places and users calling it from some places will change the value of other places.
        /// </summary>
        void SetProtocolInstanceId(int deviceId, int? value, int? userId);

        int GetDeviceTypeId(int deviceId);
        void SetDeviceTypeId(int deviceId, int value, int? userId);

        ComplianceStatus GetComplianceStatus(int deviceId);
        void SetComplianceStatus(int deviceId, ComplianceStatus value, int? userId);

        void SetInternalId(int deviceId, string value, int? userId);
        string GetInternalId(int deviceId);

        int GetProtocolId(int deviceId);
        void SetProtocolId(int deviceId, int value, int? userId);

        void SetFingerprint(int deviceId, string value, int? userId);
        string GetFingerprint(int deviceId);

        /// <summary>
        /// !!! USE SPARINGLY !!!
        /// - This will pull all device IDs from the cache and run the predicate against all of them.
        /// </summary>
        List<int> GetDeviceIdsWhere(Func<CachedDevice, bool> predicate);
        /// <summary>
        /// Runs the predicate only over the given ids, so it is cheaper than GetDeviceIdsWhere.
        /// </summary>
        List<int> FilterDeviceIdsWhere(List<int> ids, Func<CachedDevice, bool> predicate);

        /// <summary>
        /// This is meant to be used by the ConnectionUpdateQueueProcessor and nothing else
        /// </summary>
        void SetConnectionStatus(int deviceId, ConnectionStatus conn, int? userId);

        /// <summary>
        /// Counts only devices that are approved and not marked deleted.
        /// </summary>
        int GetApprovedAndNotDeletedDevicesCount();

        bool GetNewFirmwareAvailable(int deviceId);
        void SetNewFirmwareAvailable(int deviceId, bool value, int? userId);

        bool IsLicensedDeviceType(int deviceTypeId);

        /// <summary>
        /// The device to API id mapping is kept per protocol instance, so the same device can have
        /// a different API id for each instance.
        /// </summary>
        string GetApiDeviceId(int deviceId, int pInstanceId);
        int GetDeviceIdByApiDeviceId(string apiDeviceId);
        string GetActiveInternalIdForDevice(string apiDeviceId);
        void SetApiDeviceIdForProtocolInstance(int deviceId, int pInstanceId, string apiDeviceId);
        /// <summary>
        /// Moves the internal ids of deviceIdExtra over to deviceIdKeep.
        /// </summary>
        void MergeDevicesInternalIds(int deviceIdKeep, int deviceIdExtra);

        /// <summary>
        /// Returns a list because more than one device can share an internal id.
        /// </summary>
        List<int> GetDeviceIdsByInternalId(string internalId);
    }
}
