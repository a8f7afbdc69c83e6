/*
 * Bundles an activity with its related tracking items plus a rule and a device; every property is
 * get-only, so the set is fixed once built.
 */
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

/// <summary>
/// Groups one activity with whichever related items were found; everything but the activity may be
/// null.
/// </summary>
public class TrackableItemsJoinedSet
{
    public IActivityInitiator? Initiator { get; }
    public IActivity Activity { get; }
    public IActivityAction? Action { get; }
    public IActivityTarget? Target { get; }
    public IActivityExecution? Execution { get; }
    public IActivityArtefact? Artefact { get; }

    public Rule? Rule { get; }
    public Device? Device { get; }

    /// <summary>
    /// Assigns each argument straight to its property without any checks, so any null passed in is
    /// kept, the activity included.
    /// </summary>
    public TrackableItemsJoinedSet(IActivityInitiator? initiator, IActivity activity, IActivityAction? action, IActivityTarget? target, IActivityExecution? execution, IActivityArtefact? artefact, Rule? rule, Device? device)
    {
        Initiator = initiator;
        Activity = activity;
        Action = action;
        Target = target;
        Execution = execution;
        Artefact = artefact;
        Rule = rule;
        Device = device;
    }
}
