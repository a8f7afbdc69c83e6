/*
 * Puts action queue containers on a timeout timer when tracking starts, and marks them expired if
 * the timer fires first. The constructor turns the configured minutes into milliseconds.
 * StartContainerExpirationTracking registers the container and gives it a stop handler that it can
 * call to remove its own timer. The expiry handler counts and logs only containers whose switch to
 * the expired state succeeds.
 */
using System;
using System.Reflection;
using Serilog;
using Dratavo.Connect.Common.Timers;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    public class ContainerExpirationLogic : IContainerExpirationLogic, IDisposable
    {
        public ContainerExpirationLogic(ActionSchedulerConfig config, ITimeTimerFactory timerFactory, ActionSchedulerTeleHub teleHub)
        {
            // A missing QueueTimeoutMin falls back to one day, 24 * 60 = 1440 minutes.
            var expirationTimeoutMinutes = config.QueueTimeoutMin ?? DefaultContainerExpirationMin;
            // The 60 here acts as seconds per minute, so 1440 minutes becomes 1440 * 60 * 1000 =
            // 86,400,000 ms; the same constant is also passed to the timers as their granularity
            // in seconds.
            containerExpirationMs = expirationTimeoutMinutes * QueueContainersExpirationTimersGranularitySec * 1000;
            // Converts the milliseconds back to whole minutes so an expired container can be told
            // its timeout; 86,400,000 ms gives 1440.
            containerExpirationMins = (int)TimeSpan.FromMilliseconds(containerExpirationMs).TotalMinutes;
            this.teleHub = teleHub;

            queueContainersExpirationTimers = new TimeoutTimersCollection<ActionQueueContainer>("Action scheduler queues", timerFactory, ActionContainerExpiredTimerHandler,
                QueueContainersExpirationTimersGranularitySec);
            queueContainersExpirationTimers.Init();
        }

        public void StartContainerExpirationTracking(ActionQueueContainer container)
        {
            try
            {
                // Containers that already failed to start get no timer, so this logic never marks
                // them expired.
                if (container.State == ActionQueueContainerStates.FailedToStartProcessing)
                {
                    return;     // already failed, no need to track
                }

                container.StartExpirationTracking(ActionContainerStopExpirationTimerHandler);
                queueContainersExpirationTimers.AddItem(container, containerExpirationMs);
            }
            catch (Exception e)
            {
                teleHub?.CountFailures();
                Log.Error(e, "Failed to start expiration logic for the container: {ActionQueueContainer})", container);
                // The failure is counted and logged, then rethrown so the caller still sees it.
                throw;
            }
        }

        private void ActionContainerExpiredTimerHandler(ActionQueueContainer container)
        {
            // TrySetExpiredState decides whether expiry applies; when it returns false, nothing is
            // counted or logged.
            if (container.TrySetExpiredState(containerExpirationMins))
            {
                teleHub?.CountExpiredContainers();
                Log.Debug("Container expired. Container: {S}", container.ToString());
            }
        }

        private void ActionContainerStopExpirationTimerHandler(ActionQueueContainer container)
        {
            queueContainersExpirationTimers.RemoveItem(container);
        }

        public void Dispose()
        {
            if (queueContainersExpirationTimers != null)
            {
                queueContainersExpirationTimers.Dispose();
                queueContainersExpirationTimers = null;
            }
        }

        private TimeoutTimersCollection<ActionQueueContainer> queueContainersExpirationTimers;
        private readonly int containerExpirationMs;
        private readonly int containerExpirationMins;
        private ActionSchedulerTeleHub teleHub;

        private const int DefaultContainerExpirationMin = 24 * 60;
        private const int QueueContainersExpirationTimersGranularitySec = 60;
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
