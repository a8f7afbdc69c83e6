/*
 * Tracks a set of associated ids whose action results are awaited and passes each incoming result
 * through a chain built from its own handlers and those of every ancestor. A child created from a
 * parent takes over a subset of the parent's ids, removing them from the parent and raising the
 * parent's childrenCount. Final results consume ids. Once a callback holds no ids and no live
 * children, it disposes itself. Disposal notifies the parent, which may cascade up the chain, then
 * calls the tracker's disposed handler and runs the fully-completed handler. Each instance locks
 * on its own associatedIds set, and a finalizer handles instances that were never disposed.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using Serilog;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Services.Actions;

/// <summary>
/// Internal implementation of IActionResultCallback registered in action results tracker.
/// </summary>
public class ActionResultCallback : ActionResultCallbackBase, IActionResultCallbackInfo
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    private static IActionResultCallbackTeleHub? teleHub;
    /// <summary>
    /// Shared by all instances and incremented with Interlocked, so ids are distinct per process
    /// until the uint wraps; the first id is 1.
    /// </summary>
    private static uint CallbackIdsCounter;

    public uint CallbackId { get; private set; }
    public uint? ParentCallbackId => parent?.CallbackId;

    /// <summary>
    /// Ids whose results are still awaited; it is also the lock object for this instance's state.
    /// </summary>
    private HashSet<int> associatedIds;
    private CallbackHandlersCollection? callbackHandlers;
    private bool disposed;
    private ActionResultCallback? parent;
    /// <summary>
    /// Registered children that have not yet disposed; this instance cannot dispose until the count
    /// is zero.
    /// </summary>
    private uint childrenCount;
    private Action? fullyCompletedHandler;
    private ActionContextBag? requestContext;
    public ActionContextBag RequestContext => requestContext ??= new ActionContextBag();

    /// <summary>
    /// Static method to initialize telemetry.
    /// </summary>
    /// <param name="telemetryService"></param>
    public static void InitializeTelemetry(ITelemetryService telemetryService)
    {
        // A null telemetryService leaves teleHub null, and every telemetry call below is
        // null-conditional, so those calls become no-ops.
        teleHub = telemetryService?.GetTelemetryHub<IActionResultCallbackTeleHub>(nameof(ActionResultCallback));
    }

    public static ActionResultCallback? Subscribe(ActionResultCallback? callback, IEnumerable<int> associatedIds, ActionResultCallbackHandlerDelegate callbackHandler,
                                                  ActionResultPostCallbackHandlerDelegate? postCallbackHandler = null, Action? fullyProcessedHandler = null)
    {
        // With no parent a root callback is built; otherwise a child is built that claims the
        // given ids from the parent.
        return callback is null
                   ? new ActionResultCallback(associatedIds, callbackHandler, postCallbackHandler, fullyProcessedHandler)
                   : new ActionResultCallback(callback, associatedIds, callbackHandler, postCallbackHandler, fullyProcessedHandler);
    }
    
    public static ActionResultCallback? Subscribe(ActionResultCallback? callback, IEnumerable<int> associatedIds, ActionResultInterruptibleCallbackHandlerDelegate interruptibleCallbackHandler,
                                                  ActionResultPostCallbackHandlerDelegate? postCallbackHandler = null, Action? fullyProcessedHandler = null)
    {
        // Same as the overload above, but with the interruptible handler kind; the null fills the
        // plain handler slot.
        return callback is null
                   ? new ActionResultCallback(associatedIds, null, interruptibleCallbackHandler, postCallbackHandler, fullyProcessedHandler)
                   : new ActionResultCallback(callback, associatedIds, null, interruptibleCallbackHandler, postCallbackHandler, fullyProcessedHandler);
    }
    
    public static ActionResultCallback Create(IEnumerable<int> associatedIds, ActionResultCallbackHandlerDelegate callbackHandler, ActionResultPostCallbackHandlerDelegate? postCallbackHandler = null,
                                              Action? fullyProcessedHandler = null)
    {
        return new ActionResultCallback(associatedIds, callbackHandler, postCallbackHandler, fullyProcessedHandler);
    }

    private ActionResultCallback(ActionResultCallback parent, IEnumerable<int> associatedIds, ActionResultCallbackHandlerDelegate? callbackHandler, ActionResultInterruptibleCallbackHandlerDelegate? interruptibleCallbackHandler,
                                 ActionResultPostCallbackHandlerDelegate? postCallbackHandler, Action? fullyCompletedHandler)
        : this(associatedIds, callbackHandler, interruptibleCallbackHandler, postCallbackHandler, fullyCompletedHandler)
    {
        if (parent is null)
        {
            teleHub?.CountFailures();
            throw new ArgumentException("Parent callback is not specified");
        }

        // With no ids, the delegated constructor has already marked this instance disposed and
        // reported completion, so the child never attaches to the parent; the guard keeps
        // completion from being reported twice.
        if (!this.associatedIds.Any())
        {
            if (!disposed)
            {
                ReportFullyProcessed();
            }
            return;
        }

        try
        {
            // Registration moves these ids out of the parent's set. If the parent rejects it, this
            // child is marked disposed and completion is reported before rethrowing.
            this.parent = parent;
            this.parent.RegisterChildCallback(this, this.associatedIds);
        }
        catch (Exception e)
        {
            teleHub?.CountFailures();
            teleHub?.CallbackDisposed();

            disposed = true;
            ReportFullyProcessed();
            
            Log.Error(e, "Callback {ActionResutCallback}, failed to register itself as a children for {Parent}", ToString(), this.parent.ToString());
            throw;
        }
    }

    //Used for root callbacks
    protected ActionResultCallback(IEnumerable<int> associatedIds, ActionResultCallbackHandlerDelegate? callbackHandler, ActionResultPostCallbackHandlerDelegate? postCallbackHandler, Action? fullyCompletedHandler) 
        : this(associatedIds, callbackHandler, null, postCallbackHandler, fullyCompletedHandler)
    {
    }
    
    protected ActionResultCallback(IEnumerable<int> associatedIds, ActionResultInterruptibleCallbackHandlerDelegate? interruptibleCallbackHandler, ActionResultPostCallbackHandlerDelegate? postCallbackHandler, Action? fullyCompletedHandler) 
        : this(associatedIds, null, interruptibleCallbackHandler, postCallbackHandler, fullyCompletedHandler)
    {
    }

    //Used for child callbacks
    protected ActionResultCallback(ActionResultCallback parent, IEnumerable<int> associatedIds, ActionResultCallbackHandlerDelegate? callbackHandler, ActionResultPostCallbackHandlerDelegate? postCallbackHandler, Action? fullyCompletedHandler) 
        : this(parent, associatedIds, callbackHandler, null, postCallbackHandler, fullyCompletedHandler)
    {
    }
    
    protected ActionResultCallback(ActionResultCallback parent, IEnumerable<int> associatedIds, ActionResultInterruptibleCallbackHandlerDelegate? interruptibleCallbackHandler, ActionResultPostCallbackHandlerDelegate? postCallbackHandler, Action? fullyCompletedHandler)
        : this(parent, associatedIds, null, interruptibleCallbackHandler, postCallbackHandler, fullyCompletedHandler)
    {
    }

    private ActionResultCallback(IEnumerable<int> associatedIds, ActionResultCallbackHandlerDelegate? callbackHandler, ActionResultInterruptibleCallbackHandlerDelegate? interruptibleCallbackHandler, ActionResultPostCallbackHandlerDelegate? postCallbackHandler, Action? fullyCompletedHandler)
    {
        try
        {
            // The id is taken first, so even a callback that fails below has a distinct id for
            // logs.
            CallbackId = Interlocked.Increment(ref CallbackIdsCounter);
            this.fullyCompletedHandler = fullyCompletedHandler;
            // A callback with nothing to wait for is complete at birth. For example,
            // Subscribe(null, [], h) returns an instance whose fully-completed handler has already
            // run and which never dispatches to h.
            if (associatedIds == null || !associatedIds.Any())
            {
                disposed = true;
                ReportFullyProcessed();

                this.associatedIds = new HashSet<int>();                     
                return;
            }

            // Checked only when ids are present; at least one of the two handler kinds is
            // required.
            if (callbackHandler == null && interruptibleCallbackHandler == null)
            {
                teleHub?.CountFailures();
                throw new ArgumentException("Callback handler is not specified");
            }
            teleHub?.CallbackCreated();
            callbackHandlers = new CallbackHandlersCollection(callbackHandler, interruptibleCallbackHandler, postCallbackHandler);
            // Copied into a set, so duplicate ids collapse: ids [5, 5, 7] leave two awaited
            // results.
            this.associatedIds = new HashSet<int>(associatedIds);

        }
        catch (Exception)
        {
            // Report as fully processed to avoid resource leakage
            disposed = true;
            ReportFullyProcessed();

            throw;
        }
    }
    
    /// <summary>
    /// Acts only on instances never disposed. It logs at most ten of the remaining ids, then pushes
    /// a context carrying the lost-callback message through the handler chain for each remaining
    /// id.
    /// </summary>
    ~ActionResultCallback()
    {
        try
        {
            if (!disposed)
            {
                try
                {
                    teleHub?.LostCallbackDetected();
                    teleHub?.CountFailures();
                    disposed = true;
                    var message = $"Found a lost (not properly disposed) ActionResultCallback instance: {ToString()}, associated ids (count: {associatedIds.Count}): {string.Join(",", associatedIds.Take(10))}";
                    
                    
                    Log.Error(message);
                    teleHub?.CallbackDisposed();

                    if (associatedIds != null && associatedIds.Count > 0)
                    {
                        foreach (var associatedId in associatedIds)
                        {
                            var context = new ActionResultContext(false, true, associatedId, message);

                            // Blocks the finalizer thread until each handler run finishes;
                            // exceptions inside are logged by the internal method.
                            Task.Run(() => TriggerCallbackHandlersInternalAsync(context)).ConfigureAwait(false).GetAwaiter().GetResult();
                        }

                        associatedIds.Clear();
                    }
                }
                catch (Exception e)
                {
                    teleHub?.CountFailures();
                    Log.Error(e, "Failed to finalize a lost ActionResultCallback instance: {U}", CallbackId);
                }
            }
        }
        catch
        {
            //Absolutely nothing can be done in this case except for bypassing the exception
        }
    }

    public async Task TriggerCallbackHandlersAsync(ActionResultContext resultContext)
    {
        var runDispose = false;
        var anyActionFound = false;
        // The id check, removal and disposal decision happen under one lock, so two concurrent
        // results cannot both decide to dispose.
        lock (associatedIds)
        {
            // A final result consumes its id, while an intermediate one only needs the id to be
            // present. Example: with ids {1, 2}, a final result for 1 leaves {2} and no disposal.
            // A later final result for 2 empties the set and, with no children, sets runDispose.
            if (resultContext.Final)
            {
                anyActionFound = associatedIds.Remove(resultContext.AssociatedId);
            }
            else
            {
                anyActionFound = associatedIds.Contains(resultContext.AssociatedId);
            }


            if (!disposed && anyActionFound)
            {
                if (CheckCanBeDisposedThreadNotSafe())
                {
                    runDispose = true;
                }
            }
        }

        // Ids not being awaited are logged and dropped without running handlers. This includes a
        // second final result for the same id and an id already handed to a child.
        if (!anyActionFound)
        {
            teleHub?.CountFailures();
            Log.Error(
                      "Unexpected result for callback with id {U}, associated id = {ResultContextAssociatedId}, known associated ids = {AssociatedIdsCount} ",
                      CallbackId, resultContext.AssociatedId, associatedIds.Count);

            return;
        }

        try
        {
            await TriggerCallbackHandlersInternalAsync(resultContext);
        }
        finally
        {
            // Runs in finally, after the handlers, so completion is reported only once this last
            // result has been handled.
            if (runDispose)
            {
                Dispose();
            }
        }
    }

    public override string ToString()
    {
        // Example: id 12 with parent 3 and no children gives "cid:12[parent cid:3;
        // childrenCount:0]".
        return $"cid:{CallbackId}" + (ParentCallbackId.HasValue ? $"[parent cid:{ParentCallbackId.Value}; childrenCount:{childrenCount}]" : $"[childrenCount:{childrenCount}]");
    }

    private async Task TriggerCallbackHandlersInternalAsync(ActionResultContext resultContext)
    {
        try
        {
            // The list starts with this callback and walks up to the root, so the child's handlers
            // come first. callbackHandlers is null for an instance created without ids.
            var callbacks = new List<CallbackHandlersCollectionInfo> { new (this, callbackHandlers) };

            for (var p = parent; p != null; p = p.parent)
            {
                callbacks.Add(new CallbackHandlersCollectionInfo(p, p.callbackHandlers));
            }

            var callbackHandlersChain = new CallbackHandlersChain(callbacks, this, resultContext);
            await callbackHandlersChain.NotifySubscribersAsync();
        }
        catch (Exception e)
        {
            teleHub?.CountFailures();
            // Errors from any handler are logged, not rethrown, so neither
            // TriggerCallbackHandlersAsync callers nor the finalizer see them.
            Log.Error(e, "Failed to call an action callback handler, processing will be terminated");
        }
    }

    private void RegisterChildCallback(IActionResultCallbackInfo child, HashSet<int> childRelatedIds)
    {
        if (child is null)
        {
            throw new ArgumentException("Callback " + ToString() + " failed to register a child. It is not specified");
        }

        if (childRelatedIds is null || !childRelatedIds.Any())
        {
            throw new ArgumentException($"Callback {ToString()} failed to register a child {child}. Child ids collection is empty");
        }

        // Locks the parent's set, so registration is serialized with results arriving at the
        // parent.
        lock (associatedIds)
        {
            // All ids are checked before any change, so a failed registration leaves this parent
            // untouched.
            foreach (var childRelatedId in childRelatedIds)
            {
                if (!associatedIds.Contains(childRelatedId))
                {
                    throw new Exception($"Callback {ToString()} failed to register a child {child}. Id {childRelatedId} is not know for the parent Callback");
                }
            }

            foreach (var childRelatedId in childRelatedIds)
            {
                associatedIds.Remove(childRelatedId);
            }

            // After the move, the parent no longer accepts results for these ids. Even with an
            // empty set, it does not dispose while childrenCount is above zero.
            childrenCount++;
        }
    }

    private void ChildDisposed()
    {
        var callDispose = false;
        
        lock (associatedIds)
        {
            // Called from a child's Dispose. When this brings the count to zero and no ids remain,
            // disposal cascades to this callback and then to its own parent.
            childrenCount--;

            if (!disposed)
            {
                if (CheckCanBeDisposedThreadNotSafe())
                {
                    callDispose = true;
                }
            }
        }

        if (callDispose)
        {
            Dispose();
        }
    }

    private bool CheckCanBeDisposedThreadNotSafe()
    {
        // The caller must hold the associatedIds lock.
        return childrenCount <= 0 && !associatedIds.Any();
    }
    
    private void Dispose()
    {
        // The flag is flipped under the lock, so Dispose runs its effects at most once, even when
        // a last result and a child's disposal race.
        lock (associatedIds)
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
        }

        // Runs after this instance's lock is released, so only the parent's lock is held during
        // the notification.
        if (parent != null)
        {
            try
            {
                parent.ChildDisposed();
            }
            catch (Exception e)
            {
                teleHub?.CountFailures();
                Log.Error(e, "Callback {S} failed to notify parent {ToString1} about disposing", ToString(), parent.ToString());
            }
        }

        teleHub?.CallbackDisposed();
        // The tracker's handler is invoked once with the callback id and then cleared.
        var disposedHandler = UnderlyingTrackerCallbackDisposedHandler;
        if (disposedHandler != null)
        {
            disposedHandler.Invoke(CallbackId);
            UnderlyingTrackerCallbackDisposedHandler = null;
        }

        // Completion is reported last, after the parent and the tracker have been told.
        ReportFullyProcessed();
    }

    private void ReportFullyProcessed()
    {
        try
        {
            // Handler exceptions are logged and swallowed, so they never escape constructors,
            // Dispose or the finalizer.
            fullyCompletedHandler?.Invoke();
        }
        catch (Exception e)
        {
            Log.Error(e, "Filed to inform about end of processing");
        }
    }
}
