/*
 * Keeps action containers in one priority queue and answers the scheduler's peek requests. It
 * checks the head container against what its resource manager says may be spent, and decides
 * whether the container runs whole, runs in part by detaching some of its units, or waits on a
 * resource condition. EvaluateContainer sets each container's price and requirement, and runs
 * again on both halves of a split. EnqueueHandler starts expiration tracking and then queues the
 * container. PeekHandler builds a probe whose Dequeue callback later removes the head or a
 * detached part of it. A throttling stopwatch runs from the first peek that has to wait until the
 * next peek that hands out a container.
 */
using Dratavo.Connect.Common.Diagnostics;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
using Dratavo.Connect.Telemetry;
using System;
using System.Linq;
using System.Reflection;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// Subclasses reach the shared queue through Queue; Dequeue below is the callback that
    /// PeekHandler hands to every probe that offers a container.
    /// </summary>
    internal abstract class PriorityQueueActionsQueueBase : EstimatedActionsQueueBase
    {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

        /// <summary>
        /// Null until Configure runs, or when the config leaves it null; then the overload check in
        /// Dequeue never fires, because a lifted comparison with null is false.
        /// </summary>
        private int? maxQueueLength;
        /// <summary>
        /// Non-null only while a throttling period is open; at most one stopwatch is alive at a
        /// time, and it stays null when there is no TeleHub.
        /// </summary>
        private ITelemetryStopwatch? ThrottlingTrackerObj = null;

        protected PriorityQueueThreadNotSafe<ActionQueueContainer> Queue { get; private set; }

        public PriorityQueueActionsQueueBase(IQueuesToolsLocator toolsLocator) : base(toolsLocator)
        {
            this.Queue = new PriorityQueueThreadNotSafe<ActionQueueContainer>();
        }

        public override void Configure(ActionSchedulerQueueConfig config)
        {
            this.maxQueueLength = config.MaxQueueLength;
            base.Configure(config);
        }

        public override DiagnosticReport GetDiagnosticReport(IResourcesState resourcesState)
        {
            // The report is named after the queue id and lists the item count, the current peek
            // outcome and one inner report per queued item.
            DiagnosticReport report = new DiagnosticReport("EstimatedActionsQueue_" + QueueId)
            {
                Properties =
                {
                    ["Size"] = Queue.ItemsCount,
                }
            };

            IPeekProbe peeked = Peek(resourcesState);
            report.InnerReports.Add(DiagnosticReportHelper.BuildForPeekProbe(peeked));

            // Each item report is named by its index padded to two characters, so index 3 gives "
            // 3_item" and index 12 gives "12_item".
            var diagnosticReport = (Queue.GetDiagnosticReport((index, container) => new DiagnosticReport((index.ToString()).PadLeft(2) + "_item")
            {
                Properties =
                {
                    ["ItemInfo"] = container.ToString(),
                }
            }));
            report.InnerReports.Add(diagnosticReport);

            return report;
        }

        protected override void EvaluateContainer(ActionQueueContainer container)
        {
            IQueueResourceManager queueResourceManager = QueueResourceManagers.GetFor(container);

            // Fire-and-forget requests are charged nothing, but their processing requirement is
            // still computed below, so at peek time they can still wait for resources.
            if (container.ActionRequest.FireAndForget)
            {
                container.ResourcesProcessingPrice = ResourcesCollection.EmptyResourcesCollection;
            }
            else
            {
                container.ResourcesProcessingPrice = queueResourceManager.CalculateProcessingPrice(container);
            }

            container.ResourcesProcessingRequirement = queueResourceManager.CalculateProcessingRequirement(container);
        }

        protected override bool EnqueueHandler(ActionQueueContainer container)
        {
            try
            {
                // Containers already marked as failed to start are queued without expiration
                // tracking.
                if (container.State != ActionQueueContainerStates.FailedToStartProcessing)
                {
                    ToolsLocator.ContainerExpirationLogic.StartContainerExpirationTracking(container);
                }
            }
            catch (Exception ex)
            {
                // A failure here is counted, logged and rethrown before the Enqueue call, so that
                // container never enters the queue.
                ToolsLocator.TeleHub?.CountFailures();
                Log.Error(ex, "Failed to start expiration logic for the container: {ActionQueueContainer})", container);
                throw;
            }

            Queue.Enqueue(container, container.Priority);
            return true;
        }

        protected override IPeekProbe PeekHandler(IResourcesState resourcesState)
        {
            // Empty queue: the probe is built from the origin alone, with neither a container nor
            // a condition.
            if (!this.Queue.TryPeek(out var containerWithPriority))
            {
                return new PeekProbe<ResourcesCollection>(this.ResourceConditionOrigin);
            }

            // Stays null only on the early-return paths; every path that reaches the
            // ResourceCondition below assigns it first.
            IResourcesRecord? combinedChosenForSplittingRequirements = null;

            ActionQueueContainer container = containerWithPriority.Item;
            IQueueResourceManager queueResourceManager = QueueResourceManagers.GetFor(container);
            // Everything after this compares the head container with what its own manager allows,
            // not with the raw resource state.
            IResourcesRecord maxResourcesWeCanSpend = queueResourceManager.GetMaxResourcesWeCanSpend(resourcesState);

            // A container with no computed requirement, or one that fits, is offered whole:
            // passing zero units and no container to split makes Dequeue take the plain dequeue
            // path.
            if (container.ResourcesProcessingRequirement == null || container.ResourcesProcessingRequirement.CanBeCoveredBy(maxResourcesWeCanSpend))
            {
                CompleteThrottlingTracking();
                return new PeekProbe<ActionQueueContainer>(
                    this.ResourceConditionOrigin,
                    container.Priority,
                    Dequeue,
                    0,
                    null
                );
            }

            // Too big to run whole: split it if the available resources cover the minimum
            // detachable part, otherwise wait for that minimum; a container too small to split
            // waits for its full requirement.
            if (queueResourceManager.CheckContainerBigEnoughForDetaching(container))
            {
                if (queueResourceManager.CheckAvailableResourcesEnoughForMinDetaching(maxResourcesWeCanSpend))
                {
                    // This count becomes maxAllowedIdsToDetach in Dequeue; for example, 4 here
                    // with a 10-unit container detaches 4 units and keeps 6 queued.
                    int maxPossibleUnitsToProcess = queueResourceManager.CalculateMaxPossibleUnitsToProcess(maxResourcesWeCanSpend);

                    CompleteThrottlingTracking();
                    return new PeekProbe<ActionQueueContainer>(this.ResourceConditionOrigin, container.Priority, Dequeue, maxPossibleUnitsToProcess, container);
                }
                else
                {
                    combinedChosenForSplittingRequirements = queueResourceManager.GetMinSplitRequirementsToWaitFor(container);
                }
            }
            else
            {
                combinedChosenForSplittingRequirements = container.ResourcesProcessingRequirement;
            }

            // The condition checks a resource state against the chosen requirement, and it carries
            // AskWorkersToMakeRun, which pulses sleeping workers in QueuesSynchronizationContext.
            var resourceCondition = new ResourceCondition(
                this.ResourceConditionOrigin,
                this.ToolsLocator.QueuesSyncContext.AskWorkersToMakeRun,
                (state) => combinedChosenForSplittingRequirements.CanBeCoveredBy(state),
                combinedChosenForSplittingRequirements.UsedResourceIds);

            // Only the waiting outcome opens a throttling period; the two outcomes above that
            // offer a container close it.
            StartThrottlingTracking();

            return new PeekProbe<ActionQueueContainer>(this.ResourceConditionOrigin, resourceCondition);
        }

        protected IDequeueResult Dequeue(
            IPeekProbe peekProbe,
            ActionQueueContainer? containerToSplit,
            int maxAllowedIdsToDetach,
            IResourcesState resourcesState)
        {
            // Splitting needs both a container and a positive unit count; the whole-container
            // probe passes null and 0, so it never splits.
            bool willSplit = containerToSplit != null && maxAllowedIdsToDetach > 0;
            ActionQueueContainer? containerDequeued = null;

            if (willSplit)
            {
                var idsTotal = containerToSplit!.ActionRequest.AssociatedUnitsIdsNormalized.Count();
                // A container with one unit or fewer cannot be split, so it falls through to the
                // whole dequeue below.
                if (willSplit && idsTotal > 1)
                {
                    // Worked case: 10 units with a limit of 4 detach 4; a limit of 15 with 10
                    // units is capped at 10.
                    int idsLengthToDetach = Math.Min(idsTotal, maxAllowedIdsToDetach);
                    var detached = containerToSplit.Detach(idsLengthToDetach);
                    // Both halves now have new unit counts, so price and requirement are
                    // recomputed; the kept half stays in the queue, because Queue is not touched
                    // on this path.
                    EvaluateContainer(containerToSplit);
                    EvaluateContainer(detached);

                    int detachedCount = detached.ActionRequest.AssociatedUnitsIdsNormalized.Count();
                    Log.Debug(
                        "Container dequeued (detached: {ResultDetachedIds} (of max {ResultMaxAllowedToDetach}), kept {ResultIdsKept}). System consumption: {S}. Container: {ToString1}",
                        detachedCount, idsLengthToDetach, containerToSplit.ActionRequest.AssociatedUnitsIdsNormalized.Count(), resourcesState.ToString(), detached.ToString());

                    ManageResourcesOnDequeue(detached);
                    containerDequeued = detached;
                }
            }

            // Reached when no split happened: the head entry at the probe's priority is removed
            // from the queue.
            if (containerDequeued == null)
            {
                containerDequeued = Queue.Dequeue(peekProbe.Priority);
                ManageResourcesOnDequeue(containerDequeued);
                ToolsLocator.TeleHub?.ActionDequeued(containerDequeued!, this);
            }

            // The overload check counts the items left after this dequeue; the container is still
            // returned, after an attempt to mark it failed due to overloading.
            int queueLength = this.Queue.ItemsCount;
            if (queueLength > this.maxQueueLength)
            {
                ToolsLocator.TeleHub?.QueueOverloaded(this);
                Log.Error(
                    "Queue {queueId} is overloaded and has {queueLength} items (but max allowed: {maxQueueLength}. Action request {ActionRequest} will be processed as failed )",
                    this.QueueId,
                    queueLength,
                    this.maxQueueLength,
                    containerDequeued?.ActionRequest?.Title);

                containerDequeued.TrySetFailedDueToOverloading(queueLength);
            }
            ToolsLocator.TeleHub?.ItemsDequeued(containerDequeued!, this);

            // ProcessContainerAsync is handed to the result together with the dequeued container.
            return new ContainersDequeueResult(containerDequeued, ProcessContainerAsync);
        }

        /// <summary>
        /// Opens a stopwatch only if none is open, so repeated waiting peeks extend one throttling
        /// period instead of starting new ones.
        /// </summary>
        protected void StartThrottlingTracking()
        {
            if (ThrottlingTrackerObj is null)
            {
                ThrottlingTrackerObj = ToolsLocator.TeleHub?.ThrottlingStarted(this);
            }
        }

        /// <summary>
        /// Disposing the stopwatch ends the period; clearing the field lets the next waiting peek
        /// open a new one.
        /// </summary>
        protected void CompleteThrottlingTracking()
        {
            if (ThrottlingTrackerObj is not null)
            {
                ThrottlingTrackerObj.Dispose();
                ThrottlingTrackerObj = null;
            }
        }
    }
}
