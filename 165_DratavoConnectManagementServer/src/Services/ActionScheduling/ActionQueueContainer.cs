/*
 * Wraps one action request while it waits in a scheduling queue, and tracks its priority, its
 * resource figures and a lifecycle state that starts at Pending. The state leaves Pending at most
 * once, under a lock on the container. TryStartProcessing moves it to Processing, while the expiry
 * and overload paths move it to FailedToStartProcessing and report the failure to the request. The
 * handler registered by StartExpirationTracking is invoked and cleared when the container leaves
 * Pending by starting or by overloading. Detach splits part of the request into a new container
 * that shares the tracking id, queue and current state.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

using System;
using System.Linq;
using System.Threading;
using Dratavo.Connect.Common.ProcessingPriorities;

public class ActionQueueContainer
{
    private const Priorities DefaultPriority = Priorities.Medium;

    private const string ExpiredMessage = "Expired, sit in {0} queue too long ({1} min(s), starting from {2})";
    private const string OverloadedMessage = "{0} queue has too many items: {1}";

    /// <summary>
    /// Shared by all containers: Interlocked.Increment gives each new root container a distinct id
    /// starting at 1, even across threads.
    /// </summary>
    private static int TrackingIdCounter;

    private Action<ActionQueueContainer> CancellExpirationTrackingHandler;
    private DateTimeOffset expirationTrackingStartedAt;

    private Priorities priority;

    public int TrackingId { get; }

    public ActionRequestBase ActionRequest { get; private set; }
    public Priorities Priority => priority;
    public ActionQueueContainerStates State { get; private set; }
    public string FailureDescription { get; set; }

    public IContainersQueue ParentQueue { get; set; }

    public IResourcesRecord ResourcesProcessingRequirement { get; set; }
    public IResourcesRecord ResourcesProcessingPrice { get; set; }

    public ActionQueueContainer(ActionRequestBase actionRequest)
    {
        ActionRequest = actionRequest;
        // A request with no priority of its own is queued at Medium.
        priority = actionRequest.Priority ?? DefaultPriority;
        State = ActionQueueContainerStates.Pending;

        this.TrackingId = Interlocked.Increment(ref TrackingIdCounter);
    }

    public ActionQueueContainer(ActionRequestBase actionRequest, ActionQueueContainer parent)
    {
        ActionRequest = actionRequest;
        priority = actionRequest.Priority ?? DefaultPriority;
        // The child takes the parent's state and tracking id but not its expiration handler or
        // start time, so it has no handler to invoke when it leaves Pending.
        State = parent.State;

        this.TrackingId = parent.TrackingId;
    }

    /// <summary>
    /// Records the start time shown in the expiry message and stores the handler that is invoked
    /// once when the container leaves Pending by starting or by overloading; calling again replaces
    /// both.
    /// </summary>
    public void StartExpirationTracking(Action<ActionQueueContainer> processingStartedHandler)
    {
        CancellExpirationTrackingHandler = processingStartedHandler;
        expirationTrackingStartedAt = DateTimeOffset.UtcNow;
    }

    public bool TryStartProcessing()
    {
        bool startProcessingResult = false;

        lock (this)
        {
            // Failed states return false, while Processing returns true, so a second caller also
            // gets true but does not trigger the handler again.
            if (State != ActionQueueContainerStates.Pending && State != ActionQueueContainerStates.Processing)
            {
                return false;
            }

            if (State == ActionQueueContainerStates.Pending)
            {
                startProcessingResult = true;
                State = ActionQueueContainerStates.Processing;
            }
        }

        // The handler runs outside the lock, and only for the call that made the Pending to
        // Processing transition.
        if (startProcessingResult)
        {
            this.CancellExpirationTrackingHandler?.Invoke(this);
            this.CancellExpirationTrackingHandler = null;
        }

        return true;
    }

    public bool TrySetExpiredState(int expirationTimeMin)
    {
        lock (this)
        {
            // The message carries the queue id (or "?" when there is no parent queue), the given
            // minutes and the tracking start time; the state changes only if it is still Pending.
            string message = string.Format(ExpiredMessage, ParentQueue?.QueueId ?? "?", expirationTimeMin, expirationTrackingStartedAt);

            return SetFailedInternalThreadNotSafe(ActionRequestFailureReasons.Expired, message);
        }
    }

    public bool TrySetFailedDueToOverloading(int itemsNumber)
    {
        bool startProcessingResult = false;

        lock (this)
        {
            string message = string.Format(OverloadedMessage, ParentQueue?.QueueId ?? "?", itemsNumber);
            // The return value tells whether this call made the transition, and only then is the
            // handler invoked outside the lock.
            startProcessingResult = SetFailedInternalThreadNotSafe(ActionRequestFailureReasons.Overloading, message);
        }

        if (startProcessingResult)
        {
            this.CancellExpirationTrackingHandler?.Invoke(this);
            this.CancellExpirationTrackingHandler = null;
        }

        return startProcessingResult;
    }

    public ActionQueueContainer Detach(int numberOfIdsToDeath)
    {
        ActionQueueContainer detachedContnainer;

        lock (this)
        {
            // The request splits off part of its ids, and this container's resource records are
            // cleared; the new container starts with none either.
            var detachedActionRequest = ActionRequest.Detach(numberOfIdsToDeath);
            ResourcesProcessingRequirement = null;
            ResourcesProcessingPrice = null;

            //Should not reset State to saved Pending since in case if action request is already being processed we might override this state

            detachedContnainer = new ActionQueueContainer(detachedActionRequest, this)
            {
                ParentQueue = this.ParentQueue,
            };

            //Firing on timer version of container is not interested in fail reason, but let's keep it anyway (for debug purposes in case of intrusions into this class behaviour)
            detachedContnainer.FailureDescription = FailureDescription;
        }

        return detachedContnainer;
    }

    public override string ToString()
    {
        string flags = ActionRequest?.FireAndForget == true ? "fire and forget;" : "";

        // Lists at most the first ten associated ids after their count; the count is -1 when there
        // is no request.
        return $"TrackId: {TrackingId}; action: {ActionRequest?.Title ?? "?"}; {flags} requirements: {ResourcesProcessingRequirement?.ToString() ?? "?"}; price: {ResourcesProcessingPrice?.ToString() ?? "?"}; callback id: {ActionRequest?.Callback?.CallbackId.ToString() ?? "?"}; Ids({ActionRequest?.AssociatedUnitsIdsNormalized?.Count() ?? -1}): {string.Join(", ", ActionRequest?.AssociatedUnitsIdsNormalized?.Take(10) ?? [])}; typeId: {ActionRequest?.RequestTypeId.ToString() ?? "?"}; state: {State}; priority: {Priority}; queue: {ParentQueue?.QueueId}";
    }

    /// <summary>
    /// The caller must hold the lock on this container. Only Pending moves to
    /// FailedToStartProcessing, so an expiry or overload that arrives after processing started, or
    /// after an earlier failure, returns false and changes nothing.
    /// </summary>
    private bool SetFailedInternalThreadNotSafe(ActionRequestFailureReasons reason, string description)
    {
        if (State != ActionQueueContainerStates.Pending)
        {
            return false;
        }

        State = ActionQueueContainerStates.FailedToStartProcessing;
        FailureDescription = description;
        ActionRequest?.SetFailedDuringScheduling(reason, description);

        return true;
    }
}
