/*
 * Accumulates counter deltas for one tracking row. Each create or complete call first turns a null
 * counter into 0 and then adds or subtracts one, so untouched counters stay null while touched
 * ones hold the net change. One instance can take several events before it is written out. For
 * example, an execution created in progress and then completed as failed leaves ExecutionsCount 1,
 * ExecutionsInProgressCount 0 and ExecutionsFailedCount 1. ToString gives a short form of the ids
 * and whichever counters are set.
 */
using System.Text;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

/// <summary>
/// Holds counter deltas for one activity and, optionally, one action, target or execution. A null
/// counter means no change and becomes a database null; a value is added to the stored total.
/// </summary>
public class UpdateStateCountersDto : ICountersTracker
{
    /// <summary>
    /// The only required id; the three optional ids below are written as database nulls when unset.
    /// </summary>
    public Guid ActivityId { get; set; }

    public int? ActionId { get; set; }

    /// <summary>
    /// When null, the target counters update cannot match this row to any target, since SQL
    /// equality with null never holds.
    /// </summary>
    public int? TargetId { get; set; }

    public int? ExecutionId { get; set; }

    #region counters

    public int? ActionsCount { get; set; }

    public int? ActionsInProgressCount { get; set; }

    public int? ActionsSucceededCount { get; set; }

    public int? ActionsFailedCount { get; set; }

    public int? TargetsCount { get; set; }

    public int? TargetsFailedCount { get; set; }

    public int? TargetsSucceededCount { get; set; }     

    public int? TargetsSkippedCount { get; set; }

    public int? ExecutionsCount { get; set; }

    public int? ExecutionsInProgressCount { get; set; }

    public int? ExecutionsSucceededCount { get; set; }

    public int? ExecutionsFailedCount { get; set; }

    public int? ExecutionsSkippedCount { get; set; }

    public int? ArtefactsCount { get; set; }

    #endregion

    #region ICountersTracker

    /// <summary>
    /// Only actions that start in progress add to the in-progress delta.
    /// </summary>
    public void CountActionCreated(ActivityTrackingProgressState state)
    {
        // A first call on a null counter gives 1; later calls add to the running delta.
        ActionsCount = (ActionsCount ?? 0) + 1;
        if (state == ActivityTrackingProgressState.InProgress)
        {
            ActionsInProgressCount = (ActionsInProgressCount ?? 0) + 1;
        }
    }

    public void CountTargetCreated()
    {
        // Targets carry no state here, so creation raises only the total.
        TargetsCount = (TargetsCount ?? 0) + 1;
    }

    public void CountExecutionCreated(ActivityTrackingProgressState state)
    {
        ExecutionsCount = (ExecutionsCount ?? 0) + 1;
        if (state == ActivityTrackingProgressState.InProgress)
        {
            ExecutionsInProgressCount = (ExecutionsInProgressCount ?? 0) + 1;
        }
    }

    public void CountArtifactCreated()
    {
        ArtefactsCount = (ArtefactsCount ?? 0) + 1;
    }

    /// <summary>
    /// Each completion takes one from in-progress, so the delta can go negative, e.g. -1
    /// in-progress and +1 succeeded. Other result states change nothing.
    /// </summary>
    public void CountActionCompleted(UpdateStateDto state)
    {
        // Casting to the nullable enum lets a missing result state reach the switch, where it
        // matches no case and changes nothing.
        switch ((ActivityTrackingResultState?)state.ResultState)
        {
            case ActivityTrackingResultState.Succeeded:
                // Completions accumulate, so two successes on one instance give in-progress -2 and
                // succeeded 2.
                ActionsInProgressCount = (ActionsInProgressCount ?? 0) - 1;
                ActionsSucceededCount = (ActionsSucceededCount ?? 0) + 1;
                break;
            case ActivityTrackingResultState.Failed:
                ActionsInProgressCount = (ActionsInProgressCount ?? 0) - 1;
                ActionsFailedCount = (ActionsFailedCount ?? 0) + 1;
                break;
            // Canceled actions leave in-progress without adding to any outcome counter.
            case ActivityTrackingResultState.Interrupted:
                ActionsInProgressCount = (ActionsInProgressCount ?? 0) - 1;
                break;
        }
    }

