using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.Connect.ManagementServer.Cache.Orchestration;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Cache
{
    /// <summary>
    /// Cache of managed devices: lookups by id, fingerprint, internal id and API id, plus
    /// per-device state properties that are synced to the database.
    /// </summary>
    public interface ICacheManagerDevice
    {
        // For Normal mode
        void AddDeviceByTemplate(DeviceTemplate template);
        void DeleteDevices(params int[] deviceIds);

        /// <summary>
        /// Pass exceptDeviceId to skip one device, such as the one being checked for a duplicate
        /// fingerprint; the default -1 excludes none.
        /// </summary>
        int? GetDeviceIdByFingerprint(string fingerprint, int exceptDeviceId = -1);

        IEnumerable<int> GetAllDeviceIds();

        IEnumerable<int> GetApprovedDeviceIds();

        IEnumerable<IDevice> GetDeviceByIds(IEnumerable<int> ids);

        IDevice GetDeviceById(int id);

        /// <summary>
        /// Unlike GetDeviceById, this returns a CachedDevice copy that callers may hold on to.
        /// </summary>
        CachedDevice GetDeviceByIdCopy(int id);

        /// <returns>
        /// the number of devices loaded. It is -1 if we failed and need DRATAVO.Agents handle the load from DB.
        /// </returns>
        Task<int> InitAsync(string dbConnectionString, IDeviceInfoResolver deviceInfoResolver, ICacheSyncScheduler cacheSyncScheduler, ICachesSyncOrchestrator<int> cacheSyncOrchestrator);

        DateTimeOffset? GetLastSuccessfulContactTime(int deviceId);

        DateTimeOffset? GetLastConnectionUpdateTime(int deviceId);

        ConnectionStatus GetConnectionStatus(int deviceId);

        DeviceStatus GetDeviceStatus(int deviceId);

        string GetName(int deviceId);

        bool GetApproved(int deviceId);
        bool GetDeleted(int deviceId);

        DateTimeOffset? GetApprovalDate(int deviceId);

        DateTimeOffset GetDiscoverDate(int deviceId);

        DateTimeOffset? GetLastAttemptedContactTime(int deviceId);

        int? GetRemoteControlPaId(int deviceId);

        bool GetDeviceExists(int deviceId);

        string GetDescription(int deviceId);

        string GetActiveIpAddress(int deviceId);

        DateTimeOffset? GetLastStateUpdateTime(int deviceId);

        int? GetProtocolAdapterId(int deviceId);

        int? GetProtocolInstanceId(int deviceId);

        int GetDeviceTypeId(int deviceId);

        ComplianceStatus GetComplianceStatus(int deviceId);

        string GetInternalId(int deviceId);
        int GetProtocolId(int deviceId);

        string GetFingerprint(int deviceId);

        /// <summary>
        /// this Function can be slow, can only do 500 per call, we have about 9000 devices, very costly to do 18 times call.
        /// </summary>
        List<int> GetDeviceIdsWhere(Func<CachedDevice, bool> predicate);

        /// <summary>
        /// Returns the subset of <paramref name="ids"/> whose devices match <paramref name="predicate"/>.
        /// </summary>
        List<int> FilterDeviceIdsWhere(IEnumerable<int> ids, Func<CachedDevice, bool> predicate);

        /// <summary>
        /// Counts only devices that are approved and also not deleted.
        /// </summary>
        int GetApprovedAndNotDeletedDevicesCount();

        #region Protocol things

        bool GetNewFirmwareAvailable(int deviceId);

        bool IsLicensedDeviceType(int deviceTypeId);

        /// <summary>
        /// An API device id is kept per protocol instance, so the same device can hold a different
        /// one under each instance.
        /// </summary>
        string GetApiDeviceId(int deviceId, int pInstanceId);

        int GetDeviceIdByApiDeviceId(string apiDeviceId);

        string GetActiveInternalIdForDevice(string apiDeviceId);

        void SetApiDeviceIdForProtocolInstance(int deviceId, int pInstanceId, string apiDeviceId);

        /// <summary>
        /// Merges the internal ids of deviceIdExtra into deviceIdKeep; argument order decides which
        /// device survives.
        /// </summary>
        void MergeDevicesInternalIds(int deviceIdKeep, int deviceIdExtra);

        List<int> GetDeviceIdsByInternalId(string internalId);

        #endregion

        #region Device State / Properties / Synthetic properties

        /// <summary>
        /// Returns the integer id assigned to the new property name.
        /// </summary>
        int AddNewStateProperty(string propertyName);
        void DeleteProperties(List<string> propertyNames);
        List<int> GetDeviceIdsUsingProperties(List<string> propertyNames);
        HashSet<int> GetDeviceIdsHavingAnyProperty();

        /// <summary>
        /// A null propertyFilter means no filter is applied.
        /// </summary>
        StateLite GetDeviceStateCopy(int deviceId, Predicate<string> propertyFilter = null);

        Dictionary<int, StateLite> GetDeviceStatesCopy(List<int> deviceIds, Predicate<string> propertyFilter = null);

        /// <summary>
        /// Only the properties named in propIdsIWant are returned, keyed by name.
        /// </summary>
        Dictionary<string, string> GetDeviceStateForHistory(int deviceId, IReadOnlyList<string> propIdsIWant, bool snapshot);

        /// <summary>
        /// this may included "native" properties AND "synthetic" properties, but under the rule system V2API, everything computing should go through V2API, so should be fine
        /// </summary>
        [Obsolete("Only for rule system V1API, should never be used elsewhere", false)]
        bool TryGetDeviceProp_Legacy(int deviceId, string propName, out string value);

        /// <summary>
        /// this may included "native" properties AND "synthetic" properties, it ALWAYS travel through all FieldMappings to find them, should be fine under V2API
        /// </summary>
        bool TryGetDeviceProp(IDevice device, string propName, out string value);

        /// <summary>
        /// Synthetic values arrive separately from the device-reported properties; userId is null
        /// for changes that no user made.
        /// </summary>
        HashSet<string> UpdateDeviceState(
            int deviceId, 
            Dictionary<string, string> properties, 
            SyntheticDTO synthetics = null,
            int? userId = null);

        /// <summary>
        /// Gets a list of strings mapping PropIds (the index of the list) to PropName (the item at the index) for looking up missing properties through SQL.
        /// This calls an internal call to GetPropIdsMapping, a public method with a nonnull list, and then transforms that into the list of strings.
        /// </summary>
        /// <returns></returns>
        List<string> GetPropIdMappingForDebug();

        void DeleteDeviceStateProperty(string propertyId, int deviceId);

        /// <summary>
        /// back to orchestrator: (deviceId, propName, newValue, userId)
        /// </summary>
        event Action<IReadOnlyList<(int deviceId, string propName, string newValue, int? userId)>> OnDevicePropertyDirtyChanged;
        #endregion
    }
}
