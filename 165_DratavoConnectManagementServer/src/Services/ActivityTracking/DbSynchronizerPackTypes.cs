/*
 * Kinds of packs for the database synchronizer: fourteen values numbered 0 to 13 in order, so
 * reordering changes their numbers.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking;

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
    LinkTargetToAction
}
