/*
 * Base for scheduler queues that wrap action requests in containers and leave queuing policy and
 * resource accounting to subclasses. PreProcess builds and evaluates a container, then hands back
 * EnqueueAsync for the caller to run later. ProcessContainerAsync subscribes to the request's
 * result callback, starts the container, runs the registered handler and always reports that the
 * worker finished. Containers that share a callback id share one ContainerCallbackInfo, and each
 * final result for an associated id releases that id's part of the locked resources until the
 * whole set is done.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling
{
    public abstract class ContainersQueueBase : SchedulerQueueBase
    {
        protected abstract bool EnqueueHandler(ActionQueueContainer container);
        protected abstract IPeekProbe PeekHandler(IResourcesState resourcesState);
        protected abstract ContainerCallbackInfo BuildContainerCallbackInfo(ActionQueueContainer container);
        protected abstract void ManageResourcesOnEnqueue(ActionQueueContainer container);
        protected abstract void ManageResourcesOnDequeue(ActionQueueContainer container);
        protected abstract void ManageResourcesOnWorkerFinish(ActionQueueContainer container);
        protected abstract void ManageResourcesOnProcessingDone(IResourcesRecord resourcesToRelease);

        /// <summary>
        /// When false, the registered handler runs only for containers that reached the Processing
        /// state.
        /// </summary>
        protected virtual bool CallHandlerForFailedContainers { get; }
        protected IQueuesToolsLocator ToolsLocator { get; }

        public ContainersQueueBase(IQueuesToolsLocator toolsLocator) : base(toolsLocator)
        {
            ToolsLocator = toolsLocator;
        }

        public override void RegisterHandler(object handler, RequestTypeIds requestTypeId)
        {
            // A later registration for the same request type replaces the earlier one; a handler
            // of any other delegate type makes the cast throw.
            handlers[requestTypeId] = (Func<IActionRequest, Task>)handler;
        }

        public override IPreProcessingResult PreProcess(ActionRequestBase actionRequest)
        {
            // A rejected request gets a result with no container or handler, so its EnqueueAsync
            // does nothing.
            if (!CanProcess(actionRequest))
            { return new ContainersPreProcessingResult(this, false, null, null); }

            ActionQueueContainer container = new ActionQueueContainer(actionRequest) { ParentQueue = this };
            EvaluateContainer(container);
            return new ContainersPreProcessingResult(this, true, container, EnqueueAsync);
        }

        public override IPeekProbe Peek(IResourcesState resourcesState)
        {
            return PeekHandler(resourcesState);
        }

        private async Task EnqueueAsync(ActionQueueContainer container)
        {
            // Resources are locked only if the subclass accepted the container into its queue.
            if (EnqueueHandler(container))
            {
                ManageResourcesOnEnqueue(container);       // locks the resources in accordance to the resources records within container
            }
        }

        protected async Task ProcessContainerAsync(ActionQueueContainer container)
        {
            // Fire-and-forget requests never subscribe, so no ContainerCallbackInfo is linked to
            // them.
            if (container.ActionRequest.FireAndForget)
            { Log.Debug("Not subscribed to results as 'fire and forget': {ActionQueueContainer}", container); }
            else
            {
                // Subscribing happens before TryStartProcessing, so the callback info is already
                // linked when processing and the handler run.
                SubscribeToCallback(container);
                Log.Debug("Subscribed to results: {ActionQueueContainer}", container);
            }
            try
            {
                if (container.TryStartProcessing())
                { await ProcessContainerAsValidAsync(container); }
                else
                { await ProcessContainerAsFailedAsync(container); }

                if (CallHandlerForFailedContainers || container.State == ActionQueueContainerStates.Processing)
                { await CallHandlerAsync(container); }
            }
            finally
            {
                // Runs even if processing or the handler throws, so the subclass can release its
                // per-worker resources in every case.
                ManageResourcesOnWorkerFinish(container);
            }
        }

        protected virtual void EvaluateContainer(ActionQueueContainer container)
        {
            // Will be called after a container gets PreProcessed, that is an appropriate action queue
            // that has CanProcess traversed in the container has been determined.
        }

        protected virtual async Task ProcessContainerAsValidAsync(ActionQueueContainer container)
        {
        }

        protected virtual async Task ProcessContainerAsFailedAsync(ActionQueueContainer container)
        {
            if (container.ActionRequest?.Callback != null)
            {
                var deliveryFailDescription = container.FailureDescription;
                // Each associated id gets its own result, so the callback bookkeeping can forget
                // that id and release its share.
                foreach (var associatedId in container.ActionRequest.AssociatedUnitsIdsNormalized)
                {
                    // The entire container is failed, but should unlock just relevant ids
                    var resultContext = new ActionResultContext(false, true, associatedId, deliveryFailDescription);

                    await ToolsLocator.ActionResultTracker.TryDeliverActionResultAsync(container.ActionRequest.Callback, resultContext);
                }
            }
        }

        protected async Task CallHandlerAsync(ActionQueueContainer container)
        {
            // Request types with no registered handler, or with a null one, are skipped without
            // error.
            if (handlers.TryGetValue(container.ActionRequest.RequestTypeId, out var handler)
                && handler != null)
            { await handler(container.ActionRequest); }
        }

        // Callback related

        protected void SubscribeToCallback(ActionQueueContainer container)
        {
            var callbackSubscription = container.ActionRequest.SubscribeToCallback(ActionResultCallbackHandlerAsync);

            // Containers that share a callback id share one ContainerCallbackInfo; the factory
            // builds it from whichever container arrives first for that id.
            var containerCallbackInfo = containerCallbackInfos.GetOrAdd(callbackSubscription.CallbackId,
                    key => BuildContainerCallbackInfo(container));

            // The lock guards the info's id set and locked resources, which callback results
            // change from other threads.
            lock (containerCallbackInfo.SyncObj)
            {
                containerCallbackInfo.LinkContainer(container);
            }
        }

        private async Task ActionResultCallbackHandlerAsync(IActionResultCallbackInfo callback, ActionResultContext resultContext)
        {
            // Results that are not final, and callbacks with no tracked info, are ignored.
            if (resultContext.Final && containerCallbackInfos.TryGetValue(callback.CallbackId, out var containerCallbackInfo))
            {
                IResourcesRecord resourcesToUnlock;
                IResourcesRecord resourcesStillLocked;
                bool fullyProcessed;
                bool knownId;
                lock (containerCallbackInfo.SyncObj)
                {
                    // Example: ids {1, 2} with price P per id; the result for 1 unlocks P and
                    // reduces the locked total, and the result for 2 empties the set, unlocks what
                    // remains and reports the batch as fully processed.
                    containerCallbackInfo.ForgetAssociatedIdGetResourcesToUnlock(resultContext.AssociatedId, out resourcesToUnlock, out resourcesStillLocked, out fullyProcessed, out knownId);
                }
                // Called outside the lock; resourcesToUnlock can be null when nothing is released.
                ManageResourcesOnProcessingDone(resourcesToUnlock);
                ContainerCallbackInfo ignoredOutVal;
                var msg = $"TrackId: {containerCallbackInfo.TrackingId}; Id: {resultContext.AssociatedId}; unlocked: {resourcesToUnlock ?? (object)"?"}; still locked: {resourcesStillLocked ?? (object)"?"}; fully processed: {fullyProcessed}; success: {resultContext.Success}; final: {resultContext.Final}";
                if (fullyProcessed)
                {
                    // Once the entry is removed, a later result for the same callback id finds no
                    // info and is ignored.
                    containerCallbackInfos.TryRemove(callback.CallbackId, out ignoredOutVal);
                }

                if (knownId)
                { Log.Debug("Callback hit. {Msg}", msg); }
                else
                {
                    // A final result for an id that was never linked, or was already forgotten, is
                    // counted as a failure.
                    ToolsLocator.TeleHub?.CountFailures();
                    Log.Error("Callback hit for unknown Id. {Msg}", msg);
                }
            }
        }

        private Dictionary<RequestTypeIds, Func<IActionRequest, Task>> handlers = new Dictionary<RequestTypeIds, Func<IActionRequest, Task>>();
        private ConcurrentDictionary<uint, ContainerCallbackInfo> containerCallbackInfos = new ConcurrentDictionary<uint, ContainerCallbackInfo>();
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
