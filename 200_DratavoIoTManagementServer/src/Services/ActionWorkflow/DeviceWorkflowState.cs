/*
 * Tracks the per-operation statuses of one device workflow and serves as a single-use enumerator
 * over itself to drive them in order. Enumerating moves the workflow status from NotStarted to
 * InProgress, Dispose moves it to Completed, and Reset returns it to NotStarted; each switch
 * throws if the prior status differs, so every cycle must run enumerate, dispose, reset. MoveNext
 * walks operations by position, but a scheduled goto can redirect the next index and mark the
 * jumped-over operations Skipped. Nested action states reach back into their owner for the
 * fail-goto limit and to record completed subroutine results, which GetCurrentWorkflowResult
 * splices in before the owning action.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.IoT.ManagementServer.Services.ActionWorkflow;

internal class DeviceWorkflowState : IEnumerator<IWorkflowActionState>, IEnumerable<IWorkflowActionState>
{
    /// <summary>
    /// Per-action cap on how many times IncreaseFailGoToCounter returns true.
    /// </summary>
    private readonly int failGoToLimit;

    private readonly List<WorkflowActionState> actionsStates;
    /// <summary>
    /// Keyed by position in actionsStates; created on first insert and cleared by Reset.
    /// </summary>
    private Dictionary<int, DeviceWorkflowResult>? subroutines;

    /// <summary>
    /// Held as an int rather than the enum so Interlocked.Exchange can swap it.
    /// </summary>
    private int workFlowStatus;
    private int? currentIndex;
    /// <summary>
    /// Null means no action remains, so the next MoveNext returns false.
    /// </summary>
    private int? nextIndex;

    public DeviceWorkflowState(IDeviceWorkflowContext workflowContext, int failGoToLimit)
    {
        WorkflowContext = workflowContext;
        this.failGoToLimit = failGoToLimit;

        actionsStates = workflowContext.Operations
            .Select(a => new WorkflowActionState(a, this))
            .ToList();

        if (actionsStates.Count > 0)
        {
            nextIndex = 0;
        }
    }

    public IDeviceWorkflowContext WorkflowContext { get; }

    private int CurrentActionIndex
    {
        get
        {
            if (workFlowStatus != (int)WorkflowStatus.InProgress)
            {
                throw new Exception($"Current action can be evaluated only for running workflows (current status: {(WorkflowStatus)workFlowStatus}).");
            }

            if (!currentIndex.HasValue || currentIndex.Value >= actionsStates.Count)
            {
                throw new Exception($"Incorrect action index: {currentIndex} of {actionsStates.Count}");
            }

            return currentIndex.Value;
        }
    }

    IWorkflowActionState IEnumerator<IWorkflowActionState>.Current => actionsStates[CurrentActionIndex];

    [SuppressMessage("Style", "IDE0046: Simplify to an expression form", Justification = "Internal state machine")]
    IEnumerator<IWorkflowActionState> IEnumerable<IWorkflowActionState>.GetEnumerator()
    {
        // Returns this object, so a second enumeration without Reset finds status InProgress and
        // throws.
        SwitchWorkflowStateStatus(WorkflowStatus.NotStarted, WorkflowStatus.InProgress, "Workflow state can be iterated only once after reset");
        return this;
    }

    bool IEnumerator.MoveNext()
    {
        // With three actions: next 0 gives current 0, next 1; at current 2, next becomes null and
        // the following call returns false.
        currentIndex = nextIndex;
        if (!currentIndex.HasValue)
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

    void IDisposable.Dispose()
    {
        currentIndex = null;
        nextIndex = null;
        // Throws if the workflow was never enumerated, because the status would not be InProgress.
        SwitchWorkflowStateStatus(WorkflowStatus.InProgress, WorkflowStatus.Completed, "Workflow state was not iterated");
    }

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

        // Only a disposed (Completed) workflow can be reset; the positions and subroutines are
        // rebuilt first.
        SwitchWorkflowStateStatus(WorkflowStatus.Completed, WorkflowStatus.NotStarted, "Workflow reset can be only done from one thread");
    }

    /// <summary>
    /// Subroutine results for an index are listed before the action at that index, so the nested
    /// operations appear in the order they ran.
    /// </summary>
    public DeviceWorkflowResult GetCurrentWorkflowResult()
    {
        var result = new List<(IWorkflowOperation Action, WorkflowActionStatus Status)>();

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
    /// Looks up the target by the operation's PrimaryIndex, not by list position, taking the first
    /// match; returns false when the target is the current action.
    /// </summary>
    public bool ScheduleGoToTransition(int gotoIndex)
    {
        var nextOperationIndex = actionsStates.FindIndex(a => a.Operation.SequentialIndex.PrimaryIndex == gotoIndex);
        if (nextOperationIndex < 0)
        {
            throw new Exception($"Inconsistent 'goto' transition index'{gotoIndex}'");
        }

        if (currentIndex == nextOperationIndex)
        {
            return false;
        }

        nextIndex = nextOperationIndex;

        // Both the jumped-over range and the target are marked, skipping the current action.
        // Forward from 1 to 4 marks 2, 3 and 4; backward from 4 to 1 marks 1, 2 and 3. Only
        // NeverStarted actions change, so ones that already ran keep their status.
        var from = Math.Min(currentIndex!.Value, nextIndex!.Value);
        var to = Math.Max(currentIndex!.Value, nextIndex!.Value);
        for (var i = from; i <= to; i++)
        {
            if (i == currentIndex)
            {
                continue;
            }

            actionsStates[i].ChangeStatusIfPossible(WorkflowActionStatus.NeverStarted, WorkflowActionStatus.Skipped);
        }

        return true;
    }

    private void SwitchWorkflowStateStatus(WorkflowStatus expectedOldStatus, WorkflowStatus newStatus, string errorMessage)
    {
        // The new status is written atomically and the old one compared, so two threads racing on
        // the same transition cannot both pass.
        if (Interlocked.Exchange(ref workFlowStatus, (int)newStatus) != (int)expectedOldStatus)
        {
            throw new Exception(errorMessage);
        }
    }

    object IEnumerator.Current => ((IEnumerator<IWorkflowActionState>)this).Current;

    /// <summary>
    /// Unlike the generic overload, this returns the enumerator without switching the workflow
    /// status.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return this;
    }

    private void InsertCompletedSubroutine(WorkflowActionState action, DeviceWorkflowResult subroutineResult)
    {
        // The action is located by reference, since WorkflowActionState does not override
        // equality.
        var index = actionsStates.IndexOf(action);
        if (index < 0)
        {
            throw new Exception("Cannot insert completed subroutine");
        }

        subroutines ??= [];
        // A later subroutine for the same action replaces the earlier one.
        subroutines[index] = subroutineResult;
    }

    private class WorkflowActionState(IWorkflowOperation action, DeviceWorkflowState deviceWorkflowState) : IWorkflowActionState
    {
        private int failGotoCounter;

        public IWorkflowOperation Operation { get; } = action;

        public WorkflowActionStatus Status { get; private set; } = WorkflowActionStatus.NeverStarted;

        /// <summary>
        /// Counts up until the limit is reached: with a limit of 2 it returns true, true, then
        /// false; a limit of 0 always returns false.
        /// </summary>
        public bool IncreaseFailGoToCounter()
        {
            if (failGotoCounter < deviceWorkflowState.failGoToLimit)
            {
                failGotoCounter++;
                return true;
            }

            return false;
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
        /// Changes the status only when it currently equals the given one, leaving other statuses
        /// untouched.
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
            // Returns the action to its initial status and clears its fail-goto count, matching a
            // fresh construction.
            Status = WorkflowActionStatus.NeverStarted;
            failGotoCounter = 0;
        }
    }

    private enum WorkflowStatus
    {
        NotStarted,
        InProgress,
        Completed
    }
}
