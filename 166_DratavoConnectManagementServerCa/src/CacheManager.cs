/*
 * Builds and runs the device, device group and activity repeat caches together, and keeps them
 * synchronised to the database. InitAsync loads the device and group caches, seeds activity
 * tracking and synthetic state for every device, then starts a background loop. Each pass of that
 * loop waits on a trigger or a 5 s interval, asks the orchestrator to sync every cache, records
 * success or failure, and always signals completion, which SyncToDBNowBlockingAsync waits on.
 * Device ids for new templates are issued from a locked counter seeded by the device cache's load.
 * The type tree lookup is one instance shared with the group cache.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Microsoft.Data.SqlClient;
using Serilog;
using Dratavo.Connect.Common.Telemetry;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Cache.Telemetry;
using Dratavo.Connect.Telemetry;
using ConnectionStatus = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ConnectionStatus;
using DeviceStatus = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.DeviceStatus;

namespace Dratavo.Connect.ManagementServer.Cache;

public class CacheManager : ICacheManager
{
    /// <summary>
    /// Reset to 0 after each successful sync and increased by one after each failed one.
    /// </summary>
    public int SyncConsecutiveFailures { get; private set; }
    private const int DbSyncFrequencyMs = 5000;
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    private CacheManagerTeleHub? teleHub;
    
    private ICacheManagerDevice cacheManagerDevice;
    private ICacheManagerDeviceGroup cacheManagerDeviceGroup;
    private ICacheDeviceActivityRepeats cacheDeviceActivityRepeats;
    private ICacheSyncScheduler cacheSyncScheduler;
    private Orchestration.CacheSyncOrchestrator<int> cacheSyncOrchestrator;

    public Orchestration.ICachesExternalSynchronization<int> CachesExternalSynchronization => cacheSyncOrchestrator;

    // Internal lookups for types & groups
    private TypeGroupTreeLookup typeGroupTreeLookup = new TypeGroupTreeLookup();

    // Synchronization to Database
    private Task? dBSyncTask;
    private bool isRunning;
    private CacheManagerSyncTrigger cacheManagerSyncTrigger = new CacheManagerSyncTrigger();

    /// <summary>
    /// Starts at construction time, so the first failure reports the seconds since the manager was
    /// created.
    /// </summary>
    DateTime lastSuccessfulSyncTime = DateTime.UtcNow;

    /// <summary>
    /// The group cache receives the same TypeGroupTreeLookup instance that UpdateTypeStructure
    /// later fills through SetTypes.
    /// </summary>
    public CacheManager
    (
        ICacheManagerDevice cacheManagerDevice,
        ICacheManagerDeviceGroup cacheManagerDeviceGroup,
        ICacheDeviceActivityRepeats cacheDeviceActivityRepeats,
        ITelemetryService? telemetryService
    )
    {
        teleHub = telemetryService?.GetTelemetryHub<CacheManagerTeleHub>("CacheManager");
        this.cacheManagerDevice = cacheManagerDevice;
        this.cacheManagerDeviceGroup = cacheManagerDeviceGroup;
        this.cacheManagerDeviceGroup.InitGroupTree(typeGroupTreeLookup);
        this.cacheDeviceActivityRepeats = cacheDeviceActivityRepeats;
        cacheSyncOrchestrator = new Orchestration.CacheSyncOrchestrator<int>();
    }
    
    /// <summary>
    /// The scheduler must be stored before the caches are initialised, because it is passed to both
    /// of them. The sync loop starts only after all devices have their synthetic state, and
    /// isRunning is set just before it so that the loop's condition holds on its first check.
    /// </summary>
    public async Task InitAsync(string dbConnectionString, List<string> syntheticProps, IDeviceInfoResolver deviceInfoResolver, ICacheSyncScheduler cacheSyncScheduler)
    {
        Log.Debug("CacheManager Init...");
        var sw = System.Diagnostics.Stopwatch.StartNew();

        this.cacheSyncScheduler = cacheSyncScheduler;
        // The value returned by the device cache seeds the counter that AddDevicesByTemplates
        // increments for new ids.
        maxDeviceId = await cacheManagerDevice.InitAsync(dbConnectionString, deviceInfoResolver, this.cacheSyncScheduler, cacheSyncOrchestrator);
        await cacheManagerDeviceGroup.InitAsync(dbConnectionString, this.cacheSyncScheduler, cacheSyncOrchestrator);
        var deviceIds = cacheManagerDevice.GetAllDeviceIds();
        cacheDeviceActivityRepeats.Initialize(deviceIds);
        
        foreach (var deviceId in deviceIds)
        {
            var device = cacheManagerDevice.GetDeviceById(deviceId);
            var syntheticState = new Dictionary<string, string>();

            // Only properties for which TryGetSynthetic succeeds are written; a device with none
            // still gets an UpdateDeviceState call with an empty dictionary.
            foreach (var prop in syntheticProps)
            {
                if (CachedDevice.TryGetSynthetic(device, prop, out var propVal))
                {
                    syntheticState[prop] = propVal!;
                }
            }

            cacheManagerDevice.UpdateDeviceState(deviceId, syntheticState);
        }

        isRunning = true;
        dBSyncTask = Task.Factory.StartNew(SyncToDBTaskBodyAsync, TaskCreationOptions.LongRunning);
        
        sw.Stop();
        Log.Information("CacheManager init took {SwElapsedMilliseconds} ms", sw.ElapsedMilliseconds);
    }

    public TypeGroupTreeLookup GetTypeGroupTreeLookup()
    {
        return this.typeGroupTreeLookup;
    }

    public ICacheManagerDevice GetCacheManagerDevice() => cacheManagerDevice;

    public ICacheManagerDeviceGroup GetCacheManagerDeviceGroup() => cacheManagerDeviceGroup;

    public ICacheDeviceActivityRepeats GetCacheDeviceActivityRepeats() => cacheDeviceActivityRepeats;

    /// <summary>
    /// The type is expanded to itself plus its child types. For example, type 3 with child type 7
    /// matches approved, non-deleted devices of type 3 or 7, and devices without a type are
    /// excluded.
    /// </summary>
    public List<int> LookupDeviceIdsByType(int deviceTypeId)
    {
        var expandedDeviceTypes = this.typeGroupTreeLookup.GetChildDeviceTypeIdsIncludeSelf(deviceTypeId);

        // Filter the devices in the device cache by filtered device types
        return this.cacheManagerDevice.GetDeviceIdsWhere(d =>
            d.Approved && !d.Deleted && d.DeviceTypeId != null && expandedDeviceTypes.Contains(d.DeviceTypeId.Value));
    }

    /// <summary>
    /// Removes the ids from all three caches, so none of them keeps a trace of the deleted devices.
    /// </summary>
    public void DeleteDevicesHard(params int[] deviceIds)
    {
        this.cacheManagerDevice.DeleteDevices(deviceIds);
        this.cacheManagerDeviceGroup.DeleteDevices(deviceIds);
        this.cacheDeviceActivityRepeats.DeleteDevices(deviceIds);
    }

    public void UpdateTypeStructure(List<(int Id, int? ParentId)> allTypes)
    {
        this.typeGroupTreeLookup.SetTypes(allTypes);
    }


    /// <summary>
    ///  Manually triggers synchronization and waits until it is done 
    /// </summary>
    public async Task SyncToDBNowBlockingAsync()
    {
        // running is an indicator that init was successfully called
        Log.Information("SyncToDBNowBlocking called");
        // isRunning is false before InitAsync finishes, so an early call returns at once instead
        // of waiting on a trigger nobody services.
        if (!isRunning)
        {
            return;
        }
        await cacheManagerSyncTrigger.TriggerSynchronizationAndWaitAsync();
        Log.Information("SyncToDBNowBlocking done");
    }


    /// <summary>
    /// syncFullyDoneAndReported starts true, so idle cycles are marked useless from the start.
    /// </summary>
    private async Task SyncToDBTaskBodyAsync()
    {
        bool syncFullyDoneAndReported = true;
        while (isRunning)
        {
            // Waits for either a manual trigger or the DbSyncFrequencyMs interval before running a
            // cycle.
            await cacheManagerSyncTrigger.WaitAndRunSynchronizationAsync(DbSyncFrequencyMs);
            try
            {
                using ITracingActivity? dbSyncTraces = teleHub?.StartTracing("DbSync");

                var sw = System.Diagnostics.Stopwatch.StartNew();

                // These start empty so that a failed sync counts as zero modified items in the
                // trace logic below.
                HashSet<int> modifiedDeviceIds = new HashSet<int>();
                HashSet<int> usersModifiedDevices = new HashSet<int>();

                try
                {
                    var results = await cacheSyncOrchestrator.SyncCachesAsync();

                    modifiedDeviceIds = results.GetResultHashSet(Orchestration.CacheContentTagId.ModifiedDevices);
                    usersModifiedDevices = results.GetResultHashSet(Orchestration.CacheContentTagId.UserModifiedDevices);

                    SyncConsecutiveFailures = 0;
                    lastSuccessfulSyncTime = DateTime.UtcNow;
                }
                catch (Exception ex)
                {
                    SyncConsecutiveFailures += 1;
                    var secondsSinceLastSuccess = DateTime.UtcNow - lastSuccessfulSyncTime;

                    // The first failure in a row is logged as a warning and later ones as errors;
                    // for example, the third consecutive failure is an error showing the seconds
                    // since the last success and a count of 3.
                    Serilog.Events.LogEventLevel logLevel = SyncConsecutiveFailures == 1 ? Serilog.Events.LogEventLevel.Warning : Serilog.Events.LogEventLevel.Error;
                    Log.Write(logLevel, ex, "SyncToDB has been failing for {FailingTimeTotalSeconds} seconds, {I} times in a row",
                        secondsSinceLastSuccess.TotalSeconds, SyncConsecutiveFailures);
                }

                sw.Stop();

                // Only cycles lasting 2 ms or more are logged.
                if (sw.ElapsedMilliseconds > 1)
                {
                    Log.Information("sync took {SwElapsedMilliseconds} ms", sw.ElapsedMilliseconds);
                }

                if (dbSyncTraces is not null)
                {
                    var modifiedItems = modifiedDeviceIds.Count + usersModifiedDevices.Count;

                    // A cycle with changes is tagged and clears the flag, and the next zero-change
                    // cycle is still tagged and sets it again. For example, counts 5, 0, 0 give a
                    // trace tagged 5, a trace tagged 0, then a trace marked useless.
                    if (modifiedItems > 0 || !syncFullyDoneAndReported)
                    {
                        // since we can only read/write in batches we need to guarantee that one sync step won't take the whole batch size
                        syncFullyDoneAndReported = modifiedItems == 0;
                        dbSyncTraces.AddTag("SyncedItems", modifiedItems);
                    }
                    else
                    {
                        dbSyncTraces.SetUseless();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches errors outside the inner sync call, such as tracing, so the loop keeps
                // running.
                Log.Error(ex, "Synchronization cycle failed");
            }
            finally
            {
                // Runs on every pass, including failed ones, so a caller blocked in
                // SyncToDBNowBlockingAsync is released each cycle.
                cacheManagerSyncTrigger.CompleteSynchronization();
            }
        }
    }

    /// <summary>
    /// Guards maxDeviceId so that concurrent template batches never get the same id.
    /// </summary>
    private object maxDeviceIdSync = new object();
    private int maxDeviceId;

    public void AddDevicesByTemplates(List<DeviceTemplate> deviceTemplates)
    {
        foreach (var deviceTemplate in deviceTemplates)
        {
            int id;

            lock (maxDeviceIdSync)
            {
                // For example, with maxDeviceId at 100, two templates receive ids 101 and 102.
                this.maxDeviceId += 1;
                id = maxDeviceId;
            }
            // The id is written back into the caller's template before it is added to the cache.
            deviceTemplate.DeviceId = id;

            this.cacheManagerDevice.AddDeviceByTemplate(deviceTemplate);

            var deviceState = new Dictionary<string, string>();
            deviceState["synthetic#device_name"] = deviceTemplate.Name;
            // The status is CertificateExpired when the template's certificate has expired and OK
            // otherwise; both are stored as enum names.
            deviceState["synthetic#device_status"] = deviceTemplate.IsCertExpired ? DeviceStatus.CertificateExpired.ToString() : DeviceStatus.OK.ToString();

            this.cacheManagerDevice.UpdateDeviceState(id, deviceState);
        }
    }

    public void UpdateDeviceActiveConnectionInfo(int deviceId, int protocolId, string protocolInternalId, 
        int? protocolInstanceId, int? protocolAdapterId, ConnectionStatus status, int? userId = null, bool isSuccessfulContact = false)
    {
        var timestamp = DateTimeOffset.UtcNow; // noted that it could potentially be different w/ the timestamp used in other part. However, we'll rely on how sql server get the timestamp for the time being
        SyntheticDTO partialState = new SyntheticDTO()
        {
            ConnectionStatus = status,
            ProtocolId = protocolId,
            ProtocolInstanceId = protocolInstanceId,
            ProtocolAdapterId = protocolAdapterId,
            ActiveProtocol = protocolInternalId
        };

        // Only a successful contact stamps the check and last-seen times, and both receive the
        // same timestamp.
        if (isSuccessfulContact)
        {
            partialState.LastConnectionCheckTime = timestamp;
            partialState.LastSeenTime = timestamp;
        }

        // Passes null for the property dictionary, so only the SyntheticDTO fields set above, plus
        // the user id, are sent.
        this.cacheManagerDevice.UpdateDeviceState(deviceId, null, partialState, userId);
    }
}
