/*
 * Kinds of packs handled by the activity tracking database synchronizer: initiators, activities,
 * actions, targets, executions, artefacts, their states and counters, and links from targets to
 * actions.
 */
namespace Dratavo.IoT.ManagementServer.Services.ActivityTracking
{
    public enum DbSynchronizerPackTypes
    {
        Initiator,
        Activity,
        Action,
        Target,
        ExecutionForActionKnownTarget,
        ExecutionForActionNewTarget,
        Artefact,
        ActivityState,
        ActionState,
        ExecutionStateForActionKnownTarget,
        ExecutionStateForActionNewTarget,
        ActivityCounters,
        ActionCounters,
        LinkTargetToAction,
    }
}
