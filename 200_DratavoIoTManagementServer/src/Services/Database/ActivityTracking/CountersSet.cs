/*
 * Builds per-batch counter updates for activities and for the actions, targets and executions
 * inside them. Each method walks a batch of newly created entities or completion updates. For
 * every level an item touches, it finds or lazily creates an UpdateStateCountersDto and tells it
 * what happened. Counters are keyed by activity id, or by activity id paired with a child id, and
 * live for as long as the instance does. Feeding several batches into one instance therefore adds
 * their effects into the same counter objects.
 */
#nullable enable
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;
using System;
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking
{
    internal class CountersSet
    {
        /// <summary>
        /// Holds one counter per activity. Every method writes here for each item it counts; the
        /// two completion methods write only for items that pass their filters.
        /// </summary>
        public Dictionary<Guid, UpdateStateCountersDto> ActivitiesCounters { get; } = [];
        /// <summary>
        /// The activity id is part of the key, so the same child id under two activities gets two
        /// separate counters.
        /// </summary>
        public Dictionary<(Guid activityId, int? actionId), UpdateStateCountersDto> ActionsCounters { get; } = [];
        public Dictionary<(Guid activityId, int? targetId), UpdateStateCountersDto> TargetsCounters { get; } = [];
        public Dictionary<(Guid activityId, int? executionId), UpdateStateCountersDto> ExecutionsCounters { get; } = [];

        /// <summary>
        /// Creating an action is counted only at the activity level and adds no ActionsCounters
        /// entry. The action's ProgressState is passed on so the counter can tell which state it
        /// was created in.
        /// </summary>
        public void ActionsCreated(IEnumerable<ActivityActionEntity> actions)
        {
            foreach (var actionEntity in actions)
            {
                // This is the lookup-or-create step used throughout the class. For example, three
                // actions of activity A create one entry on the first item; CountActionCreated is
                // then called on that same entry three times.
                if (!ActivitiesCounters.TryGetValue(actionEntity.ActivityId, out var activityCounters))
                {
                    activityCounters = new UpdateStateCountersDto { ActivityId = actionEntity.ActivityId };
                    ActivitiesCounters[actionEntity.ActivityId] = activityCounters;
                }

                activityCounters.CountActionCreated(actionEntity.ProgressState);
            }
        }

        /// <summary>
        /// Targets are counted only at the activity level, and no state is passed, unlike actions
        /// and executions.
        /// </summary>
        public void TargetsCreated(IEnumerable<ActivityTargetEntity> targets)
        {
            foreach (var targetEntity in targets)
            {
                if (!ActivitiesCounters.TryGetValue(targetEntity.ActivityId, out var activityCounters))
                {
                    activityCounters = new UpdateStateCountersDto { ActivityId = targetEntity.ActivityId };
                    ActivitiesCounters[targetEntity.ActivityId] = activityCounters;
                }

                activityCounters.CountTargetCreated();
            }
        }

        /// <summary>
        /// Each execution is counted three times: on its activity, on its action keyed by
        /// (activity, ActivityActionId), and on its target keyed by (activity, ActivityTargetId).
        /// It adds nothing to ExecutionsCounters.
        /// </summary>
        public void ExecutionsCreated(IEnumerable<ActivityExecutionEntity> executions)
        {
            foreach (var execution in executions)
            {
                if (!ActivitiesCounters.TryGetValue(execution.ActivityId, out var activityCounters))
                {
                    activityCounters = new UpdateStateCountersDto { ActivityId = execution.ActivityId };
                    ActivitiesCounters[execution.ActivityId] = activityCounters;
                }

                activityCounters.CountExecutionCreated(execution.ProgressState);

                // Unlike ArtefactsCreated, there is no HasValue check here; whatever
                // ActivityActionId holds becomes the second part of the key.
                if (!ActionsCounters.TryGetValue((execution.ActivityId, execution.ActivityActionId), out var actionCounters))
                {
                    actionCounters = new UpdateStateCountersDto { ActivityId = execution.ActivityId, ActionId = execution.ActivityActionId };
                    ActionsCounters[(execution.ActivityId, execution.ActivityActionId)] = actionCounters;
                }

                actionCounters.CountExecutionCreated(execution.ProgressState);

                if (!TargetsCounters.TryGetValue((execution.ActivityId, execution.ActivityTargetId), out var targetCounters))
                {
                    targetCounters = new UpdateStateCountersDto { ActivityId = execution.ActivityId, TargetId = execution.ActivityTargetId };
                    TargetsCounters[(execution.ActivityId, execution.ActivityTargetId)] = targetCounters;
                }

                targetCounters.CountExecutionCreated(execution.ProgressState);
            }
        }

        /// <summary>
        /// An artefact is always counted on its activity. It is counted on its action, target or
        /// execution only when that id is present. For example, an artefact with action id 5 and no
        /// target or execution id increments the counters for activity A and for (A, 5) only.
        /// </summary>
        public void ArtefactsCreated(IEnumerable<ActivityArtefactEntity> artefacts)
        {
            foreach (var artefactEntity in artefacts)
            {
                if (!ActivitiesCounters.TryGetValue(artefactEntity.ActivityId, out var activityCounters))
                {
                    activityCounters = new UpdateStateCountersDto { ActivityId = artefactEntity.ActivityId };
                    ActivitiesCounters[artefactEntity.ActivityId] = activityCounters;
                }

                activityCounters.CountArtifactCreated();

                if (artefactEntity.ActivityActionId.HasValue)
                {
                    if (!ActionsCounters.TryGetValue((artefactEntity.ActivityId, artefactEntity.ActivityActionId), out var actionCounters))
                    {
                        actionCounters = new UpdateStateCountersDto { ActivityId = artefactEntity.ActivityId, ActionId = artefactEntity.ActivityActionId };
                        ActionsCounters[(artefactEntity.ActivityId, artefactEntity.ActivityActionId)] = actionCounters;
                    }

                    actionCounters.CountArtifactCreated();
                }

                if (artefactEntity.ActivityTargetId.HasValue)
                {
                    if (!TargetsCounters.TryGetValue((artefactEntity.ActivityId, artefactEntity.ActivityTargetId), out var targetCounters))
                    {
                        targetCounters = new UpdateStateCountersDto { ActivityId = artefactEntity.ActivityId, TargetId = artefactEntity.ActivityTargetId };
                        TargetsCounters[(artefactEntity.ActivityId, artefactEntity.ActivityTargetId)] = targetCounters;
                    }

                    targetCounters.CountArtifactCreated();
                }

                // ExecutionsCounters gains entries only through this branch, keyed by the
                // artefact's execution id.
                if (artefactEntity.ActivityExecutionId.HasValue)
                {
                    if (!ExecutionsCounters.TryGetValue((artefactEntity.ActivityId, artefactEntity.ActivityExecutionId), out var executionCounters))
                    {
                        executionCounters = new UpdateStateCountersDto { ActivityId = artefactEntity.ActivityId, ExecutionId = artefactEntity.ActivityExecutionId };
                        ExecutionsCounters[(artefactEntity.ActivityId, artefactEntity.ActivityExecutionId)] = executionCounters;
                    }

                    executionCounters.CountArtifactCreated();
                }
            }
        }

        /// <summary>
        /// Only the activity level is updated. The whole update is passed on so the counter can
        /// read its result itself.
        /// </summary>
        public void ActionsCompleted(IEnumerable<UpdateStateDto> actionUpdates)
        {
            foreach (var action in actionUpdates)
            {
                // Updates without a ResultState are skipped entirely and create no counter entry.
                if (action.ResultState.HasValue)
                {
                    if (!ActivitiesCounters.TryGetValue(action.ActivityId, out var activityCounters))
                    {
                        activityCounters = new UpdateStateCountersDto { ActivityId = action.ActivityId };
                        ActivitiesCounters[action.ActivityId] = activityCounters;
                    }

                    activityCounters.CountActionCompleted(action);
                }
            }
        }

        /// <summary>
        /// Mirrors ExecutionsCreated for completions, updating the activity, parent action and
        /// parent target levels. It does not touch ExecutionsCounters.
        /// </summary>
        public void ExecutionsCompleted(IEnumerable<UpdateStateDto> executionUpdates)
        {
            foreach (var execution in executionUpdates)
            {
                // Both ResultState and Index must be set; otherwise the update is ignored at every
                // level, including the activity.
                if (execution.ResultState.HasValue && execution.Index.HasValue)
                {
                    if (!ActivitiesCounters.TryGetValue(execution.ActivityId, out var activityCounters))
                    {
                        activityCounters = new UpdateStateCountersDto { ActivityId = execution.ActivityId };
                        ActivitiesCounters[execution.ActivityId] = activityCounters;
                    }

                    activityCounters.CountExecutionCompleted(execution);

                    // The parent ids are optional, so a missing ParentActionId or ParentTargetId
                    // skips just that level.
                    if (execution.ParentActionId.HasValue)
                    {
                        // The int from .Value widens to int? in the tuple. When ParentActionId
                        // carries the same id as an execution's ActivityActionId, created and
                        // completed counts for that action land in the same counter object.
                        if (!ActionsCounters.TryGetValue((execution.ActivityId, execution.ParentActionId.Value), out var actionCounters))
                        {
                            actionCounters = new UpdateStateCountersDto { ActivityId = execution.ActivityId, ActionId = execution.ParentActionId.Value };
                            ActionsCounters[(execution.ActivityId, execution.ParentActionId.Value)] = actionCounters;
                        }

                        actionCounters.CountExecutionCompleted(execution);
                    }

                    // Same rule as the action branch, applied to the parent target and to
                    // TargetsCounters.
                    if (execution.ParentTargetId.HasValue)
                    {
                        if (!TargetsCounters.TryGetValue((execution.ActivityId, execution.ParentTargetId.Value), out var targetCounters))
                        {
                            targetCounters = new UpdateStateCountersDto { ActivityId = execution.ActivityId, TargetId = execution.ParentTargetId.Value };
                            TargetsCounters[(execution.ActivityId, execution.ParentTargetId.Value)] = targetCounters;
                        }

                        targetCounters.CountExecutionCompleted(execution);
                    }
                }
            }
        }
    }
}
