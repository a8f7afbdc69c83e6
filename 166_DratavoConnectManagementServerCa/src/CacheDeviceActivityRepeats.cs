/*
 * Tracks, per device, a queue of recent activity items so that an activity repeated too often can
 * be reported instead of recorded again. Configure sets the queue size and repeat limit,
 * Initialize creates a queue for each known device, and OnDeviceActivity counts each item against
 * maxRepeats before enqueueing it. GetChainId hands out increasing chain ids under a lock, and
 * when the counter wraps it also empties every device queue. Telemetry counts limit hits and
 * generated ids when the hub is available.
 */
using System.Collections.Concurrent;
using System.Reflection;
using Dratavo.Connect.Common.DataStructures;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.Telemetry;
using Dratavo.Connect.ManagementServer.Cache.Telemetry;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Cache;

public class CacheDeviceActivityRepeats
(
    ITelemetryService telemetryService
)
    : ICacheDeviceActivityRepeats
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);
    private readonly ActivityRepeatCacheTeleHub? teleHub = telemetryService.GetTelemetryHub<ActivityRepeatCacheTeleHub>("ActivityRepeatCache");
    /// <summary>
    /// Keyed by device id; each queue is built with the maxQueueSizePerDevice value current at the
    /// moment it is created.
    /// </summary>
    private readonly ConcurrentDictionary<int, FixedSizeConcurrentQueueWithCounts<DeviceActivityCacheItem>> activityDictionary = new();
    private int maxQueueSizePerDevice;
    private int maxRepeats;
    private uint maxChainId;
    private readonly object idLock = new();

    /// <summary>
    /// Must run before Initialize, because Initialize reads both fields; until then they are 0, and
    /// a maxRepeats of 0 makes every Count satisfy the limit.
    /// </summary>
    public void Configure(int maxQueueSizePerDevice, int maxRepeats)
    {
        this.maxQueueSizePerDevice = maxQueueSizePerDevice;
        this.maxRepeats = maxRepeats;
    }

    public void Initialize(IEnumerable<int> deviceIds)
    {
        Log.Debug(
            $"{nameof(CacheDeviceActivityRepeats)} created. max queue size = {maxQueueSizePerDevice}; max repeats = {maxRepeats}");

        if (deviceIds == null || !deviceIds.Any())
        {
            Log.Info("No device ids in the list provided to device activity cache");
            return;
        }

        foreach (var deviceId in deviceIds)
        {
            activityDictionary.TryAdd(deviceId, new FixedSizeConcurrentQueueWithCounts<DeviceActivityCacheItem>(maxQueueSizePerDevice));
        }
    }

    /// <summary>
    /// For each device the item is first counted and only enqueued if still under the limit, so a
    /// device that hit the limit gets no further copy. Example with maxRepeats 3: a device already
    /// holding the item three times is returned, while one holding it twice gets a third copy and
    /// is not returned.
    /// </summary>
    public List<int> OnDeviceActivity(IEnumerable<int> deviceIds, DeviceActivityCacheItem item) 
    {
        var repeatLimitReached = new List<int>();

        foreach(var deviceId in deviceIds)
        {
            if(IsRepeatLimitReached(deviceId, item))
            {
                repeatLimitReached.Add(deviceId);
                continue;
            }

            TrackDeviceActivity(deviceId, item);
        }

        if (repeatLimitReached.Count > 0)
        {
            // Only the first five ids are written to the log to keep the line short on large
            // batches.
            Log.Debug($"Activity {item} repetitions limit reached for device Ids = {repeatLimitReached.Take(5).ToCommaSeparated()}...");
        }
        return repeatLimitReached;
    }

    private void TrackDeviceActivity(int deviceId, DeviceActivityCacheItem item)
    {
        // GetOrAdd covers devices not passed to Initialize and devices whose queue was removed by
        // DeleteDevices or by a chain id wrap.
        var queueWithCount = activityDictionary.GetOrAdd(deviceId, 
            _ => new FixedSizeConcurrentQueueWithCounts<DeviceActivityCacheItem>(maxQueueSizePerDevice));
        queueWithCount.Enqueue(item);
    }

    public int Count(int deviceId, DeviceActivityCacheItem activityId)
    {
        if (activityDictionary.TryGetValue(deviceId, out var queueWithCount))
        {
            return queueWithCount.CountOccurrence(activityId);
        }
        // Unknown devices count as zero occurrences, so they never reach the limit on their first
        // activity.
        return 0;
    }

    private bool IsRepeatLimitReached(int deviceId, DeviceActivityCacheItem item)
    {
        var result = Count(deviceId, item) >= maxRepeats;
        if (result)
        {
            teleHub?.OnRepeatLimitReached();
        }
        return result;
    }

    public void DeleteDevices(int[] deviceIds) => activityDictionary.RemoveMany(deviceIds);


    /// <summary>
    /// The counter starts at 0 and is incremented before use, so 0 is never returned. At
    /// uint.MaxValue it restarts at 0 and returns 1; the activity queues are cleared at that point,
    /// so repeat counts start again from empty.
    /// </summary>
    public uint GetChainId()
    {
        lock(idLock)
        {
            if (maxChainId == uint.MaxValue)
            {
                maxChainId = 0;
                activityDictionary.Clear();
            }
            maxChainId++;
            teleHub?.OnChainIdGenerated(maxChainId);
            return maxChainId;
        }
    }
}
