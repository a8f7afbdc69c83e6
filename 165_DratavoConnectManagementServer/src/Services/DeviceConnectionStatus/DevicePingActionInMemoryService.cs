/*
 * Tracks which device types have a ping operation for REST API device profiles and picks the
 * cached devices that are due for a connection ping. InitializeInformationIntoMemoryAsync must run
 * first: it fills the ping action map, then derives the pingable device type ids and the ping
 * interval from it and from settings, and then reads the DirectPrint flag. GetDevicesNeedingPing
 * filters cached devices by approval, type, adapter and last check time, and groups them by device
 * type and protocol definition. A last-ping time per protocol adapter type gates each ping round,
 * and failed adapter pings stamp a check time on their devices so those devices wait a full
 * interval.
 */
using Microsoft.FeatureManagement;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.ProtocolDefinitions;
using Dratavo.Connect.ManagementServer.Services.SemanticEngine;
using System.Collections.Concurrent;
using System.Reflection;

namespace Dratavo.Connect.ManagementServer.Services.DeviceConnectionStatus
{
    public class DevicePingActionInMemoryService : IDevicePingActionInMemoryService, IDisposable
    {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Keyed by each profile's Id and ProtocolId. It is filled only by
        /// LoadRestDevicePingActions, and for a duplicate key the first value is kept.
        /// </summary>
        private readonly Dictionary<(string DeviceTypeInternalId, string ProtocolDefinitionId), string> pingActionIdsDict = new();
        /// <summary>
        /// Seeded with MinValue so the first ShouldPingByPa call for either adapter type returns
        /// true. Types not seeded here never ping and are never updated.
        /// </summary>
        private readonly ConcurrentDictionary<ComponentType, DateTimeOffset> lastPingTimeByPaType = new() 
        {
            [ComponentType.LocalProtocolAdapter] = DateTimeOffset.MinValue,
            [ComponentType.RemoteProtocolAdapter] = DateTimeOffset.MinValue
        };
        /// <summary>
        /// When true, GetDevicesNeedingPing also requires the device's adapter to serve device
        /// management.
        /// </summary>
        private bool DirectPrintFeatureEnabled;
        /// <summary>
        /// Holds numeric device type Ids, not internal ids, because cached devices carry the
        /// numeric DeviceTypeId.
        /// </summary>
        private HashSet<int> PingableDeviceTypeIds = [];

        public DevicePingActionInMemoryService(IMsDbContextFactory msDbContextFactory,
            ISemanticEngineService semanticEngineService,
            IDeviceTypesInMemoryService deviceTypesInMemoryService,
            IProtocolDefinitionService protocolDefinitionService,
            ISettingsDatabaseService settingsDatabaseService,
            IDeviceApprovalService deviceApprovalService,
            IDevicesDatabaseService devicesDatabaseService,
            ICacheManager cacheManager,
            IProtocolAdapterInMemoryService protocolAdapterInMemoryService,
            IFeatureManagerSnapshot featureManagerSnapshot)
        {
            MsDbContextFactory = msDbContextFactory;
            SemanticEngineService = semanticEngineService;
            DeviceTypesInMemoryService = deviceTypesInMemoryService;
            ProtocolDefinitionService = protocolDefinitionService;
            SettingsDatabaseService = settingsDatabaseService;
            DeviceApprovalService = deviceApprovalService;
            DevicesDatabaseService = devicesDatabaseService;
            CacheManager = cacheManager;
            ProtocolAdapterInMemoryService = protocolAdapterInMemoryService;
            FeatureManagerSnapshot = featureManagerSnapshot;
        }