    public void CountExecutionCompleted(UpdateStateDto state)
    {
        switch ((ActivityTrackingResultState?)state.ResultState)
        {
            case ActivityTrackingResultState.Succeeded:
                ExecutionsInProgressCount = (ExecutionsInProgressCount ?? 0) - 1;
                ExecutionsSucceededCount = (ExecutionsSucceededCount ?? 0) + 1;
                break;
            case ActivityTrackingResultState.Failed:
                ExecutionsInProgressCount = (ExecutionsInProgressCount ?? 0) - 1;
                ExecutionsFailedCount = (ExecutionsFailedCount ?? 0) + 1;
                break;
            // Unlike actions, canceled executions are counted as skipped.
            case ActivityTrackingResultState.Interrupted:
                ExecutionsInProgressCount = (ExecutionsInProgressCount ?? 0) - 1;
                ExecutionsSkippedCount = (ExecutionsSkippedCount ?? 0) + 1;
                break;
        }
    }

    #endregion

    /// <summary>
    /// Compact log form: ids first, then each counter group separated by ';', listing only counters
    /// that are set.
    /// </summary>
    public override string ToString()
    {
        // For ActivityId G, TargetId 7 and TargetsCount 1 the result is "a:G, t:7 => ; T:1 ; ;".
        // The group separators are written even when a group is empty.
        StringBuilder buffer = new StringBuilder($"a:{ActivityId}");

        // Append returns the same builder, so the reassignment keeps one buffer throughout.
        buffer = ActionId.HasValue ? buffer.Append($", aa:{ActionId}") : buffer;
        buffer = TargetId.HasValue ? buffer.Append($", t:{TargetId}") : buffer;
        buffer = ExecutionId.HasValue ? buffer.Append($", e:{ExecutionId}") : buffer;
        buffer.Append(" =>");

        buffer = ActionsCount.HasValue ? buffer.Append($" A:{ActionsCount}") : buffer;
        buffer = ActionsInProgressCount.HasValue ? buffer.Append($" Ainp:{ActionsInProgressCount}") : buffer;
        buffer = ActionsSucceededCount.HasValue ? buffer.Append($" Aok:{ActionsSucceededCount}") : buffer;
        buffer = ActionsFailedCount.HasValue ? buffer.Append($" Abad:{ActionsFailedCount}") : buffer;
        buffer.Append(" ;");

        buffer = TargetsCount.HasValue ? buffer.Append($" T:{TargetsCount}") : buffer;
        // Target counters print succeeded before failed, which differs from the property order
        // above.
        buffer = TargetsSucceededCount.HasValue ? buffer.Append($" Tok:{TargetsSucceededCount}") : buffer;
        buffer = TargetsFailedCount.HasValue ? buffer.Append($" Tbad:{TargetsFailedCount}") : buffer;
        buffer = TargetsSkippedCount.HasValue ? buffer.Append($" Tskp:{TargetsSkippedCount}") : buffer;
        buffer.Append(" ;");

        buffer = ExecutionsCount.HasValue ? buffer.Append($" E:{ExecutionsCount}") : buffer;
        buffer = ExecutionsInProgressCount.HasValue ? buffer.Append($" Einp:{ExecutionsInProgressCount}") : buffer;
        buffer = ExecutionsSucceededCount.HasValue ? buffer.Append($" Eok:{ExecutionsSucceededCount}") : buffer;
        buffer = ExecutionsFailedCount.HasValue ? buffer.Append($" Ebad:{ExecutionsFailedCount}") : buffer;
        buffer = ExecutionsSkippedCount.HasValue ? buffer.Append($" Eskp:{ExecutionsSkippedCount}") : buffer;
        buffer.Append(" ;");

        // The artefact group has no trailing separator, so the string ends right after the last
        // set counter or the final ';'.
        buffer = ArtefactsCount.HasValue ? buffer.Append($" ART:{ArtefactsCount}") : buffer;

        return buffer.ToString();
    }
}
