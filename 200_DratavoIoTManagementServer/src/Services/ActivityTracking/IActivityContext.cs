/*
 * Tracking context for one activity, identified by a Guid. Initialize builds the initiator and the
 * activity through builder callbacks. The Add methods register actions, targets, executions and
 * artefacts and return the created entities, and later calls refer to them by int id. Update and
 * Complete methods change state through tracker callbacks, with optional counter trackers.
 */
using System;
using System.Runtime.CompilerServices;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;

namespace Dratavo.IoT.ManagementServer.Services.ActivityTracking
{
    public interface IActivityContext
    {
        Guid ActivityId { get; }

        IActivity Initialize(Action<IActivityInitiatorBuilder> initiatorBuilder, Action<IActivityBuilder> activityBuilder);

        IActivityAction AddAction(Action<IActivityActionBuilder> actionBuilder);

        IActivityTarget AddTarget(Action<IActivityTargetBuilder> targetBuilder);

        /// <summary>
        /// The target id is nullable and the builder callback is optional; the new-target flag is
        /// passed again to CompleteExecution.
        /// </summary>
        IActivityExecution AddExecution(int activityActionId, int? activityTargetId, bool newTargetForAction, Action<IActivityExecutionBuilder>? targetBuilder = null);

        /// <summary>
        /// All three parent ids are nullable, so an artefact can attach at the action, target or
        /// execution level.
        /// </summary>
        IActivityArtefact AddArtefact(int? activityActionId, int? activityTargetId, int? activityExecutionId, Action<IActivityArtefactBuilder> targetBuilder);

        void LinkTargetToAction(int activityActionId, int activityTargetId);

        void UpdateActivityAction(int activityActionId, Action<IStateTracker> stateTracker);

        void CompleteActivity(Action<IStateTracker> stateTracker, Action<ICountersTracker>? countersTracker = null);

        void CompleteActivityAction(int activityActionId, Action<IStateTracker> stateTracker, Action<ICountersTracker>? countersTracker = null);

        /// <summary>
        /// Needs the execution id, its parent action and target ids, and the same new-target flag
        /// that was given to AddExecution.
        /// </summary>
        void CompleteExecution(int activityExecutionId, int parentActivityActionId, int parentActivityTargetId, bool newTargetForAction, Action<IStateTracker> stateTracker);
    }
}
