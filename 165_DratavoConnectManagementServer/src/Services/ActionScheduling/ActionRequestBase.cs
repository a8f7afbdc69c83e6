/*
 * Base for schedulable action requests. Subclasses supply the title, type, priority, ids and
 * detaching, while the base holds the result callback and normalizes ids so that queue code never
 * sees a null or empty set.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;

public abstract class ActionRequestBase : IActionRequest
{
    /// <summary>
    /// Sentinel returned when a request has no associated ids; its single -1 also shows up in
    /// container descriptions.
    /// </summary>
    private static readonly int[] emptyUnitsIdsCollection = { -1 };

    public ActionResultCallback Callback { get; private set; }

    public bool AssociatedUnitsExists => AssociatedUnitsIdsNormalized.Any();

    public IEnumerable<int> AssociatedUnitsIdsNormalized
    {
        get
        {
            // Null or empty ids both map to the shared {-1} sentinel; otherwise the subclass
            // collection is returned as is.
            if (this.AssociatedIds == null || this.AssociatedIds.Any() == false)
            {
                return emptyUnitsIdsCollection;
            }
            
            return AssociatedIds;
        }
    }

    public ActionRequestBase(ActionResultCallback callback)
    {
        Callback = callback;
    }

    public abstract string Title { get; }

    public abstract RequestTypeIds RequestTypeId { get; }
    public abstract Priorities? Priority { get; }

    public abstract bool FireAndForget { get; }

    protected abstract IEnumerable<int> AssociatedIds { get; }
    
    public abstract void OverridePriority(Priorities Priorities);
    public virtual void SetFailedDuringScheduling(ActionRequestFailureReasons reason, string description) { }

    public ActionResultCallback SubscribeToCallback(ActionResultCallbackHandlerDelegate callbackHandler)
    {
        if(FireAndForget)
        {
            throw new Exception($"Action request {Title} does not support a result callback feature");
        }

        // Fire-and-forget requests are rejected above. The existing callback, the normalized ids
        // and the handler go to ActionResultCallback.Subscribe, and its result replaces Callback.
        Callback = ActionResultCallback.Subscribe(Callback, AssociatedUnitsIdsNormalized, callbackHandler, null, null);

        return Callback;
    }

    public abstract ActionRequestBase Detach(int idsNumberToDetach);
}
