/*
 * Accumulates counter DTOs for activities, actions, targets and executions from batches of newly
 * created records and completed-state updates. Each method walks its input, finds or creates the
 * UpdateStateCountersDto for the right key in one of four dictionaries, and calls a count method
 * on it. The dictionaries live as long as the instance, so counts from several calls add up in the
 * same DTOs until callers read them through the public properties.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

namespace Dratavo.Connect.ManagementServer.Services.Database.ActivityTracking;

/// <summary>
/// Nothing in this class removes dictionary entries, so one instance keeps summing across calls
/// until it is discarded.
/// </summary>
internal class CountersSet
{
    /// <summary>
    /// Created actions are counted only at activity level, with their ProgressState; no per-action
    /// entry is made here.
    /// </summary>
    public void ActionsCreated(
        IEnumerable<ActivityActionEntity> actions)
    {
        foreach(var action in actions)
        {
            // Get-or-create: the first action of an ActivityId creates a DTO stamped with that id
            // and later ones reuse it, e.g. three actions of one activity leave one entry with
            // three counts.
            if (!ActivitiesCounters.TryGetValue(action.ActivityId, out var counters))
            {
                counters = new UpdateStateCountersDto { ActivityId = action.ActivityId };
                ActivitiesCounters[action.ActivityId] = counters;
            }

            counters.CountActionCreated(action.ProgressState);
        }
    }

    /// <summary>
    /// Targets are counted only per activity, and no progress state is passed.
    /// </summary>
    public void TargetsCreated(
        IEnumerable<ActivityTargetEntity> targets)
    {
        foreach(var target in targets)
        {
            if (!ActivitiesCounters.TryGetValue(target.ActivityId, out var counters))
            {
                counters = new UpdateStateCountersDto { ActivityId = target.ActivityId };
                ActivitiesCounters[target.ActivityId] = counters;
            }

            counters.CountTargetCreated();
        }
    }

    /// <summary>
    /// Each execution is counted three times: under its activity, under its action and under its
    /// target.
    /// </summary>
    public void ExecutionsCreated(
        IEnumerable<ActivityExecutionEntity> executions)
    {
        foreach(var execution in executions)
        {
            if (!ActivitiesCounters.TryGetValue(execution.ActivityId, out var counters))
            {
                counters = new UpdateStateCountersDto { ActivityId = execution.ActivityId };
                ActivitiesCounters[execution.ActivityId] = counters;
            }
            counters.CountExecutionCreated(execution.ProgressState);

            // The key pairs the action id with its activity, so the same numeric action id under
            // two activities gets two separate entries.
            var actionKey = (execution.ActivityId, execution.ActivityActionId);
            if (!ActionsCounters.TryGetValue(actionKey, out var actionCounters))
            {
                // Action-level DTOs carry ActivityId and ActionId; TargetId and ExecutionId stay
                // unset.
                actionCounters = new UpdateStateCountersDto { ActivityId = execution.ActivityId, ActionId = execution.ActivityActionId };
                ActionsCounters[actionKey] = actionCounters;
            }
            actionCounters.CountExecutionCreated(execution.ProgressState);

            var targetKey = (execution.ActivityId, execution.ActivityTargetId);
            if (!TargetsCounters.TryGetValue(targetKey, out var targetCounters))
            {
                targetCounters = new UpdateStateCountersDto { ActivityId = execution.ActivityId, TargetId = execution.ActivityTargetId };
                TargetsCounters[targetKey] = targetCounters;
            }
            targetCounters.CountExecutionCreated(execution.ProgressState);
        }
    }

    /// <summary>
    /// Every artefact counts toward its activity, and also toward each of its action, target and
    /// execution whose id is present; an artefact with all three ids null touches only the activity
    /// entry.
    /// </summary>
    public void ArtefactsCreated(
        IEnumerable<ActivityArtefactEntity> artefacts)
    {
        foreach(var artefact in artefacts)
        {
            if (!ActivitiesCounters.TryGetValue(artefact.ActivityId, out var counters))
            {
                counters = new UpdateStateCountersDto { ActivityId = artefact.ActivityId };
                ActivitiesCounters[artefact.ActivityId] = counters;
            }

            counters.CountArtifactCreated();

            if (artefact.ActivityActionId is not null)
            {
                var actionKey = (artefact.ActivityId, artefact.ActivityActionId);
                if (!ActionsCounters.TryGetValue(actionKey, out var actionCounters))
                {
                    actionCounters = new UpdateStateCountersDto { ActivityId = artefact.ActivityId, ActionId = artefact.ActivityActionId };
                    ActionsCounters[actionKey] = actionCounters;
                }

                actionCounters.CountArtifactCreated();
            }

            if (artefact.ActivityTargetId is not null)
            {
                var targetKey = (artefact.ActivityId, artefact.ActivityTargetId);
                if (!TargetsCounters.TryGetValue(targetKey, out var targetCounters))
                {
                    targetCounters = new UpdateStateCountersDto { ActivityId = artefact.ActivityId, TargetId = artefact.ActivityTargetId };
                    TargetsCounters[targetKey] = targetCounters;
                }

                targetCounters.CountArtifactCreated();
            }

            // ExecutionsCounters is filled only by this branch, so it holds artefact counts alone.
            if (artefact.ActivityExecutionId is not null)
            {
                var executionKey = (artefact.ActivityId, artefact.ActivityExecutionId);
                if (!ExecutionsCounters.TryGetValue(executionKey, out var executionCounters))
                {
                    executionCounters = new UpdateStateCountersDto { ActivityId = artefact.ActivityId, ExecutionId = artefact.ActivityExecutionId };
                    ExecutionsCounters[executionKey] = executionCounters;
                }

                executionCounters.CountArtifactCreated();
            }
        }
    }

    /// <summary>
    /// Completed actions feed only the activity-level counters; the whole update is passed so the
    /// DTO can read its fields.
    /// </summary>
    public void ActionsCompleted(
        IEnumerable<UpdateStateDto> actionUpdates)
    {
        foreach (var action in actionUpdates)
        {
            // Updates without a ResultState are skipped entirely and leave no entry behind.
            if (action.ResultState is not null)
            {
                if (!ActivitiesCounters.TryGetValue(action.ActivityId, out var counters))
                {
                    counters = new UpdateStateCountersDto { ActivityId = action.ActivityId };
                    ActivitiesCounters[action.ActivityId] = counters;
                }

                counters.CountActionCompleted(action);
            }
        }
    }

    public void ExecutionsCompleted(
        IEnumerable<UpdateStateDto> executionUpdates)
    {
        foreach (var execution in executionUpdates)
        {
            // Both ResultState and Index are required; an update with a ResultState but a null
            // Index is counted nowhere.
            if (execution.ResultState is not null && execution.Index is not null)
            {
                if (!ActivitiesCounters.TryGetValue(execution.ActivityId, out var counters))
                {
                    counters = new UpdateStateCountersDto { ActivityId = execution.ActivityId };
                    ActivitiesCounters[execution.ActivityId] = counters;
                }
                counters.CountExecutionCompleted(execution);

                // The pattern unwraps the nullable parent id, and the cast back to int? below
                // matches the dictionary's key type.
                if (execution.ParentActionId is int parentActionId)
                {
                    var actionKey = (execution.ActivityId, (int?)parentActionId);
                    if (!ActionsCounters.TryGetValue(actionKey, out var actionCounters))
                    {
                        actionCounters = new UpdateStateCountersDto { ActivityId = execution.ActivityId, ActionId = parentActionId };
                        ActionsCounters[actionKey] = actionCounters;
                    }
                    actionCounters.CountExecutionCompleted(execution);
                }

                // Action and target counts are independent: an update with both parent ids is
                // counted in both dictionaries as well as under its activity.
                if (execution.ParentTargetId is int parentTargetId)
                {
                    var targetKey = (execution.ActivityId, (int?)parentTargetId);
                    if (!TargetsCounters.TryGetValue(targetKey, out var targetCounters))
                    {
                        targetCounters = new UpdateStateCountersDto { ActivityId = execution.ActivityId, TargetId = parentTargetId };
                        TargetsCounters[targetKey] = targetCounters;
                    }
                    targetCounters.CountExecutionCompleted(execution);
                }
            }
        }
    }

    /// <summary>
    /// Keyed by activity Guid alone, so it gathers every counted record of an activity, whichever
    /// method counted it.
    /// </summary>
    public Dictionary<Guid, UpdateStateCountersDto> ActivitiesCounters { get; } = new Dictionary<Guid, UpdateStateCountersDto>();
    /// <summary>
    /// Keyed by (activity Guid, nullable id); the three tuple-keyed dictionaries share this shape
    /// but hold action, target and execution entries respectively.
    /// </summary>
    public Dictionary<(Guid, int?), UpdateStateCountersDto> ActionsCounters { get; } = new Dictionary<(Guid, int?), UpdateStateCountersDto>();
    public Dictionary<(Guid, int?), UpdateStateCountersDto> TargetsCounters { get; } = new Dictionary<(Guid, int?), UpdateStateCountersDto>();
    public Dictionary<(Guid, int?), UpdateStateCountersDto> ExecutionsCounters { get; } = new Dictionary<(Guid, int?), UpdateStateCountersDto>();
}
