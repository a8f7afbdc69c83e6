/*
 * Contract for building one tracked activity step by step: first the activity with its initiator,
 * then actions, targets, executions and artefacts beneath it, each set up through a builder
 * callback. The Add and Initialize members return the new object. Linking, updating and completing
 * instead name earlier items by int id and report state through IStateTracker callbacks, with an
 * optional ICountersTracker callback when completing the activity or an action.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking;

public interface IActivityContext
{
    public Guid ActivityId { get; }
    public IActivity Initialize(Action<IActivityInitiatorBuilder> initiatorBuilder, Action<IActivityBuilder> activityBuilder);
    public IActivityAction AddAction(Action<IActivityActionBuilder> actionBuilder);
    public IActivityTarget AddTarget(Action<IActivityTargetBuilder> targetBuilder);
    /// <summary>
    /// The target id is nullable here but required in CompleteExecution, and the builder is
    /// optional; newTargetForAction is passed to both calls.
    /// </summary>
    public IActivityExecution AddExecution(int activityActionId, int? activityTargetId, bool newTargetForAction, Action<IActivityExecutionBuilder>? targetBuilder = null);
    public IActivityArtefact AddArtefact(int? activityActionId, int? activityTargetId, int? activityExecutionId, Action<IActivityArtefactBuilder> targetBuilder);
    public void LinkTargetToAction(int activityActionId, int activityTargetId);
    public void UpdateActivityAction(int activityActionId, Action<IStateTracker> stateTracker);
    public void CompleteActivity(Action<IStateTracker> stateTracker, Action<ICountersTracker>? countersTracker = null);
    public void CompleteActivityAction(int activityActionId, Action<IStateTracker> stateTracker, Action<ICountersTracker>? countersTracker = null);
    public void CompleteExecution(int activityExecutionId, int parentActivityActionId, int parentActivityTargetId, bool newTargetForAction, Action<IStateTracker> stateTracker);
}
