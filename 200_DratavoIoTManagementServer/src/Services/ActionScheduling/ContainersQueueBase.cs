/*
 * Base for scheduler queues that wrap action requests in containers, track their result callbacks
 * and drive resource accounting through abstract hooks. PreProcess rejects or wraps a request and
 * returns a result whose enqueue step calls EnqueueHandler and, on success,
 * ManageResourcesOnEnqueue. ProcessContainerAsync subscribes to results unless the request is
 * fire-and-forget, runs the valid or failed path, calls the handler registered for the request
 * type, and always ends with ManageResourcesOnWorkerFinish. Final results arriving through the
 * callback release each associated id's resources via ManageResourcesOnProcessingDone and drop the
 * shared per-callback record once it is fully processed.
 */
using System.Collections.Concurrent;
using System.Net.Mime;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;
using Dratavo.IoT.ManagementServer.Services.Actions;
using Dratavo.IoT.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.IoT.ManagementServer.Services.ResourceManagement;



namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling;

public abstract class ContainersQueueBase : SchedulerQueueBase
{
    // Workaround for proper logging filtering.
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Returns whether the container was actually accepted; resources are reserved only when it
    /// returns true.
    /// </summary>
    protected abstract bool EnqueueHandler(ActionQueueContainer container);

    protected abstract IPeekProbe PeekHandler(IResourcesState resourcesState);

    /// <summary>
    /// When true, the registered request handler also runs for containers that failed to start
    /// processing.
    /// </summary>
    protected virtual bool CallHandlerForFailedContainers => false;

    protected IQueuesToolsLocator ToolsLocator { get; }

    protected abstract ContainerCallbackInfo BuildContainerCallbackInfo(ActionQueueContainer container);

    protected abstract void ManageResourcesOnEnqueue(ActionQueueContainer container);
    protected abstract void ManageResourcesOnDequeue(ActionQueueContainer container);
    protected abstract void ManageResourcesOnWorkerFinish(ActionQueueContainer container);
    protected abstract void ManageResourcesOnProcessingDone(IResourcesRecord resourcesToRelease);

    /// <summary>
    /// Request handlers keyed by request type; a later registration for the same type replaces the
    /// earlier one.
    /// </summary>
    private Dictionary<RequestTypeIds, Func<IActionRequest, Task>> handlers = new();
    /// <summary>
    /// Callback records keyed by callback id, shared between subscription and the result callback,
    /// which may run concurrently.
    /// </summary>
    private ConcurrentDictionary<uint, ContainerCallbackInfo> containerCallbackInfos = new ();
    

    public ContainersQueueBase(IQueuesToolsLocator toolsLocator) : base(toolsLocator)
    {
        ToolsLocator = toolsLocator;
    }

    public override void RegisterHandler(object handler, RequestTypeIds requestTypeId)
    {
        // The cast throws if the handler is not a Func<IActionRequest, Task>.
        this.handlers[requestTypeId] = (Func<IActionRequest, Task>)handler;
    }

    public override IPreProcessingResult PreProcess(ActionRequestBase actionRequest)
    {
        if (!CanProcess(actionRequest))
        {
            // Rejected requests carry no container or handler, so their EnqueueAsync is a no-op.
            return new ContainersPreProcessingResult(this, false, null, null);
        }

        var container = new ActionQueueContainer(actionRequest) { ParentQueue = this };

        EvaluateContainer(container);

        return new ContainersPreProcessingResult(this, true, container, EnqueueAsync);
    }

    public override IPeekProbe Peek(IResourcesState resourcesState)
    {
        return PeekHandler(resourcesState);
    }

    private async Task EnqueueAsync(ActionQueueContainer container)
    {
        if (EnqueueHandler(container))
        {
            ManageResourcesOnEnqueue(container);
        }
    }

