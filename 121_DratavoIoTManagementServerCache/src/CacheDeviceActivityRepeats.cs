using System.Collections.Concurrent;
using Dratavo.IoT.Common.DataStructures;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.ManagementServer.Cache.Telemetry;
using Dratavo.IoT.Telemetry;

namespace Dratavo.IoT.ManagementServer.Cache;

/// <summary>
/// Thread safe "device activity repetition" detection library.
/// Allow for "no activity chain" per device detection.
/// </summary>
public class CacheDeviceActivityRepeats(ITelemetryService telemetryService)
    : ICacheDeviceActivityRepeats
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);
    private readonly ActivityRepeatCacheTeleHub? teleHub = telemetryService.GetTelemetryHub<ActivityRepeatCacheTeleHub>("ActivityRepeatCache");
    /// <summary>
    /// One bounded queue per device id; each queue keeps per-item occurrence counts so a repeat
    /// check does not scan the whole queue.
    /// </summary>
    private readonly ConcurrentDictionary<int, FixedSizeConcurrentQueueWithCounts<DeviceActivityCacheItem>> activityDictionary = new();
    private int maxQueueSizePerDevice;
    private int maxRepeats;
    private readonly object idLock = new object();
    private uint maxChainId;

    /// <summary>
    /// Call before Initialize and before any activity is reported: queues already created keep the
    /// size they were built with, and a maxRepeats of 0 makes every check report the limit reached.
    /// </summary>
    public void Configure(int maxQueueSizePerDevice, int maxRepeats)
    {
        this.maxQueueSizePerDevice = maxQueueSizePerDevice;
        this.maxRepeats = maxRepeats;
    }


    /// <summary>
    /// Preallocate queues for given device ids. Otherwise those queues are created lazy on demand.
    /// </summary>
    public void Initialize(IEnumerable<int> deviceIds)
    {
        Log.Debug($"CacheDeviceActivityRepeats created. max queue size = {maxQueueSizePerDevice}; max repeats = {maxRepeats}");

        // Returning early on an empty list is harmless because queues are still created lazily by
        // TrackDeviceActivity.
        if (deviceIds == null || !deviceIds.Any())
        {
            Log.Info("No device ids in the list provided to device activity cache");
            return;
        }

        foreach (var deviceId in deviceIds)
        {
            // TryAdd keeps an existing queue, so a second Initialize does not reset history
            // already collected.
            activityDictionary.TryAdd(deviceId, new (maxQueueSizePerDevice));
        }
    }

    /// <summary>
    /// For given collection of device ids decide,
    /// if which device id(s), for given activity, has reached "no activity chain" limit.
    /// </summary>
    /// <returns>Collection of device id(s) for which given "activityId" now has reached maximum repetitions.</returns>
    public List<int> OnDeviceActivity(IEnumerable<int> deviceIds, DeviceActivityCacheItem item)
    {
        var deviceIdsWithRepeatLimitReached = new List<int>();

        foreach (var deviceId in deviceIds)
        {
            // The check and the enqueue are separate steps, so two concurrent calls for the same
            // device and item can both pass the check and push the count past maxRepeats.
            if (IsRepeatLimitReached(deviceId, item))
            {
                deviceIdsWithRepeatLimitReached.Add(deviceId);
            }
            else
            {
                TrackDeviceActivity(deviceId, item);
            }
        }

        if (deviceIdsWithRepeatLimitReached.Count > 0)
        {
            // Only the first five ids are logged to keep the line short on large batches.
            Log.Debug($"Activity {item} repetitions limit reached for device Ids = {deviceIdsWithRepeatLimitReached.Take(5).ToCommaSeparated()}...");
        }

        return deviceIdsWithRepeatLimitReached;
    }

    private void TrackDeviceActivity(int deviceId, DeviceActivityCacheItem item)
    {
        // The factory may run more than once under contention, but GetOrAdd stores only one queue
        // per device.
        var queue = activityDictionary.GetOrAdd(deviceId, _ => { return new (maxQueueSizePerDevice); });
        queue.Enqueue(item);
    }

    /// <summary>
    /// Unknown devices count as zero, so a device with no queue never reaches the limit.
    /// </summary>
    public int Count(int deviceId, DeviceActivityCacheItem activityId)
    {
        if (activityDictionary.TryGetValue(deviceId, out var queue))
        {
            return queue.CountOccurrence(activityId);
        }

        return 0;
    }

    /// <summary>
    /// With maxRepeats 3, the fourth identical activity is the first one refused, because three
    /// copies are already queued.
    /// </summary>
    private bool IsRepeatLimitReached(int deviceId, DeviceActivityCacheItem item)
    {
        var repeatLimitReached = Count(deviceId, item) >= maxRepeats;
        if (repeatLimitReached)
        {
            teleHub?.OnRepeatLimitReached();
        }

        return repeatLimitReached;
    }

    public void DeleteDevices(int[] deviceIds)
    {
        // Activity for a deleted id later recreates an empty queue through TrackDeviceActivity.
        activityDictionary.RemoveMany(deviceIds);
    }

    /// <summary>
    /// This generator is unique across activity chains.
    /// While the generator can roll over and re-use the same number eventually, it's unique for reasonable N in the 100s of millions,
    /// which is sufficient to guarantee that this activity id number won't repeat for a time longer than the timespans we write into solr,
    /// which are on the order of a couple of days.
    /// </summary>
    /// <returns>Next id</returns>
    public uint GetChainId()
    {
        lock (idLock)
        {
            // This is the rollover case. When done, re-set everything and start over.
            if (this.maxChainId == uint.MaxValue)
            {
                this.maxChainId = 0;
                this.activityDictionary.Clear();
            }

            // Ids start at 1; 0 is never returned, including right after a rollover.
            this.maxChainId++;

            teleHub?.OnChainIdGenerated(maxChainId);

            return this.maxChainId;
        }
    }
}
