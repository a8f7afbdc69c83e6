/*
 * Tracks which action request ids belong to which result callback, so that results arriving by
 * request id reach the right handlers. LinkRequestIdsToResultCallback creates or reuses one
 * container per callback id and maps each listed request id to it in a second dictionary.
 * TryDeliverActionResultAsync later looks up a request id and triggers that container's callback.
 * CallbackDisposedHandler drops a container and its request-id mappings, and a timer started by
 * Run calls it for containers past their expiration time. Telemetry is recorded only after Run,
 * because the hub is fetched there and every use of it is null-conditional.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Serilog;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

public class ActionResultTracker : ActionResultCallbackBase.ActionTrackerBase, IActionResultTracker
{
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    // Health report timer period
    const int healthStateTimerPeriodMs = 600000;

    // Maximum life expectancy of a callback container.
    // A callback container shouldn't exist for longer then the time that action requests life.
    // Otherwise it'll be considered stuck.
    // Used by default; when the action scheduler queue timeout is configured, twice that timeout is used instead.
    const int defaultCallbackContainerExpirationTimeMin = 3 * 720;

    // Map of callback ids to their container
    private readonly ConcurrentDictionary<uint, ActionResultCallbackContainer> callbackIdToCallbackContainers;

    // Map of action request ids to their callback container
    private readonly ConcurrentDictionary<uint, ActionResultCallbackContainer> requestIdToCallbackContainers;

    private Timer healthStateTimer;
    private ITelemetryService telemetryService;
    private ActionTrackingTeleHub teleHub;
    private readonly int callbackContainerExpirationTimeMin;

    public ActionResultTracker(ITelemetryService telemetryService, IOptions<ActionSchedulerConfig> configOption)
    {
        callbackIdToCallbackContainers = new ConcurrentDictionary<uint, ActionResultCallbackContainer>();
        requestIdToCallbackContainers = new ConcurrentDictionary<uint, ActionResultCallbackContainer>();

        // Example: a QueueTimeoutMin of 60 gives 120 minutes. With no value configured, the
        // default is 3 * 720 = 2160 minutes, or 36 hours.
        callbackContainerExpirationTimeMin = (configOption?.Value?.QueueTimeoutMin != null)
            ? 2 * configOption.Value.QueueTimeoutMin.Value
            : defaultCallbackContainerExpirationTimeMin;

        this.telemetryService = telemetryService;
    }

    public void Run()
    {
        teleHub = telemetryService.GetTelemetryHub<ActionTrackingTeleHub>(ActionTrackingTeleHub.HubId);
        // The ??= keeps a repeated Run from starting a second timer. The first tick comes 600000
        // ms (ten minutes) after start, then every ten minutes.
        healthStateTimer ??= new Timer(HealthStateTimerHandler, null, healthStateTimerPeriodMs, healthStateTimerPeriodMs);
    }

    public void Dispose()
    {
        // Only stops the health timer; tracked containers and mappings stay in place.
        if (healthStateTimer != null)
        {
            healthStateTimer.Dispose();
            healthStateTimer = null;
        }
    }

    public Task TryDeliverActionResultAsync(ActionResultCallback actionResultCallback, ActionResultContext resultContext)
    {
        // Unlike the request-id overload, a null callback is a no-op, and exceptions from the
        // handlers are not caught here.
        return actionResultCallback == null ? Task.CompletedTask : actionResultCallback.TriggerCallbackHandlersAsync(resultContext);
    }

    public void LinkRequestIdsToResultCallback(ActionResultCallback callback, IEnumerable<uint> requestIds)
    {
        if (callback == null)
        {
            return;
        }

        // An existing container is returned unchanged, so its expiration time stays fixed from the
        // first link, and CallbackRegistered counts only new containers.
        var container = callbackIdToCallbackContainers.AddOrUpdate(
            callback.CallbackId,
            id =>
            {
                teleHub?.CallbackRegistered();
                return new ActionResultCallbackContainer(callback, callbackContainerExpirationTimeMin);
            },
            (id, container) =>
            {
                return container;
            });

        LinkResultHandler(callback);

        // Locking the id set serializes this loop with CallbackDisposedHandler's walk over the
        // same set.
        lock (container.AssociatedRequestIds)
        {
            foreach (var requestId in requestIds)
            {
                container.AssociatedRequestIds.Add(requestId);
                // TryAdd keeps the first container for a request id that is already mapped;
                // telemetry counts only ids newly mapped here.
                if (requestIdToCallbackContainers.TryAdd(requestId, container))
                {
                    teleHub?.RequestIdRegistered();
                }
            }
        }
    }

    public async Task TryDeliverActionResultAsync(uint relatedRequestId, ActionResultContext resultContext)
    {
        // An unknown request id is ignored without logging. Delivery leaves the mapping in place,
        // so later results for the same id reach the callback again until it is disposed or
        // expires.
        if (requestIdToCallbackContainers.TryGetValue(relatedRequestId, out var callbackContainer))
        {
            try
            {
                if (callbackContainer.Callback == null)
                {
                    Log.Error("Callback is not specified for request id = {RelatedRequestId}", relatedRequestId);
                    return;
                }

                await callbackContainer.Callback.TriggerCallbackHandlersAsync(resultContext);
            }
            catch (Exception e)
            {
                // Handler exceptions are counted and logged, never rethrown to the caller.
                teleHub?.CountFailure();
                Log.Error(e, "Failed to call a callback handler for request id = {RelatedRequestId}", relatedRequestId);
            }
        }
    }

    public IDeviceIdTracker GetTracker(params IEnumerable<int>[] deviceIdsPacks)
    {
        // Returns a new tracker on each call; this class keeps no reference to it.
        return new DeviceIdTracker(deviceIdsPacks);
    }
    protected override void CallbackDisposedHandler(uint callbackId)
    {
        // Removing the container first makes a second call for the same callback id a no-op, so
        // disposal and the health timer cannot both clean up the same container.
        if (callbackIdToCallbackContainers.Remove(callbackId, out var container))
        {
            teleHub?.CallbackProcessed();
            lock (container.AssociatedRequestIds)
            {
                foreach (var requestId in container.AssociatedRequestIds)
                {
                    if (requestIdToCallbackContainers.Remove(requestId, out var _))
                    {
                        teleHub?.RequestIdProcessed();
                    }
                }
            }
        }
    }

    private void HealthStateTimerHandler(object state)
    {
        Log.Debug("Callback containers count: {Count}, registered request ids count: {I}", callbackIdToCallbackContainers.Count, requestIdToCallbackContainers.Count);

        try
        {
            // Expired containers are first gathered into a list, so the scan of
            // callbackIdToCallbackContainers finishes before any entry is removed.
            var now = DateTime.UtcNow;
            var zombieCallbackContainers = new List<ActionResultCallbackContainer>();
            foreach (var container in callbackIdToCallbackContainers.Values)
            {
                if (container.ExpirationTime < now)
                {
                    zombieCallbackContainers.Add(container);
                }
            }

            // However many containers have expired, each tick adds a single failure count for
            // them.
            if (zombieCallbackContainers.Count > 0)
            {
                teleHub?.CountFailure();
                Log.Error("There are stuck action result callback containers. Count = {ZombieContainersCount}. Stuck for more than {CallbackContainerExpirationTimeMin} minutes", zombieCallbackContainers.Count,
                    callbackContainerExpirationTimeMin);

                // Detailed lines are logged for at most ten containers per tick, each listing up
                // to ten request ids; every expired container is still cleaned up.
                var topLogLinesCount = 10;
                foreach (var zombieContainer in zombieCallbackContainers)
                {
                    var callback = zombieContainer.Callback;
                    if (topLogLinesCount > 0 && callback != null)
                    {
                        Log.Error("Stuck action result callback container: CallbackId {CallbackCallbackId}, ExpirationTime {ContainerExpirationTime}, AssociatedRequestIds count {Count}, Top 10 ids: {Join}",
                            callback.CallbackId,
                            zombieContainer.ExpirationTime,
                            zombieContainer.AssociatedRequestIds?.Count ?? -1,
                            string.Join(", ", zombieContainer.AssociatedRequestIds?.Take(10) ?? Array.Empty<uint>()));
                        topLogLinesCount--;
                    }

                    try
                    {
                        // Each cleanup has its own try, so one failure does not stop the rest of
                        // the list.
                        CallbackDisposedHandler(callback.CallbackId);
                    }
                    catch (Exception e)
                    {
                        teleHub?.CountFailure();
                        Log.Error(e, "Failed to perform a clean up of a stuck action result callback container (id = {CallbackCallbackId}). Containers expiration timee is {CallbackContainerExpirationTimeMin} hours", callback?.CallbackId ?? default, callbackContainerExpirationTimeMin);
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Catching here keeps any exception from escaping the timer callback.
            teleHub?.CountFailure();
            Log.Error(e, "Failed to perform a clean up of a stuck action result callback containers. Containers expiration timee is {CallbackContainerExpirationTimeMin} hours", callbackContainerExpirationTimeMin);
        }
    }

    /// <summary>
    /// Groups one callback with its request ids; the HashSet also serves as the lock for changes to
    /// that set.
    /// </summary>
    private class ActionResultCallbackContainer
    {
        public HashSet<uint> AssociatedRequestIds { get; }
        public ActionResultCallback Callback { get; }
        public DateTime ExpirationTime { get; }

        public ActionResultCallbackContainer(ActionResultCallback callback, int expirationMins)
        {
            Callback = callback;
            AssociatedRequestIds = new HashSet<uint>();
            // Expiration is fixed at creation in UTC, matching the UtcNow used by the health
            // check.
            ExpirationTime = DateTime.UtcNow.AddMinutes(expirationMins);
        }
    }
}
