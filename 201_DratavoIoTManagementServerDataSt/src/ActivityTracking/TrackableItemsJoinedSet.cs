using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;

namespace Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;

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

    public TrackableItemsJoinedSet(ActivityInitiatorEntity? initiator, ActivityEntity activity, ActivityActionEntity? action, ActivityTargetEntity? target, ActivityExecutionEntity? execution, ActivityArtefactEntity? artefact, Rule? rule, Device? device)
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