        private IMsDbContextFactory MsDbContextFactory { get; }
        private ISemanticEngineService SemanticEngineService { get; }
        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }
        private IProtocolDefinitionService ProtocolDefinitionService { get; }
        private ISettingsDatabaseService SettingsDatabaseService { get; }
        private IDeviceApprovalService DeviceApprovalService { get; }
        private IDevicesDatabaseService DevicesDatabaseService { get; }
        private ICacheManager CacheManager { get; }
        private IProtocolAdapterInMemoryService ProtocolAdapterInMemoryService { get; }
        private IFeatureManagerSnapshot FeatureManagerSnapshot { get; }
        /// <summary>
        /// Used both as the per-device staleness window and as the gap between ping rounds per
        /// adapter type.
        /// </summary>
        private int ConnectionPingIntervalValueInMin { get; set; }
        /// <summary>
        /// Order matters: LoadDevicesToPingIntoMemory reads the keys that LoadRestDevicePingActions
        /// has just added.
        /// </summary>
        public async Task InitializeInformationIntoMemoryAsync()
        {
            LoadRestDevicePingActions();
            LoadDevicesToPingIntoMemory();
            DirectPrintFeatureEnabled = await FeatureManagerSnapshot.IsEnabledAsync("DirectPrint");
        }

        public void LoadRestDevicePingActions()
        {
            var restApiProtocols = ProtocolDefinitionService.GetRestApiDeviceProfiles(isUploaded: false)
                .Select(x => (x.Id, x.ProtocolId));

            foreach (var (id, protocolId) in restApiProtocols)
            {
                // Takes the first operation flagged as a ping action. If there is none, the
                // base-module#checkin operation is used instead.
                var pingOperation = SemanticEngineService.GetSemanticOperationsFromDeviceTypeId(id).FirstOrDefault(x => x.Operation.IsPingAction);
                var pingActionId = pingOperation?.Operation.Id ?? "base-module#checkin";

                // TryAdd keeps existing entries, so reloading neither overwrites changed actions
                // nor removes ones that are no longer present.
                pingActionIdsDict.TryAdd((id, protocolId), pingActionId);
            }
        }

        public void LoadDevicesToPingIntoMemory()
        {
            using var context = MsDbContextFactory.CreateNewApplicationDbContext();
            
            // The context is disposed when the method returns, so the setting is read once and
            // only the minutes value is kept.
            var connectionPingIntervalConfiguration = SettingsDatabaseService.FindSettingByName<ConnectionPingIntervalConfig>(context, "ConnectionPingIntervalConfig");
            ConnectionPingIntervalValueInMin = connectionPingIntervalConfiguration.IntervalValueInMin;

            // Replaces the whole set, mapping the internal ids in the ping map to numeric Ids.
            PingableDeviceTypeIds = DeviceTypesInMemoryService.FindByInternalIds(pingActionIdsDict.Keys.Select(x => x.DeviceTypeInternalId))
                .Select(x => x.Id)
                .ToHashSet();
        }

        public bool TryGetPingOperationIds(string deviceTypeInternalId, out IEnumerable<string> operationIds)
        {
            // The query is lazy and is re-run against the dictionary on each enumeration. A device
            // type with several protocols yields several ids.
            operationIds = pingActionIdsDict.Where(x => x.Key.DeviceTypeInternalId == deviceTypeInternalId).Select(x => x.Value);
            return operationIds.Any();
        }

        public bool TryGetPingOperationId(string deviceTypeInternalId, string protocolDefinitionId, out string operationId)
        {
            // Matches only the exact pair of device type internal id and protocol definition id.
            return pingActionIdsDict.TryGetValue((deviceTypeInternalId, protocolDefinitionId), out operationId);
        }

