/*
 * Queues device state updates from action responses and writes them to the historical-state
 * database on one long-running background worker. IncomingDeviceStateUpdate filters responses,
 * drops them when the queue is at its configured limit, and enqueues the rest. The worker blocks
 * on the queue, opens a database context and drains up to PageSize items per scheduled database
 * operation. For each item, the rule's property filter decides which cached device properties are
 * written, computed "synthetic#" values are refreshed in the device cache, and the snapshot
 * tracker decides whether a full snapshot is stored. Insert, error and drop counts are shared with
 * a timer that logs them and resets them every minute.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Timers;

using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.Common.Telemetry;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
using Dratavo.Connect.ProtocolDefinitions.Models.State;
using Dratavo.Connect.Telemetry;
using Dratavo.Connect.TransactionEngine.Communication;

using Serilog;
using ProtocolDefinition = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.ProtocolDefinition;

namespace Dratavo.Connect.ManagementServer.Services.DataCollection;

public class DataCollectionService : IDataCollectionService
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Unbounded blocking queue; the size limit is enforced by the Count check in
    /// IncomingDeviceStateUpdate, not by the collection itself.
    /// </summary>
    private readonly BlockingCollection<InsertData> InsertToDBQueue = new();

    private readonly int LogStatsPeriodMins = 1;

    /// <summary>
    /// Names of the values SaveComputedsToCache recomputes; every entry has a matching case in
    /// GetComputedProperty, and a rule filter that names any of them triggers the recompute.
    /// </summary>
    private static readonly string[] computedProperties =
        [
            "synthetic#history_rule_id",
            "synthetic#protocol_adapter_name",
            "synthetic#protocol_instance_name",
            "synthetic#protocol_name",
            "synthetic#group_name",
            "synthetic#device_type_name",
            "synthetic#active_ip_address",
            "synthetic#new_firmware_available",
            "synthetic#active_protocol",
            "synthetic#supported_protocols"
        ];

    /// <summary>
    /// Upper bound on the items handled in one scheduled database operation, counting the item the
    /// worker already holds.
    /// </summary>
    private const int PageSize = 2500;

    private DataCollectionServiceTeleHub? teleHub;

    private readonly System.Timers.Timer LogStatsTimer;

    /// <summary>
    /// These three counters are updated with Interlocked by the worker and by ingest callers, and
    /// are read and reset by LogStats on the timer thread.
    /// </summary>
    private int InsertCounter;

    private int ErrorCounter;

    private int DropCounter;

    private readonly int MaxQueueSize;

    private readonly SnapshotTracker snapshotTracker;

    /// <summary>
    /// Plain Dictionary shared between SetCollectedProperties callers and the worker thread; every
    /// access locks on the dictionary itself.
    /// </summary>
    private readonly Dictionary<int, List<string>> rulePropertyFilters;

    public DataCollectionService(
        IHistoricalStateDatabaseService historicalStateDatabaseService,
        IProtocolAdaptersService protocolAdaptersService,
        ICacheManager cacheManager,
        IDeviceTypesInMemoryService deviceTypesInMemoryService,
        IResourceMonitor resourceMonitor,
        IActionScheduler actionScheduler,
        Telemetry.ITelemetryService telemetryService
    )
    {
        HistoricalStateDatabaseService = historicalStateDatabaseService;
        ProtocolAdaptersService = protocolAdaptersService;
        CacheManager = cacheManager;
        DeviceTypesInMemoryService = deviceTypesInMemoryService;
        ResourceMonitor = resourceMonitor;
        ActionScheduler = actionScheduler;
        MaxQueueSize = MSParameterInfo.MaxHistoricalDataDBInsertQueueSize;

        // Fires every LogStatsPeriodMins minutes (one) and keeps repeating, since a
        // System.Timers.Timer has AutoReset true by default.
        LogStatsTimer = new System.Timers.Timer(TimeSpan.FromMinutes(LogStatsPeriodMins).TotalMilliseconds);
        LogStatsTimer.Elapsed += LogStats;
        LogStatsTimer.Start();
        snapshotTracker = new SnapshotTracker();
        rulePropertyFilters = [];

        teleHub = telemetryService.GetTelemetryHub<DataCollectionServiceTeleHub>(DataCollectionServiceTeleHub.HubId);

        // The worker is started last, after every field it reads has been assigned.
        Task.Factory.StartNew(InsertToDBWorkerAsync, TaskCreationOptions.LongRunning);
    }

    private IHistoricalStateDatabaseService HistoricalStateDatabaseService { get; }
    private IProtocolAdaptersService ProtocolAdaptersService { get; }
    private ICacheManager CacheManager { get; }
    private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }
    private IResourceMonitor ResourceMonitor { get; }
    private IActionScheduler ActionScheduler { get; }

    public void IncomingDeviceStateUpdate(int deviceId, ActionResponse actionResponse, StateLite? stateLite)
    {
        if (actionResponse is null)
        {
            return;
        }

        if (!IsLoggable(deviceId, actionResponse))
        {
            return;
        }

        // When the queue already holds MaxQueueSize items, the update is discarded, counted as a
        // drop and logged, so producers are never held back by a slow database.
        if (InsertToDBQueue.Count >= MaxQueueSize)
        {
            teleHub?.CountDrops();

            Log.Warning("Historical Data queue has reached max size of {I}. Dropping data for device {DeviceId}",
                        MaxQueueSize,
                        deviceId);
            Interlocked.Increment(ref DropCounter);
            return;
        }

        // The resource counter and the queue-length metric are raised here and lowered by the
        // worker on each take, which keeps them equal to the number of items waiting.
        ResourceMonitor?.ChangeResource(ResourceTypeIds.QueuedHistoricalData, 1);
        teleHub?.EnqueueItem();

        InsertToDBQueue.Add(new InsertData
        {
            deviceId = deviceId,
            actionResponse = actionResponse,
            stateLite = stateLite
        });
    }

    /// <summary>
    /// Replaces the rule's filter list, storing it by reference, then bumps the rule's version in
    /// the snapshot tracker, which InsertToDBAsync later consults through DoesDeviceNeedSnapshot.
    /// </summary>
    public void SetCollectedProperties(int ruleId, List<string> props)
    {
        lock (rulePropertyFilters)
        {
            rulePropertyFilters[ruleId] = props;
        }
        snapshotTracker.IncrementRuleVersion(ruleId);
    }

    private async Task InsertToDBWorkerAsync()
    {
        Thread.CurrentThread.Name = nameof(InsertToDBWorkerAsync);

        // TryTake with an infinite timeout blocks until an item arrives. It returns false only
        // once adding is completed and the queue is empty, which ends the worker.
        while (InsertToDBQueue.TryTake(out var insertData, Timeout.Infinite))
        {
            // take one item
            teleHub?.DequeuedItem();
            ResourceMonitor?.ChangeResource(ResourceTypeIds.QueuedHistoricalData, -1);

            try
            {
                // The context stays open until the awaited ScheduleDbOperationAsync call returns
                // and is then disposed, so each batch gets its own context.
                using var dbContext = await HistoricalStateDatabaseService.GetDatabaseConnectionContextAsync();
                {
                    // Plan to take one more item
                    var itemsToProcess = Math.Min(PageSize, InsertToDBQueue.Count() + 1);
                    // Example: after taking one item with 3 still queued, the quota is min(2500, 3
                    // + 1) = 4, so this batch handles at most four items.
                    await ActionScheduler.ScheduleDbOperationAsync(
                        nameof(DataCollectionService),
                        async _ => await InsertToDBMultipleItemsItemsAsync(dbContext,
                                                                           itemsToProcess,
                                                                           insertData)
                    );
                }
            }
            catch (Exception e)
            {
                // Reached when opening the context or scheduling fails. The item already taken is
                // not retried, but its device is flagged through DeviceNeedsSnapshot.
                teleHub?.CountFailures();
                Log.Error(e, "failing to process historical data for device {InsertDataDeviceId}", insertData.deviceId);
                Interlocked.Increment(ref ErrorCounter);
                snapshotTracker.DeviceNeedsSnapshot(insertData.deviceId);
            }
        }
    }

    /// <summary>
    /// Processes the held item first, then keeps pulling items without waiting until either the
    /// quota reaches zero or the queue is momentarily empty. With quota 4 and 10 queued, it handles
    /// four items and leaves the rest for the worker's next turn. With quota 4 and one queued, it
    /// handles two and stops.
    /// </summary>
    private async Task InsertToDBMultipleItemsItemsAsync(DatabaseConnectionContext dbContext, int providedQuota,
                                                         InsertData insertData)
    {
        bool canProceed = true;
        int itemsInserted = 0;
        using var traces = teleHub?.StartInsertionTraces();

        try
        {
            // starts with a one item in hand
            do
            {
                Stopwatch sw = Stopwatch.StartNew();
                using var _ = teleHub?.StartInsertion();

                try
                {
                    // Quota and itemsInserted are advanced before the insert, so a failed insert
                    // still uses up quota and is counted in the SyncedItems tag.
                    providedQuota--;
                    itemsInserted++;
                    await InsertToDBAsync(dbContext, insertData);
                    Log.Debug(
                        "inserted historical data for device {InsertDataDeviceId} to DB took {SwElapsedMilliseconds}ms. queue size: {Count}",
                        insertData.deviceId, sw.ElapsedMilliseconds, InsertToDBQueue.Count);
                    Interlocked.Increment(ref InsertCounter);
                }
                catch (Exception e)
                {
                    // A failing item is logged, counted and its device flagged for a snapshot; the
                    // loop then moves on to the next item instead of ending the batch.
                    teleHub?.CountFailures();
                    Log.Error(e,
                              "failing to insert historical data for device {InsertDataDeviceId} took {SwElapsedMilliseconds}ms. queue size: {Count}",
                              insertData.deviceId,
                              sw.ElapsedMilliseconds,
                              InsertToDBQueue.Count);
                    Interlocked.Increment(ref ErrorCounter);
                    snapshotTracker.DeviceNeedsSnapshot(insertData.deviceId);
                }

                if (providedQuota == 0)
                {
                    return;
                }

                // A zero timeout makes TryTake return at once, so an empty queue ends the batch
                // instead of holding the database operation open.
                canProceed = InsertToDBQueue.TryTake(out insertData, 0);
                if (canProceed) // Current one is already counted as provided quota
                {
                    teleHub?.DequeuedItem();
                    ResourceMonitor?.ChangeResource(ResourceTypeIds.QueuedHistoricalData, -1);
                }
            } while (canProceed);
        }
        finally
        {
            // The tags are written in finally so the trace records them even when the loop exits
            // early through return.
            traces?.AddTag("ItemsLeftInQueue", InsertToDBQueue.Count());
            traces?.AddTag("SyncedItems", itemsInserted);
        }
    }

    private async Task InsertToDBAsync(DatabaseConnectionContext dbContext, InsertData insertData)
    {
        // A response without tracking info has no rule, which means no property filter and a
        // forced snapshot below.
        int? ruleId = insertData.actionResponse.ActionTrackingInfo?.RuleId;
        IDevice device = CacheManager.GetCacheManagerDevice().GetDeviceById(insertData.deviceId);

        List<string>? propNames = null;
        if (ruleId is not null)
        {
            // Expects SetCollectedProperties to have registered the rule. The indexer throws for
            // an unknown id, and the per-item catch in InsertToDBMultipleItemsItemsAsync then logs
            // and counts the failure.
            lock (rulePropertyFilters)
            {
                propNames = rulePropertyFilters[ruleId.Value];
            }
        }

        // if no filters from rule or filters contain computeds, then save properties to cache
        if (propNames is null || propNames.Intersect(computedProperties).Any())
        {
            // Computed values are refreshed in the cache before the history state is read, so the
            // read below can include them; a filter naming none of them skips this work.
            SaveComputedsToCache(device, insertData.actionResponse);
        }

        // Without a rule there is no per-rule version to compare, so every such entry is stored as
        // a snapshot.
        bool deviceNeedsSnapshot = true;

        if (ruleId is not null)
        {
            deviceNeedsSnapshot = snapshotTracker.DoesDeviceNeedSnapshot(device.Id, ruleId.Value);
        }

        if (deviceNeedsSnapshot)
        {
            Log.Debug("History for device {DeviceId} rule {RuleId} is snapshot", device.Id, ruleId);
        }

        // Reads the device's cached state through the rule filter (null when there is no rule) and
        // the snapshot flag, which is passed unchanged to AddEntryAsync.
        var propertyValues =
            CacheManager.GetCacheManagerDevice()
                        .GetDeviceStateForHistory(insertData.deviceId,
                                                  propNames,
                                                  deviceNeedsSnapshot);

        await HistoricalStateDatabaseService.AddEntryAsync(dbContext,
                                                           device,
                                                           propertyValues,
                                                           deviceNeedsSnapshot);
    }

    /// <summary>
    /// A response is stored only when it succeeded and carries a non-empty device state. On top of
    /// that, it must have no tracking info, have the DataCollection flag set, or be flagged exactly
    /// NoPersistence; everything else returns false.
    /// </summary>
    private bool IsLoggable(int deviceId, ActionResponse actionResponse)
    {
        // separate scenarios for readability
        bool loggable =
            actionResponse.ActionTrackingInfo is null
         || actionResponse.ActionTrackingInfo.ActionTrackingFlag.HasFlag(ActionTrackingFlag.DataCollection)
         || actionResponse.ActionTrackingInfo.ActionTrackingFlag == ActionTrackingFlag.NoPersistence;

        if (loggable)
        {
            if (actionResponse.Success && actionResponse.DeviceState is not null)
            {
                return !actionResponse.DeviceState.IsEmpty();
            }
        }
        return false;
    }

    /// <summary>
    /// Computes every name in computedProperties for the device and writes all of them into its
    /// cached state in one UpdateDeviceState call; null results are written as null values.
    /// </summary>
    private void SaveComputedsToCache(IDevice device, ActionResponse actionResponse)
    {
        Dictionary<string, string?> propertyValues = new Dictionary<string, string?>(computedProperties.Length);
        foreach (var computedProperty in computedProperties)
        {
            propertyValues[computedProperty] = GetComputedProperty(computedProperty, device, actionResponse);
        }

        CacheManager.GetCacheManagerDevice().UpdateDeviceState(device.Id, propertyValues);
    }

    /// <summary>
    /// Unknown names fall to default and yield null; active_protocol and protocol_name share a
    /// case, so they always return the same name.
    /// </summary>
    private string? GetComputedProperty(string propertyName, IDevice device, ActionResponse actionResponse)
    {
        switch (propertyName)
        {
            case "synthetic#history_rule_id":
                // Null when the response has no tracking info.
                return actionResponse.ActionTrackingInfo?.RuleId.ToString();
            case "synthetic#protocol_adapter_name":
                return ProtocolAdaptersService.GetProtocolAdapterById(device.ProtocolAdapterId)?.Name;
            case "synthetic#protocol_instance_name":
                return actionResponse.ProtocolInstanceAddress;
            case "synthetic#active_protocol":
            case "synthetic#protocol_name":
                return ProtocolAdaptersService.GetProtocolById(device.ProtocolId)?.Name;
            case "synthetic#supported_protocols":
                DeviceType? deviceType = DeviceTypesInMemoryService.FindById(device.DeviceTypeId);
                ProtocolDefinition? protocol = ProtocolAdaptersService.GetProtocolById(device.ProtocolId);
                List<string> supportedProtocolNamesForDevice =
                    ProtocolAdaptersService.GetSupportedProtocolNamesForDevice(deviceType, protocol);
                string concatenatedProtocolNames = string.Join(", ", supportedProtocolNamesForDevice);
                return concatenatedProtocolNames;
            case "synthetic#group_name":
                HashSet<int> allGroupIdsForDevice =
                    CacheManager.GetCacheManagerDeviceGroup().GetAllGroupIdsForDevice(device.Id);
                // Group names are sorted before joining, so groups West and East give "East,
                // West"; a device in no group gets an empty string, not null.
                string result = "";
                if (allGroupIdsForDevice.Count > 0)
                {
                    var groupNames = CacheManager.GetCacheManagerDeviceGroup()
                                                 .GetGroupsByIds(allGroupIdsForDevice)
                                                 .Select(x => x.GroupName)
                                                 .Order();
                    result = string.Join(", ", groupNames);
                }

                return result;
            case "synthetic#device_type_name":
                // An unknown device type id gives an empty string rather than null.
                string deviceTypeName = DeviceTypesInMemoryService.FindById(device.DeviceTypeId)?.Name ?? string.Empty;
                return deviceTypeName;
            case "synthetic#active_ip_address":
                return device.ActiveIpAddress;
            case "synthetic#new_firmware_available":
                return device.NewFirmwareAvailable.ToString();
            default:
                return null;
        }
    }

    /// <summary>
    /// Interlocked.Exchange reads and zeroes each counter in one step, so counts added while
    /// logging go to the next period instead of being lost. A period with no activity logs nothing.
    /// </summary>
    private void LogStats(object? source, ElapsedEventArgs e)
    {
        int inserted = Interlocked.Exchange(ref InsertCounter, 0);
        int errors = Interlocked.Exchange(ref ErrorCounter, 0);
        int drops = Interlocked.Exchange(ref DropCounter, 0);

        if (inserted == 0 && errors == 0 && drops == 0)
        {
            return;
        }

        Log.Information("Historical Data - Inserted {Inserted} records with {Errors} errors and {Dropped} dropped over approx {I} mins. Queue size: {Count}",
                        inserted,
                        errors,
                        drops,
                        LogStatsPeriodMins,
                        InsertToDBQueue.Count);
    }

    /// <summary>
    /// One queued update. actionResponse is declared nullable, but IncomingDeviceStateUpdate only
    /// enqueues non-null responses.
    /// </summary>
    internal class InsertData
    {
        public int deviceId;
        public ActionResponse? actionResponse;
        public StateLite? stateLite;
    }
}