    protected async Task ProcessContainerAsync(ActionQueueContainer container)
    {
        if (container.ActionRequest.FireAndForget)
        {
            Log.Debug("Not subscribed to results as 'fire and forget': {ActionQueueContainer}", container);
        }
        else
        {
            SubscribeToCallback(container);
            Log.Debug("Subscribed to results: {ActionQueueContainer}", container);
        }

        try
        {
            // A container that cannot start is reported through the failed path instead of being
            // processed.
            if (container.TryStartProcessing())
            {
                await ProcessContainerAsValidAsync(container);
            }
            else
            {
                await ProcessContainerAsFailedAsync(container);
            }

            // Unless failed containers are opted in, the handler runs only when the container is
            // in the Processing state after the valid or failed step.
            if (CallHandlerForFailedContainers || container.State == ActionQueueContainerStates.Processing)
            {
                await CallHandlerAsync(container);
            }
        }
        finally
        {
            // Runs even if processing or the handler throws, so worker-level resource accounting
            // is always completed.
            ManageResourcesOnWorkerFinish(container);
        }
    }
    
    protected virtual void EvaluateContainer(ActionQueueContainer container)
    {
    }

    protected virtual async Task ProcessContainerAsValidAsync(ActionQueueContainer container)
    {
    }

    protected virtual async Task ProcessContainerAsFailedAsync(ActionQueueContainer container)
    {
        if (container.ActionRequest?.Callback != null)
        {
            // One result is delivered per associated unit id, each carrying the container's
            // failure description.
            foreach (int anyAssociatedId in container.ActionRequest.AssociatedUnitsIdsNormalized)
            {
                ActionResultContext context = new(false, true, anyAssociatedId, container.FailureDescription, null);
                bool result = await ToolsLocator.ActionResultTracker.TryDeliverActionResultAsync(container.ActionRequest.Callback, context);
            }
        }
    }

    protected async Task CallHandlerAsync(ActionQueueContainer container)
    {
        if (this.handlers.TryGetValue(container.ActionRequest.RequestTypeId, out var handler) && handler != null)
        {
            await handler((IActionRequest)container.ActionRequest);
        }
    }

    protected void SubscribeToCallback(ActionQueueContainer container)
    {
        var callback = container.ActionRequest.SubscribeToCallback(ActionResultCallbackHandlerAsync);

        // Containers whose requests yield the same callback id share one record; the factory runs
        // only when none exists yet, though GetOrAdd may invoke it more than once under
        // contention.
        ContainerCallbackInfo callbackInfo = this.containerCallbackInfos.GetOrAdd(callback.CallbackId, key => BuildContainerCallbackInfo(container));

        // Linking happens under the record's lock because the result callback reads and updates
        // the same record under that lock.
        lock (callbackInfo.SyncObj)
        {
            callbackInfo.LinkContainer(container);
        }
    }
    
    private async Task ActionResultCallbackHandlerAsync(IActionResultCallbackInfo callback, ActionResultContext resultContext)
    {
        // Non-final results and callbacks with no tracked record are ignored.
        if (resultContext.Final && this.containerCallbackInfos.TryGetValue(callback.CallbackId, out var callbackInfo))
        {
            IResourcesRecord resourcesToUnlock;
            IResourcesRecord resourcesStillLocked;
            bool fullyProcessed;

            bool anyResult;
            lock (callbackInfo.SyncObj)
            {
                callbackInfo.ForgetAssociatedIdGetResourcesToUnlock(
                    resultContext.AssociatedId, out resourcesToUnlock, out resourcesStillLocked, out fullyProcessed, out anyResult);
            }


            // Resource release runs outside the lock, using the portion computed for this
            // associated id.
            ManageResourcesOnProcessingDone(resourcesToUnlock);


            string msg = $"TrackId: {callbackInfo.TrackingId}; Id: {resultContext.AssociatedId}; "
                + $"unlocked: {resourcesToUnlock?.ToString() ?? "?"}; still locked: {resourcesStillLocked?.ToString() ?? "?"}; "
                + $"fully processed: {fullyProcessed}; success: {resultContext.Success}; final: {resultContext.Final}";

            if (fullyProcessed)
            {
                // Once every associated id is done the record is dropped, so any further results
                // for this callback are ignored.
                this.containerCallbackInfos.TryRemove(callback.CallbackId, out _);
            }

            if (anyResult)
            {
                Log.Debug("Callback hit. {Msg}", msg);
            }
            else
            {
                // A final result for an id the record did not know counts as a failure in
                // telemetry when a hub is available.
                ToolsLocator.TeleHub?.CountFailures();
                Log.Error("Callback hit for unknown Id. {Msg}", msg);
            }
        }
    }
}
