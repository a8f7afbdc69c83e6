/*
 * Ties together four caches (devices, device state, device groups and activity repeats), loads
 * them from the database in InitAsync, seeds each device's state with its synthetic properties,
 * then starts a long-running loop that pushes changes back to the database. The loop waits on a
 * shared sync trigger with a 5000 ms interval, runs one sync pass and raises OnAfterSyncToDb with
 * the ids it touched. SyncToDBNowBlockingAsync uses the same trigger to force a pass and wait for
 * it. The SetSynth methods write a value to the device cache and then copy it into device state
 * under a "synthetic#" key, passing the same userId to both, so both caches hold the same value.
 * InitAsync must run first: it supplies maxDeviceId for new devices and sets isRunning.
 */
using System.Diagnostics;
using System.Reflection;
using Serilog;
using Serilog.Events;
using Dratavo.IoT.Common.Telemetry;
using Dratavo.IoT.ManagementServer.Cache.Telemetry;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Cache
{
    public class CacheManager : ICacheManager
    {
        /// <summary>
        /// Interval handed to the sync trigger on each pass of the background loop.
        /// </summary>
        private const int DbSyncFrequencyMs = 5000;
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
        private CacheManagerTeleHub? teleHub;
        private ICacheManagerDevice cacheManagerDevice;
        private ICacheManagerDeviceState cacheManagerDeviceState;
        private ICacheManagerDeviceGroup cacheManagerDeviceGroup;
        private ICacheDeviceActivityRepeats cacheDeviceActivityRepeats;
        private Task? dBSyncTask;
        /// <summary>
        /// Set only in InitAsync and checked by the loop; while it is false,
        /// SyncToDBNowBlockingAsync returns at once instead of waiting for a pass.
        /// </summary>
        private bool isRunning;
        /// <summary>
        /// Starts as the value returned by the device cache's InitAsync; AddDevicesByTemplates
        /// raises it under maxDeviceIdSync to hand out new ids.
        /// </summary>
        private int maxDeviceId = 0;
        public event OnAfterSyncToDbDelegate? OnAfterSyncToDb;

        /// <summary>
        /// Reset to 0 after a full sync pass and raised by one for each failed pass; the first
        /// failure logs a Warning and each later one in the streak logs an Error.
        /// </summary>
        public int SyncConsecutiveFailures { get; private set; }
        private TypeGroupTreeLookup typeGroupTreeLookup = new ();
        private CacheManagerSyncTrigger cacheManagerSyncTrigger = new ();
        /// <summary>
        /// Starts at construction time, so a failure before any successful pass reports its
        /// duration from when the manager was built.
        /// </summary>
        private DateTime lastSuccessfulSyncTime = DateTime.UtcNow;
        private object maxDeviceIdSync = new object();

        public CacheManager(
            ICacheManagerDeviceState cacheManagerDeviceState,
            ICacheManagerDevice cacheManagerDevice,
            ICacheManagerDeviceGroup cacheManagerDeviceGroup,
            ICacheDeviceActivityRepeats cacheDeviceActivityRepeats,
            ITelemetryService telemetryService)
        {
            // telemetryService may be null here, which leaves teleHub null; the sync loop then
            // skips all tracing and tagging.
            teleHub = telemetryService?.GetTelemetryHub<CacheManagerTeleHub>(nameof(CacheManager));
            this.cacheManagerDeviceState = cacheManagerDeviceState;
            this.cacheManagerDevice = cacheManagerDevice;
            this.cacheManagerDeviceGroup = cacheManagerDeviceGroup;
            // The group cache gets this same lookup instance, which UpdateTypeStructure fills and
            // LookupDeviceIdsByType reads.
            this.cacheManagerDeviceGroup.InitGroupTree(typeGroupTreeLookup);
            this.cacheDeviceActivityRepeats = cacheDeviceActivityRepeats;
        }

        public async Task InitAsync(string dbConnectionString, List<string> syntheticProps, IDeviceInfoResolver deviceInfoResolver, IDynamicPropertyValueInterceptor dynamicPropertyValueInterceptor, ICacheSyncScheduler cacheSyncScheduler)
        {
            Log.Debug("CacheManager Init...");
            var sw = Stopwatch.StartNew();

            // Device cache goes first because it returns the highest device id and holds the
            // devices that the seeding loop below reads.
            this.maxDeviceId = await this.cacheManagerDevice.InitAsync(dbConnectionString, deviceInfoResolver, cacheSyncScheduler);
            await this.cacheManagerDeviceState.InitAsync(dbConnectionString, dynamicPropertyValueInterceptor, cacheSyncScheduler);
            await this.cacheManagerDeviceGroup.InitAsync(dbConnectionString, cacheSyncScheduler);

            // pre-populate the inactivity cache with device ids.
            var allDeviceIds = cacheManagerDevice.GetAllDeviceIds();
            // Creates a repeat-tracking queue for every known device up front rather than on first
            // activity.
            cacheDeviceActivityRepeats.Initialize(allDeviceIds);

            // For each device, collects only the requested synthetic properties that
            // TryGetSynthetic can produce and writes them into state with no user id.
            foreach (var id in allDeviceIds)
            {
                IDevice deviceById = cacheManagerDevice.GetDeviceById(id);
                var props = new Dictionary<string, string>();
                foreach (var propName in syntheticProps)
                {
                    if (CachedDevice.TryGetSynthetic(deviceById, propName, out var value))
                    {
                        props[propName] = value;
                    }
                }
                cacheManagerDeviceState.UpdateDeviceState(id, props, null);
            }

            // Set before the task starts so the loop's while check passes on its first run.
            isRunning = true;
            dBSyncTask = Task.Factory.StartNew(SyncToDBTaskBodyAsync, TaskCreationOptions.LongRunning);
            sw.Stop();
            Log.Information("CacheManager init took {SwElapsedMilliseconds} ms", sw.ElapsedMilliseconds);
        }

        public TypeGroupTreeLookup GetTypeGroupTreeLookup()
        {
            return this.typeGroupTreeLookup;
        }

        public ICacheManagerDeviceState GetCacheManagerDeviceState()
        {
            return this.cacheManagerDeviceState;
        }

        public ICacheManagerDevice GetCacheManagerDevice()
        {
            return this.cacheManagerDevice;
        }

        public ICacheManagerDeviceGroup GetCacheManagerDeviceGroup()
        {
            return this.cacheManagerDeviceGroup;
        }

        public ICacheDeviceActivityRepeats GetCacheDeviceActivityRepeats()
        {
            return this.cacheDeviceActivityRepeats;
        }

        /// <summary>
        /// Get devices assigned/enrolled to given device type (including its child types).
        /// </summary>
        public List<int> LookupDeviceIdsByType(int deviceTypeId)
        {
            var expandedDeviceTypes = typeGroupTreeLookup.GetChildDeviceTypeIdsIncludeSelf(deviceTypeId);
            // Example: if type 3 has child type 7, expandedDeviceTypes is {3, 7} and only
            // approved, non-deleted devices of type 3 or 7 are returned; devices with no type
            // never match.
            var deviceLst = this.cacheManagerDevice.GetDeviceIdsWhere(d => d.Approved && !d.Deleted && d.DeviceTypeId != null && expandedDeviceTypes.Contains(d.DeviceTypeId.Value));
            return deviceLst;
        }

        public void DeleteDevicesHard(params int[] deviceIds)
        {
            // Each of the four caches drops the ids, including the activity-repeat queues, so a
            // later device reusing an id does not inherit old state.
            this.cacheManagerDevice.DeleteDevices(deviceIds);
            this.cacheManagerDeviceGroup.DeleteDevices(deviceIds);
            this.cacheManagerDeviceState.DeleteDevices(deviceIds);
            this.cacheDeviceActivityRepeats.DeleteDevices(deviceIds);
        }

        public void UpdateTypeStructure(List<(int Id, int? ParentId)> allTypes)
        {
            // Replaces the tree that later LookupDeviceIdsByType calls expand types against.
            typeGroupTreeLookup.SetTypes(allTypes);
        }
        
        public async Task SyncToDBNowBlockingAsync()
        {
            Log.Information("SyncToDBNowBlocking called");
            if (!this.isRunning) 
            { 
                return;
            }

            // The loop's finally block always calls CompleteSynchronization, so a pass that throws
            // still ends with completion.
            await cacheManagerSyncTrigger.TriggerSynchronizationAndWaitAsync();

            Log.Information("SyncToDBNowBlocking done");
        }

        private async Task SyncToDBTaskBodyAsync()
        {
            // True when the last tagged trace had zero items. Example: passes with 4, 0, 0 items
            // are tagged 4, tagged 0 and then marked useless, so the trace shows the return to
            // idle once and then stops.
            var syncFullyDoneAndReported = true; // So it doesn't log forever
            
            while (this.isRunning)
            {
                // Returns either when the interval passes or when SyncToDBNowBlockingAsync
                // triggers a pass.
                await cacheManagerSyncTrigger.WaitAndRunSynchronizationAsync(DbSyncFrequencyMs);
                
               
                try
                {
                    // Disposed at the end of each pass, including when the pass exits early
                    // through continue.
                    using var dbSyncTraces = teleHub?.StartTracing("DbSync");
                    var sw = Stopwatch.StartNew();
                    var modifiedDeviceIds = new HashSet<int>();
                    var usersModifiedDevices = new HashSet<int>();
                    
                    try
                    {
                        // Syncs run in a fixed order: state, state users, devices, device users,
                        // groups. If one throws, the later ones are skipped for this pass, but ids
                        // already gathered are still reported below.
                        modifiedDeviceIds.UnionWith(await this.cacheManagerDeviceState.SyncUpToDBAsync());
                        usersModifiedDevices.UnionWith(await this.cacheManagerDeviceState.FlushUsersAsync());
                        
                        modifiedDeviceIds.UnionWith(await this.cacheManagerDevice.SyncUpToDBAsync());
                        usersModifiedDevices.UnionWith(await this.cacheManagerDevice.FlushUsersAsync());
                        
                        var modifiedDeviceGroups = await this.cacheManagerDeviceGroup.SyncUpToDBAsync();
                        // Only the device ids from the group sync are merged; nothing else in its
                        // result is used here.
                        modifiedDeviceIds.UnionWith(modifiedDeviceGroups.DeviceModifieds);
                        
                        SyncConsecutiveFailures = 0;
                        lastSuccessfulSyncTime = DateTime.UtcNow;
                    }
                    catch (Exception e)
                    {
                        SyncConsecutiveFailures++;
                        // Example: last success at 10:00:00 and now 10:00:15 gives 15 seconds in
                        // the log message.
                        var failingTimeTotal = DateTime.UtcNow - this.lastSuccessfulSyncTime;
                        var logLevel = this.SyncConsecutiveFailures == 1 ? LogEventLevel.Warning : LogEventLevel.Error;

                        Log.Write(logLevel, e, "SyncToDB has been failing for {FailingTimeTotalSeconds} seconds, {I} times in a row",
                            failingTimeTotal.TotalSeconds, this.SyncConsecutiveFailures);
                    }
                    
                    sw.Stop();
                    if (sw.ElapsedMilliseconds > 1) // Don't log if it took 1 millisecond or less, which means it did nothing
                    {
                        Log.Information("sync took {SwElapsedMilliseconds} ms", sw.ElapsedMilliseconds);
                    }

                    // Fires only when device ids changed; a pass that changed only user data
                    // raises no event.
                    if (modifiedDeviceIds.Count > 0)
                    {
                        OnAfterSyncToDb?.Invoke(modifiedDeviceIds.ToList(), usersModifiedDevices.ToList());
                    }

                    // Without a telemetry hub there is no trace to tag, so the rest of the
                    // reporting is skipped.
                    if (dbSyncTraces is null)
                    {
                        continue;
                    }
                    
                    var syncedItemsCount = modifiedDeviceIds.Count + usersModifiedDevices.Count;
                    if (syncedItemsCount > 0 || !syncFullyDoneAndReported)
                    {
                        syncFullyDoneAndReported = syncedItemsCount == 0;
                        dbSyncTraces.AddTag("SyncedItems", syncedItemsCount);
                    }
                    else
                    {
                        dbSyncTraces.SetUseless();
                    }
                    
                }
                catch (Exception e)
                {
                    Log.Error(e, "Synchronization cycle failed");
                }
                finally
                {
                    // Always signals completion so a caller waiting in SyncToDBNowBlockingAsync is
                    // released even after an error.
                    cacheManagerSyncTrigger.CompleteSynchronization();
                }

                
            }
        }

        public void AddDevicesByTemplates(List<DeviceTemplate> deviceTemplates)
        {
            foreach (var deviceTemplate in deviceTemplates)
            {
                int deviceId;
                lock (this.maxDeviceIdSync)
                {
                    // Increments before assigning, so if maxDeviceId is 41 the new device gets 42.
                    // The lock keeps concurrent callers from receiving the same id.
                    deviceId = ++this.maxDeviceId;
                }
                deviceTemplate.DeviceId = deviceId;

                this.cacheManagerDevice.AddDeviceByTemplate(deviceTemplate);
                // Status depends on the template's certificate flag; passing a null user id marks
                // the change as made by the system.
                this.SetSynthDeviceStatus(deviceId, deviceTemplate.IsCertExpired ? DeviceStatus.NotActiveDueExpiredCertificate : DeviceStatus.Active, null);
                this.SetSynthName(deviceId, deviceTemplate.Name, null);
            }
        }

        public DateTimeOffset? GetSynthLastConnectionCheckTime(int deviceId)
        {
            return this.cacheManagerDevice.GetLastConnectionCheckTime(deviceId);
        }
        
        public void SetSynthLastConnectionCheckTime(int deviceId, DateTimeOffset? dto, int? userId)
        {
            this.cacheManagerDevice.SetLastConnectionCheckTime(deviceId, dto, userId);
            // The state copy is stored as text under its synthetic key so that state lookups see
            // the same value as the device cache.
            this.cacheManagerDeviceState.UpdateDevicesStateProperty("synthetic#last_connection_check_time", dto.ToString(), [deviceId], userId);
        }
        
        public DateTimeOffset? GetSynthLastSeenTime(int deviceId)
        {
            return this.cacheManagerDevice.GetLastSeenTime(deviceId);
        }
        
        public void SetSynthLastSeenTime(int deviceId, DateTimeOffset? dto, int? userId)
        {
            this.cacheManagerDevice.SetLastSeenTime(deviceId, dto, userId); 
            this.cacheManagerDeviceState.UpdateDevicesStateProperty("synthetic#last_seen_time", dto.ToString(), [deviceId], userId);
        }
        
        public DateTimeOffset? GetSynthLastConnectionUpdateTime(int deviceId)
        {
            return this.cacheManagerDevice.GetLastConnectionUpdateTime(deviceId);
        }
        
        public void SetSynthLastConnectionUpdateTime(int deviceId, DateTimeOffset? dto, int? userId)
        {
            this.cacheManagerDevice.SetLastConnectionUpdateTime(deviceId, dto, userId);
            this.cacheManagerDeviceState.UpdateDevicesStateProperty("synthetic#last_connection_update_time", dto.ToString(), [deviceId], userId); 
        }

        public ConnectionStatus GetSynthConnectionStatus(int deviceId)
        {
            return this.cacheManagerDevice.GetConnectionStatus(deviceId);
        }
        
        public void SetSynthConnectionStatus(int deviceId, ConnectionStatus conn, int? userId)
        {
            this.cacheManagerDevice.SetConnectionStatus(deviceId, conn, userId);
            this.cacheManagerDeviceState.UpdateDevicesStateProperty("synthetic#connection_status", conn.ToString(), [deviceId], userId);
        }
        
        public ComplianceStatus GetSynthComplianceStatus(int deviceId)
        {
            return this.cacheManagerDevice.GetComplianceStatus(deviceId);
        }
        
        public void SetSynthComplianceStatus(int deviceId, ComplianceStatus conn, int? userId)
        {
            this.cacheManagerDevice.SetComplianceStatus(deviceId, conn, userId);
            this.cacheManagerDeviceState.UpdateDevicesStateProperty("synthetic#compliance_status", conn.ToString(), [deviceId], userId); 
        }
        
        public DeviceStatus GetSynthDeviceStatus(int deviceId)
        {
            return this.cacheManagerDevice.GetDeviceStatus(deviceId);
        }
        
        public void SetSynthDeviceStatus(int deviceId, DeviceStatus stat, int? userId)
        {
            this.cacheManagerDevice.SetDeviceStatus(deviceId, stat, userId);
            this.cacheManagerDeviceState.UpdateDevicesStateProperty("synthetic#device_status", stat.ToString(), [deviceId], userId); 
        }

        public string GetSynthName(int deviceId)
        {
            return this.cacheManagerDevice.GetName(deviceId);
        }

        public void SetSynthName(int deviceId, string name, int? userId)
        {
            // Example: a 200-character name is cut to its first 150 characters, and that shortened
            // name goes to both caches.
            if (name.Length > 150)
            {
                name = name[..150];
            }
            
            this.cacheManagerDevice.SetName(deviceId, name, userId);
            this.cacheManagerDeviceState.UpdateDevicesStateProperty("synthetic#device_name", name, [deviceId], userId);
        }

        public string? GetSyntActiveIpAddress(int deviceId)
        {
            return this.cacheManagerDevice.GetActiveIpAddress(deviceId);
        }

        public bool SetSynthActiveIpAddress(int deviceId, string value, int? userId)
        {
            this.cacheManagerDevice.SetActiveIpAddress(deviceId, value, userId);

            var props = new Dictionary<string, string> {
                ["synthetic#active_ip_address"] = value
            };
            // Returns true only when UpdateDeviceState's result contains at least one element; the
            // other setters return nothing.
            return this.cacheManagerDeviceState.UpdateDeviceState(deviceId, props, userId).Any();
        }

        public bool GetSynthNewFirmwareAvailable(int deviceId)
        {
            return this.cacheManagerDevice.GetNewFirmwareAvailable(deviceId);
        }

        public void SetSynthNewFirmwareAvailable(int deviceId, bool value, int? userId)
        {
            this.cacheManagerDevice.SetNewFirmwareAvailable(deviceId, value, userId);
            this.cacheManagerDeviceState.UpdateDevicesStateProperty("synthetic#new_firmware_available", value.ToString(), [deviceId], userId);
        }
        
        public void UpdateDeviceActiveConnectionInfo(int deviceId, int protocolId, string protocolInternalId, int? protocolInstanceId, int? protocolAdapterId, ConnectionStatus status, int? userId = null)
        {
            // Sets connection status and protocol ids, then stamps the connection check and update
            // times with the same 'now'. The last-seen time moves only for a connected status.
            this.SetSynthConnectionStatus(deviceId, status, userId);
            this.cacheManagerDevice.SetProtocolId(deviceId, protocolId, userId);
            this.cacheManagerDevice.SetProtocolInstanceId(deviceId, protocolInstanceId, userId);
            this.cacheManagerDevice.SetProtocolAdapterId(deviceId, protocolAdapterId, userId);
            
            var now = DateTimeOffset.UtcNow;
            
            this.SetSynthLastConnectionCheckTime(deviceId, now, userId);
            this.SetSynthLastConnectionUpdateTime(deviceId, now, userId);
            
            if (IsValidToUpdateLastContactTime(status))
            {
                this.SetSynthLastSeenTime(deviceId, now, userId);
            }

            // The protocol's internal id is stored only in device state, not in the device cache.
            this.cacheManagerDeviceState.UpdateDevicesStateProperty("synthetic#active_protocol", protocolInternalId, [deviceId], userId);
        }
        
        private static bool IsValidToUpdateLastContactTime(ConnectionStatus connectionStatus)
        {
            // HasFlag is true whenever the Connected bit is set, even if other flags are set with
            // it.
            return connectionStatus.HasFlag(ConnectionStatus.Connected);
        }
    }
}
