/*
 * Tracks one device's workflow run as a single-pass enumerator over per-operation states, with the
 * object serving as both the enumerable and its own enumerator. GetEnumerator moves the run from
 * NotStarted to InProgress, Dispose moves it from InProgress to Completed, and Reset moves it from
 * Completed back to NotStarted; calling these out of that order throws. MoveNext reads the index
 * from nextIndex, and ScheduleGoToTransition can overwrite that index to jump forward or backward.
 * Completed subroutine results are stored by action position and placed in front of that action's
 * own entry when the flat result is built.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.Connect.ManagementServer.Services.ActionWorkflow;

internal class DeviceWorkflowState : IEnumerator<IWorkflowActionState>, IEnumerable<IWorkflowActionState>
{
    private enum WorkflowStatus
    {
        NotStarted = 0,
        InProgress,
        Completed
    }
    /// <summary>
    /// Per-action cap on how many times IncreaseFailGoToCounter may succeed.
    /// </summary>
    private readonly int failGoToLimit;
    private readonly List<WorkflowActionState> actionsStates;
    /// <summary>
    /// Keyed by position in actionsStates; it is created on the first insert and cleared by Reset.
    /// </summary>
    private Dictionary<int, DeviceWorkflowResult>? subroutines;
    /// <summary>
    /// Kept as an int rather than the enum so that Interlocked.Exchange can swap it atomically.
    /// </summary>
    private int workFlowStatus = (int)WorkflowStatus.NotStarted;
    /// <summary>
    /// currentIndex is the action being yielded and nextIndex is the one MoveNext will take; a null
    /// nextIndex ends the iteration.
    /// </summary>
    private int? currentIndex;
    private int? nextIndex;

    public DeviceWorkflowState(IDeviceWorkflowContext workflowContext, int failGoToLimit)
    {
        WorkflowContext = workflowContext;
        this.failGoToLimit = failGoToLimit;
        actionsStates = workflowContext.Operations.Select(a => new WorkflowActionState(a, this)).ToList();
        // With no operations nextIndex stays null, so the first MoveNext returns false.
        if (actionsStates.Count > 0)
        {
            nextIndex = 0;
        }
    }

    /// <summary>
    /// Holds one operation's status and fail-goto count, with a back-reference to the owner for its
    /// limit and subroutine storage.
    /// </summary>
    private class WorkflowActionState : IWorkflowActionState
    {
        private readonly DeviceWorkflowState deviceWorkflowState;
        private int failGotoCounter;

        public IWorkflowOperation Operation { get; }
        public WorkflowActionStatus Status { get; private set; }

        public WorkflowActionState(IWorkflowOperation action, DeviceWorkflowState deviceWorkflowState)
        {
            Operation = action;
            this.deviceWorkflowState = deviceWorkflowState;
            Status = WorkflowActionStatus.NeverStarted;
        }

        /// <summary>
        /// With a limit of 2, successive calls return true, true, then false until Reset; with a
        /// limit of 0 or less, no call returns true.
        /// </summary>
        public bool IncreaseFailGoToCounter()
        {
            if (failGotoCounter >= deviceWorkflowState.failGoToLimit)
            {
                return false;
            }
            failGotoCounter++;
            return true;
        }

        public void SetStatus(WorkflowActionStatus status)
        {
            Status = status;
        }

        public void InsertCompletedSubroutine(DeviceWorkflowResult subroutineResult)
        {
            deviceWorkflowState.InsertCompletedSubroutine(this, subroutineResult);
        }

        /// <summary>
        /// Goto transitions use this so that only actions still NeverStarted become Skipped,
        /// leaving finished ones untouched.
        /// </summary>
        public void ChangeStatusIfPossible(WorkflowActionStatus from, WorkflowActionStatus to)
        {
            if (Status == from)
            {
                Status = to;
            }
        }

        public void Reset()
        {
            Status = WorkflowActionStatus.NeverStarted;
            failGotoCounter = 0;
        }
    }

    /// <summary>
    /// Throws before the first MoveNext, after the last action, or outside an active iteration.
    /// </summary>
    private int CurrentActionIndex
    {
        get
        {
            if (workFlowStatus != (int)WorkflowStatus.InProgress)
            {
                throw new Exception($"Current action can be evaluated only for running workflows (current status: {(WorkflowStatus)workFlowStatus}).");
            }
            if (currentIndex is not { } index || index >= actionsStates.Count)
            {
                throw new Exception($"Incorrect action index: {currentIndex} of {actionsStates.Count}");
            }
            return index;
        }
    }

    public IDeviceWorkflowContext WorkflowContext { get; }

    /// <summary>
    /// For 3 actions with a 2-entry subroutine stored at index 1, the result is a0, s0, s1, a1, a2.
    /// </summary>
    public DeviceWorkflowResult GetCurrentWorkflowResult()
    {
        var result = new List<(IWorkflowOperation Operation, WorkflowActionStatus Status)>();
        for (var i = 0; i < actionsStates.Count; i++)
        {
            if (subroutines != null && subroutines.TryGetValue(i, out var subroutine))
            {
                result.AddRange(subroutine.ActionStatuses);
            }
            var actionState = actionsStates[i];
            result.Add((actionState.Operation, actionState.Status));
        }
        return new DeviceWorkflowResult(result);
    }

    /// <summary>
    /// The target is matched by the operation's PrimaryIndex rather than by list position, and an
    /// unknown index throws. A jump to the current action returns false and leaves nextIndex as it
    /// was. If the current index is 1 and the target is 4, indexes 2, 3 and 4 (the target included)
    /// become Skipped if they are still NeverStarted. If the current index is 4 and the target is
    /// 1, indexes 1 to 3 are checked.
    /// </summary>
    public bool ScheduleGoToTransition(int gotoIndex)
    {
        var nextActionIndex = actionsStates.FindIndex(a => a.Operation.SequentialIndex.PrimaryIndex == gotoIndex);
        if (nextActionIndex < 0)
        {
            throw new Exception($"Inconsistent 'goto' transition index'{gotoIndex}'");
        }
        if (currentIndex == nextActionIndex)
        {
            return false;
        }
        nextIndex = nextActionIndex;
        // This needs an action in progress; a null currentIndex makes Value throw.
        var rangeStart = Math.Min(currentIndex!.Value, nextIndex.Value);
        var rangeEnd = Math.Max(currentIndex.Value, nextIndex.Value);
        for (var i = rangeStart; i <= rangeEnd; i++)
        {
            if (i != currentIndex)
            {
                actionsStates[i].ChangeStatusIfPossible(WorkflowActionStatus.NeverStarted, WorkflowActionStatus.Skipped);
            }
        }
        return true;
    }

    [SuppressMessage("ReSharper", "InlineOutVariableDeclaration")]
    [SuppressMessage("Style", "IDE0059: Unnecessary assignment of a value")]
    private void SwitchWorkflowStateStatus(WorkflowStatus expectedOldStatus, WorkflowStatus newStatus, string errorMessage)
    {
        // The atomic swap means that when two calls race, only one sees the expected old status
        // and the other throws.
        if (Interlocked.Exchange(ref workFlowStatus, (int)newStatus) != (int)expectedOldStatus)
        {
            throw new Exception(errorMessage);
        }
    }

    #region IEnumerable<IWorkflowActionState> implementation

    IWorkflowActionState IEnumerator<IWorkflowActionState>.Current => actionsStates[CurrentActionIndex];

    object IEnumerator.Current => ((IEnumerator<IWorkflowActionState>)this).Current;

    /// <summary>
    /// Returning itself means a second enumeration before Reset fails on the status switch.
    /// </summary>
    IEnumerator<IWorkflowActionState> IEnumerable<IWorkflowActionState>.GetEnumerator()
    {
        SwitchWorkflowStateStatus(WorkflowStatus.NotStarted, WorkflowStatus.InProgress,
            "Workflow state can be iterated only once after reset");
        return this;
    }

    /// <summary>
    /// Unlike the generic overload, this does not switch the status.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() => this;

    #endregion

    #region IEnumerator implementation

    /// <summary>
    /// The following index is preset here, so a goto scheduled while an action is being handled
    /// replaces it. With 3 actions the yields are 0, 1 and 2, then false.
    /// </summary>
    bool IEnumerator.MoveNext()
    {
        currentIndex = nextIndex;
        if (currentIndex == null)
        {
            return false;
        }
        if (currentIndex + 1 < actionsStates.Count)
        {
            nextIndex = currentIndex + 1;
        }
        else
        {
            nextIndex = null;
        }
        return true;
    }

    /// <summary>
    /// This throws unless the run is InProgress, that is, unless it was started through the generic
    /// GetEnumerator.
    /// </summary>
    void IDisposable.Dispose()
    {
        currentIndex = null;
        nextIndex = null;
        SwitchWorkflowStateStatus(WorkflowStatus.InProgress, WorkflowStatus.Completed,
            "Workflow state was not iterated");
    }

    /// <summary>
    /// This restores NeverStarted statuses, zeroes the goto counters, drops subroutines and
    /// restarts at index 0. It is only valid after Dispose has marked the run Completed.
    /// </summary>
    void IEnumerator.Reset()
    {
        foreach (var action in actionsStates)
        {
            action.Reset();
        }
        currentIndex = null;
        nextIndex = null;
        subroutines = null;
        if (actionsStates.Count > 0)
        {
            nextIndex = 0;
        }
        SwitchWorkflowStateStatus(WorkflowStatus.Completed, WorkflowStatus.NotStarted,
            "Workflow reset can be only done from one thread");
    }

    #endregion

    /// <summary>
    /// The action is located by reference, and inserting again for the same action replaces the
    /// earlier result.
    /// </summary>
    private void InsertCompletedSubroutine(WorkflowActionState action, DeviceWorkflowResult subroutineResult)
    {
        var index = actionsStates.IndexOf(action);
        if (index < 0)
        {
            throw new Exception("Cannot insert completed subroutine");
        }
        subroutines ??= [];
        subroutines[index] = subroutineResult;
    }

}
