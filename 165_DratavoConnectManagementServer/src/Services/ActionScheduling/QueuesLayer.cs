/*
 * Sits between producers of action requests and the workers that process them, and routes every
 * access to the queues through one QueuesSynchronizationContext. EnqueueAsync preprocesses a
 * request outside the lock, then queues it under the lock and wakes sleeping workers on unlock. A
 * worker calling GetNextAsync either sleeps on the shared wait event, or takes a resource
 * snapshot, peeks every queue, picks the highest-priority probe that offers a container and
 * dequeues it. When several queue origins tie, it rotates among them. When nothing can run, the
 * worker registers the probes' resource conditions with the monitor and sleeps until a pulse; a
 * null result tells the caller to ask again.
 */
using Dratavo.Connect.Common.Diagnostics;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.Common.ResourceManagement;
using Dratavo.Connect.Common.Timers;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    public class QueuesLayer : IActionQueueContainersProvider, IDisposable
    {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private ContainersQueueCollection queueCollection;
        private readonly ActionSchedulerTeleHub? teleHub;
        private ActionSchedulerConfig config;
        private QueuesSynchronizationContext queuesSyncContext;
        private IResourceMonitor resourceMonitor;
        private IQueuesToolsLocator toolsLocator;
        private ContainerExpirationLogic containerExpirationLogic;
        private readonly int containerExpirationMs;
        private readonly int containerExpirationMins;
        private volatile bool disposed = false;
        /// <summary>
        /// Starts at -1 so the first round-robin step lands on slot 0; it is kept between calls so
        /// that tied queues take turns.
        /// </summary>
        private int samePrioritiesRoundRobinIndex = -1;

        public IQueueContainersHandlersSet QueueContainersHandlersSet => this.queueCollection;
        public IEnumerable<ResourceTypeIds> WorkerRelatedResourceTypeIds => this.queueCollection.WorkerRelatedResourceTypeIds;

        public QueuesLayer(
            ActionSchedulerConfig config,
            IResourceMonitor resourceMonitor,
            ActionSchedulerTeleHub? teleHub,
            IActionResultTracker actionResultTracker,
            ITimeTimerFactory timerFactory)
        {
            this.config = config;
            this.resourceMonitor = resourceMonitor;

            this.teleHub = teleHub;
            this.queuesSyncContext = new QueuesSynchronizationContext();
            // Construction order matters: the expiration logic and sync context must exist before
            // the tools locator that shares them, and the locator before the queue collection that
            // receives it.
            this.containerExpirationLogic = new ContainerExpirationLogic(this.config, timerFactory, this.teleHub);
            this.toolsLocator = new QueuesToolsLocator(this.teleHub, this.queuesSyncContext, actionResultTracker, this.resourceMonitor, this.containerExpirationLogic);
            this.queueCollection = new ContainersQueueCollection(config, toolsLocator);
        }

        public void Dispose()
        {
            this.disposed = true;
        }
        public void Init()
        {
        }
        public async Task EnqueueAsync(ActionRequestBase actionRequest)
        {
            IPreProcessingResult preProcessingResult;
            try
            {
                // Preprocessing runs before the queues lock is taken, and a null result is treated
                // as a failure.
                preProcessingResult = this.queueCollection.PreProcessContainer(actionRequest);
                if (preProcessingResult == null)
                {
                    throw new Exception("Container is not created after preprocessing");
                }
            }
            catch (Exception ex)
            {
                teleHub?.CountFailures();
                Log.Error(ex, "Failed to preprocess action request: {ActionRequestTitle}({RequestTypeId})", actionRequest?.Title ?? "?", actionRequest?.RequestTypeId.ToString() ?? "?");
                throw;
            }

            await queuesSyncContext.LockQueuesAsync();
            try
            {
                await preProcessingResult.EnqueueAsync();
                teleHub?.ActionWithItemsQueued(actionRequest, preProcessingResult.ParentQueue);
            }
            catch (Exception ex)
            {
                teleHub?.CountFailures();
                Log.Error(ex, "Failed to enqueue container: {ActionQueueContainer}", preProcessingResult);

                throw;
            }
            finally
            {
                // Unlocking also pulses the active wait event, so workers sleeping because nothing
                // could run take another look at the queues, now including the new container.
                queuesSyncContext.UnlockQueuesAndPulse();
            }

            Log.Debug("Container enqueued. {S}", preProcessingResult.ToString());
        }
        public async Task<IDequeueResult?> GetNextAsync(CancellationToken ct)
        {
            // A non-null event means workers are already told to sleep; the lock has then already
            // been released, so this worker just waits and returns nothing.
            IWaitEvent? goSleepNow = await queuesSyncContext.TryLockQueuesByWorkerAsync();
            if (goSleepNow != null)
            {
                await BringWorkerToSleepAsync(goSleepNow, ct);
                return null;
            }

            try
            {
                // One snapshot serves all the peeks and the dequeue, so every queue is judged
                // against the same resource state.
                IResourcesState resourcesSnapshot = resourceMonitor.GetSnapshot();
                IList<IPeekProbe> peekProbes = queueCollection.PeekAll(resourcesSnapshot);

                IPeekProbe? peekProbeToGo;
                IEnumerable<IResourceCondition>? conditions;
                bool containerOpenExists = ChoosePeekProbeToProcess(peekProbes, out peekProbeToGo, out conditions);
                if (containerOpenExists && peekProbeToGo != null)
                {
                    IDequeueResult? result = DequeueAndConsumeResources(peekProbeToGo, resourcesSnapshot);
                    // After a successful dequeue, the monitor is asked to clean conditions for
                    // every origin.
                    resourceMonitor.CleanConditions(queueCollection.AllConditionOrigins);
                    return result;
                }

                // The wait event is created while the queues lock is still held, so an enqueue
                // cannot slip in between the failed peek and this point; its unlock comes later
                // and pulses this very event.
                goSleepNow = queuesSyncContext.LockWorkers();
                // conditions is a deferred query over the probes; Any and SetConditions evaluate
                // it here, still under the lock.
                if (conditions != null && conditions.Any())
                {
                    resourceMonitor.SetConditions(conditions);
                }
            }
            finally
            {
                queuesSyncContext.UnlockQueuesByWorker();
            }

            // Sleeping starts only after the lock is released, so enqueuers are not blocked; the
            // method still returns null after waking.
            if (goSleepNow != null)
            {
                await BringWorkerToSleepAsync(goSleepNow, ct);
            }

            return null;
        }
        public async Task<DiagnosticReport> GetDiagnosticReportAsync()
        {
            var report = new DiagnosticReport("QueuesLayer");
            // The report is built under the queues lock, and the unlock pulses sleeping workers
            // just as an enqueue does.
            await queuesSyncContext.LockQueuesAsync();
            try
            {
                report.InnerReports.Add(queueCollection.GetDiagnosticReport());
            }
            finally
            {
                queuesSyncContext.UnlockQueuesAndPulse();
            }
            return report;
        }

        private void ActionContainerExpiredTimerHandler(ActionQueueContainer container)
        {
            // Counts and logs only when TrySetExpiredState reports success.
            if (container.TrySetExpiredState(this.containerExpirationMins))
            {
                this.teleHub?.CountExpiredContainers();
                Log.Debug("Container expired. Container: {S}", container.ToString());
            }
        }
        private async Task BringWorkerToSleepAsync(IWaitEvent waitEvent, CancellationToken ct)
        {
            if (waitEvent != null)
            {
                // Cancellation through ct ends the wait early instead of waiting for a pulse.
                await waitEvent!.WaitTask.WaitAsync(ct);
            }
        }
        /// <summary>
        /// Returns true with one chosen probe when any probe offers a container; otherwise returns
        /// false and hands back the conditions to wait on.
        /// </summary>
        private bool ChoosePeekProbeToProcess(IList<IPeekProbe> peekProbes, out IPeekProbe? peekProbeToGo, out IEnumerable<IResourceCondition>? conditions)
        {
            peekProbeToGo = null;
            conditions = null;
            bool containersExist;
            int amountOfContainersPossible = 0;
            // Indexed by each probe's condition origin, so slot i holds the top-priority probe
            // from origin i, or null.
            var containersWithContainer = new IPeekProbe?[ResourceConditionsSet.OriginsCount];
            IEnumerable<IPeekProbe> ones = peekProbes.Where(x => x.PeekProbeResult == PeekProbeResults.ContainerProvided);
            if (ones.Any())
            {
                // Only probes at the single highest priority compete, and lower-priority
                // containers wait even if they would fit; for example, two probes at the top
                // priority and one below give a count of 2 and go to round robin.
                Priorities topPriority = ones.Max(x => x.Priority);
                foreach (var one in peekProbes.Where(x => x.PeekProbeResult == PeekProbeResults.ContainerProvided && x.Priority == topPriority))
                {
                    amountOfContainersPossible++;
                    containersWithContainer[(int)one.ResourceConditionOrigin] = one;
                }
            }

            switch (amountOfContainersPossible)
            {
                case 0:
                    containersExist = false;
                    // Only probes that failed for lack of resources and carry a condition
                    // contribute to the wait.
                    conditions = from x in peekProbes where x.PeekProbeResult == PeekProbeResults.NotEnoughResources && x.ResourceCondition != null select x.ResourceCondition!;
                    break;

                case 1:
                    containersExist = true;
                    // With a single candidate the round robin is skipped and its shared index is
                    // left unchanged.
                    peekProbeToGo = containersWithContainer.First(x => x != null);
                    break;

                default:
                    containersExist = true;
                    peekProbeToGo = SpinRoundRobinStrategyForProbes(containersWithContainer);
                    break;
            }

            return containersExist;
        }
        /// <summary>
        /// Advances the shared index with wrap-around and returns the first filled slot from there.
        /// Example with three slots [A, null, C] and the index at 0: the step to 1 finds null, the
        /// scan moves on to 2 and returns C, and the next call wraps to 0 and returns A.
        /// </summary>
        private IPeekProbe SpinRoundRobinStrategyForProbes(IPeekProbe?[] probes)
        {
            samePrioritiesRoundRobinIndex++;
            if (samePrioritiesRoundRobinIndex >= probes.Length)
            {
                samePrioritiesRoundRobinIndex = 0;
            }

            if (probes[samePrioritiesRoundRobinIndex] != null)
            {
                return probes[samePrioritiesRoundRobinIndex]!;
            }

            var startIndex = samePrioritiesRoundRobinIndex;

            do
            {
                samePrioritiesRoundRobinIndex++;
                if (samePrioritiesRoundRobinIndex >= probes.Length)
                {
                    samePrioritiesRoundRobinIndex = 0;
                }
            }
            while (probes[samePrioritiesRoundRobinIndex] == null && startIndex != samePrioritiesRoundRobinIndex);

            // Arriving back at the start means a full lap found no filled slot.
            if (startIndex == samePrioritiesRoundRobinIndex)
            {
                throw new Exception("There are no peek probes to choose");
            }

            return probes[samePrioritiesRoundRobinIndex]!;
        }
        private IDequeueResult DequeueAndConsumeResources(IPeekProbe peekProbe, IResourcesState resourcesSnapshot)
        {
            // Dequeue failures are logged and rethrown; the finally block in GetNextAsync still
            // releases the queues lock.
            try
            {
                IDequeueResult result = peekProbe.Dequeue(resourcesSnapshot);
                Log.Debug("Container dequeued. System resources before: {R}, queueId: {Q}, container: {C}",
                    resourcesSnapshot.ToString(), peekProbe.ResourceConditionOrigin, result.ToString());

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to dequeue container");
                throw;
            }
        }
    }
}
