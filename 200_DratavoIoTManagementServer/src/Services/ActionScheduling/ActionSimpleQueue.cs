using System;
using System.Reflection;
using System.Threading;
using log4net;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Common.ProcessingPriorities;
using static Dratavo.IoT.ManagementServer.Services.ActionScheduling.ProbeResults;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// A simple queue that aggregates action scheduling queues together.
    /// </summary>
    public class ActionSimpleQueue
    {
        #region Private services

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

        private BasicPriorityQueue mainQueue;
        private ResourceBasedQueuesSetThreadNotSafe resourceBasedQueues;
        private QueuesSynchronizationContext queuesSyncContext;
        private ActionSchedulerTeleHub teleHub;

        #endregion

        #region Public access

        /// <inheritdoc cref="IResourceLoadTracker"/>
        public IResourceLoadTracker ResourceLoadTracker => resourceBasedQueues;
        
        /// <inheritdoc cref="IResourceLoadEstimator"/>
        public IResourceLoadEstimator ResourceLoadEstimator => resourceBasedQueues;

        #endregion

        #region Construction

        /// <summary>
        /// The main-queue emptiness check is linked before the resource-based queues are built, so
        /// the shared context can consult it as soon as those queues exist.
        /// </summary>
        public ActionSimpleQueue(ActionSchedulerConfig config, QueuesSynchronizationContext queuesSyncContext, ActionSchedulerTeleHub teleHub)
        {
            this.teleHub = teleHub;

            this.queuesSyncContext = queuesSyncContext;
            mainQueue = new BasicPriorityQueue();
            this.queuesSyncContext.LinkMainQueue(CheckEmptyThreadNotSafe);
            resourceBasedQueues = new ResourceBasedQueuesSetThreadNotSafe(queuesSyncContext, config, this.teleHub);
        }

        #endregion

        #region Access

        /// <summary>
        /// Add new action to the queue.
        /// The action is added according to its priority and sequence number.
        /// </summary>
        /// <remarks>
        /// <para></para>
        /// Method is called when there is workload to queue.
        /// </remarks>
        /// <param name="container"> Action queue container. </param>
        /// <remarks>The method is thread -safe. It changes the context state.</remarks>
        public void Enqueue(ActionQueueContainer container)
        {
            // Enqueueing and releasing the wait event happen under one lock, so a waiting peek
            // cannot miss an item added between its empty check and its wait.
            queuesSyncContext.LockContext();
            try
            {
                mainQueue.Enqueue(container, container.Priority);
                queuesSyncContext.UnlockWaitEvent();
            }
            finally
            {
                queuesSyncContext.UnlockContext();
            }
        }

        /// <summary>
        /// Returns current probe that is part of queue. Probe holds some resource based estimations.
        /// Monitors the queue state until it gets some item to process.
        /// <para></para>
        /// If the method is called and the queue is empty, method wait until the queue receives any actions and then
        /// returns the actions with the greatest priority and the smallest start time as the current probe.
        /// <para></para>
        /// Method provides usage of an external cancellation token.
        /// </summary>
        /// <returns> Current probe. </returns>
        /// <remarks>The method is thread-safe. It changes the context state.</remarks>
        public ICurrentItemProbe TryPeek(CancellationToken ct)
        {
            // The whole classification loop runs under the context lock; resource-based queue
            // calls are thread-unsafe and rely on it.
            queuesSyncContext.LockContext();
            try
            {
                do
                {
                    var probeSum = resourceBasedQueues.TryPeekThreadNotSafe();

                    // Any result other than Empty means a resource-based queue holds a candidate
                    // item.
                    var haveBlockedItem = probeSum.Result != ProbeResults.Empty;

                    // validate main queue
                    var b = mainQueue.TryPeek(out var mainQueueItem);

                    // Only items whose resource is Default are served straight from the main
                    // queue; any other item is moved into the resource-based queues below.
                    var haveBasicItem = b && mainQueueItem.Item.ResourceBasedConsumption.ResourceId == ActionSchedulingResourceIds.Default;

                    if (!b)
                    {
                        // main queue is empty
                        var queueIsEmpty = !haveBlockedItem;
                        // The wait event is locked while the context is still held, so the next
                        // Enqueue's unlock cannot happen before the caller starts waiting.
                        if (queueIsEmpty)
                        {
                            // wait for
                            queuesSyncContext.LockWaitEvent();

                            return new EmptyQueuePeekProbe(queuesSyncContext.WaitEvent);
                        }

                        // there is available item(s) in resource based queue.
                        return probeSum;
                    }

                    if (b && haveBasicItem) 
                    {

                        // On equal priority the resource-based candidate wins over the main-queue
                        // item.
                        if (haveBlockedItem && probeSum.Priority <= mainQueueItem.Item.Priority)
                        {
                            return probeSum;
                        }
                        return WrapMainQueueItem(mainQueueItem.Item);
                    }

                    // move from basic to resource based.

                    // compare prob results before adding new item to the queue.
                    if (haveBlockedItem && probeSum.Priority <= mainQueueItem.Item.Priority)
                    {
                        return probeSum;
                    }


                    // add the item to the queue
                    resourceBasedQueues.EnqueueThreadNotSafe(mainQueueItem.Item);
                    // and remove the item from the main queue to prevent from possible infinite loop
                    mainQueue.Dequeue(mainQueueItem.Item.Priority);
                 } while (!ct.IsCancellationRequested);
            }
            finally
            {
                queuesSyncContext.UnlockContext();
            }

            // Reached only after cancellation; the probe carries no wait event.
            return new EmptyQueuePeekProbe(null);
        }

        /// <summary>
        /// Reports the health state of the priority queues if the logger is in debug mode, providing detailed insights into the top items of the queue.
        /// </summary>
        /// <param name="nTopItemsToCheck">
        /// The number of top items in the priority queue to evaluate the health state. This parameter must be a positive integer.
        /// </param>
        /// <returns>
        /// A <see cref="ActionSimpleQueueHealthReport"/> object containing information about the main queue and resource-based queues
        /// if the logger is in debug mode; otherwise, returns <c>null</c>.
        /// This includes details such as priority queue states and resource queue indices.
        /// </returns>
        public ActionSimpleQueueHealthReport? ReportHealthStateIfDebug(int nTopItemsToCheck, ActionQueueContainerChecker actionQueueContainerChecker)
        {
            // Returns early without taking the context lock when debug logging is off.
            if (!Log.IsDebugEnabled)
            {
                return null;
            }

            queuesSyncContext.LockContext();
            try
            {
                return new ActionSimpleQueueHealthReport
                {
                    MainQueueHealthReport = mainQueue.ReportHealthStateIfDebug(nTopItemsToCheck, actionQueueContainerChecker),
                    ResourceBasedQueueReport = resourceBasedQueues.ReportHealthStateIfDebug(nTopItemsToCheck,
                        actionQueueContainerChecker)
                };
            }
            finally
            {
                queuesSyncContext.UnlockContext();
            }
        }
        #endregion

        ICurrentItemProbe WrapMainQueueItem(ActionQueueContainer item)
        {
            return new ActionSimpleQueuePeekProbe(PossibleProcessFully, item, Dequeue);
        }

        /// <summary>
        /// Removes from the main queue under the lock, then lets the context re-check whether
        /// anything is left to process.
        /// </summary>
        DequeueResult Dequeue(ActionQueueContainer container)
        {
            queuesSyncContext.LockContext();
            try
            {
                mainQueue.Dequeue(container.Priority);
                queuesSyncContext.CheckNothingToProcessThreadNotSafe();
                
                return new DequeueResult(container);
            }
            finally
            {
                queuesSyncContext.UnlockContext();
            }
        }

        /// <summary>
        /// Called by the synchronization context while it holds the lock, so it takes no lock
        /// itself.
        /// </summary>
        private bool CheckEmptyThreadNotSafe()
        {
            return mainQueue.ItemsCount == 0;
        }
    }
}