        public Dictionary<(int DeviceTypeId, string ProtocolDefinitionInternalId), List<DeviceConnectionInfo>> GetDevicesNeedingPing()
        {
            var devicesNeedingPing = new Dictionary<(int DeviceTypeId, string ProtocolDefinitionInternalId), List<DeviceConnectionInfo>>();

            var cacheManagerDevice = CacheManager.GetCacheManagerDevice();

            var deviceIds = cacheManagerDevice.GetAllDeviceIds();
            // For example, with a 15 minute interval at 12:00 the cutoff is 11:45.
            var cutoffTime = DateTimeOffset.UtcNow.AddMinutes(-ConnectionPingIntervalValueInMin);

            foreach (var deviceId in deviceIds)
            {
                var device = cacheManagerDevice.GetDeviceById(deviceId);
                // Unapproved and deleted devices are never pinged.
                if (!device.Approved || device.Deleted) continue;

                if (!PingableDeviceTypeIds.Contains(device.DeviceTypeId.Value)) continue;

                if (!device.ProtocolAdapterId.HasValue)
                {
                    Log.Warning("Skipping connection check for device {DeviceId} since protocol adapter Id is null", device.Id);
                    continue;
                }

                // The adapter lookup happens only when DirectPrint is on. A device whose adapter
                // is not found is then skipped as well.
                if (DirectPrintFeatureEnabled)
                {
                    var protocolAdapter = ProtocolAdapterInMemoryService.GetProtocolAdapterById(device.ProtocolAdapterId.Value);
                    if (protocolAdapter is null || protocolAdapter.Purpose != ProtocolAdapterPurpose.DeviceManagement) continue;
                }

                var protocolDefinition = ProtocolAdapterInMemoryService.GetProtocolDefinitionById(device.ProtocolId);
                // Grouping uses the numeric type Id and the protocol definition's internal id, so
                // one list covers one ping batch.
                var pingGroupKey = (device.DeviceTypeId.Value, protocolDefinition.InternalId);

                // Devices with no recorded check time are included, and devices checked at or
                // after the cutoff are skipped. With a 15 minute interval and a current time of 12:00, only
                // devices last checked before 11:45 are returned.
                if (device.LastConnectionCheckTime.HasValue && device.LastConnectionCheckTime.Value >= cutoffTime) continue;

                // Creates the group list on the first device that falls into that group.
                if (!devicesNeedingPing.ContainsKey(pingGroupKey))
                {
                    devicesNeedingPing[pingGroupKey] = [];
                }

                devicesNeedingPing[pingGroupKey].Add(new DeviceConnectionInfo
                {
                    Id = device.Id,
                    InternalId = device.InternalId,
                    DeviceTypeId = device.DeviceTypeId.Value,
                    ProtocolAdapterId = device.ProtocolAdapterId,
                    ProtocolInstanceId = device.ProtocolInstanceId
                });
            }

            return devicesNeedingPing;
        }
        public void SetConnectionPingInterval(int intervalInMinute)
        {
            ConnectionPingIntervalValueInMin = intervalInMinute;
        }

        public bool ShouldPingByPa(ComponentType paType)
        {
            // With a 15 minute interval and a last ping at 11:50, this returns false at 12:04 and
            // true from 12:05. Unknown adapter types return false.
            return lastPingTimeByPaType.TryGetValue(paType, out var lastPing) &&
                   DateTimeOffset.UtcNow >= lastPing.AddMinutes(ConnectionPingIntervalValueInMin);
        }

        public void UpdateLastDevicePingTimeByPa(ComponentType paType)
        {
            // TryUpdate replaces the time only if it still equals the value just read, so a
            // concurrent update wins and this one is dropped.
            if (lastPingTimeByPaType.TryGetValue(paType, out var value))
                lastPingTimeByPaType.TryUpdate(paType, DateTimeOffset.UtcNow, value);
        }

        public void SetLastAttemptedContactTimeOnFailedProtocolAdapterPing(HashSet<int> protocolAdapterIds)
        {
            // Selects every cached device attached to one of the failed adapters.
            var deviceIds = CacheManager.GetCacheManagerDevice()
                .GetDeviceIdsWhere(x => x.ProtocolAdapterId.HasValue && protocolAdapterIds.Contains(x.ProtocolAdapterId.Value));

            // One timestamp is shared by all affected devices. Setting their check time makes
            // GetDevicesNeedingPing skip them until the interval has passed.
            var utcNow = DateTimeOffset.UtcNow;
            foreach (var deviceId in deviceIds)
            {
                CacheManager.GetCacheManagerDevice().UpdateDeviceState(deviceId, null, new SyntheticDTO
                    {
                        LastConnectionCheckTime = utcNow
                    });
            }
        }

        /// <summary>
        /// No resources are held, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
