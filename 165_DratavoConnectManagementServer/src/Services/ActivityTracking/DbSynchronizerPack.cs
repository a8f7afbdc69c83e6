/*
 * Sync work arrives as DbSynchronizerPack items, each an enum tag plus an untyped payload,
 * gathered in PageToInsert. ParseStorePage sorts that page into typed lists of new entities, state
 * updates and counter updates, casting each payload according to its tag. It also adds action
 * target-count increments for new-target executions, new-target execution states and
 * target-to-action links. The Empty methods return how many items a group held and swap in fresh
 * lists, and AnyParsed tells whether anything parsed remains. Parsing does not clear PageToInsert,
 * so parsing the same page twice adds its items twice.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;

namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking;

/// <summary>
/// Content must have the type that ParseStorePage casts to for ContentType, for example
/// ActivityEntity for Activity or UpdateStateDto for ActionState; a mismatch throws
/// InvalidCastException during parsing.
/// </summary>
public record struct DbSynchronizerPack(DbSynchronizerPackTypes ContentType, object Content)
{
}



public class DbSyncPacksContainer()
{
    /// <summary>
    /// The raw input page; ParseStorePage reads it but never empties it.
    /// </summary>
    public List<DbSynchronizerPack> PageToInsert { get; set; } = new();

    /// <summary>
    /// The private setters mean only the Empty methods below can replace these lists.
    /// </summary>
    public List<ActivityInitiatorEntity> Initiators { get; private set; } = new();
    public List<ActivityEntity> Activities { get; private set; } = new();
    public List<ActivityActionEntity> Actions { get; private set; } = new();
    public List<ActivityTargetEntity> Targets { get; private set; } = new();
    public List<ActivityExecutionEntity> Executions { get; private set; } = new();
    public List<ActivityArtefactEntity> Artefacts { get; private set; } = new();

    public List<UpdateStateDto> ActivitiesUpdates { get; private set; } = new();
    public List<UpdateStateDto> ActionsUpdates { get; private set; } = new();
    public List<UpdateStateDto> ExecutionUpdates { get; private set; } = new();

    public List<UpdateStateCountersDto> ActivityCounters { get; private set; } = new();
    public List<UpdateStateCountersDto> ActionCounters { get; private set; } = new();


    public void ParseStorePage()
    {
        foreach (DbSynchronizerPack page in PageToInsert)
        {
            switch (page.ContentType)
            {
                case DbSynchronizerPackTypes.Initiator:
                    Initiators.Add((ActivityInitiatorEntity)page.Content);
                    break;
                case DbSynchronizerPackTypes.Activity:
                    Activities.Add((ActivityEntity)page.Content);
                    break;
                case DbSynchronizerPackTypes.Action:
                    Actions.Add((ActivityActionEntity)page.Content);
                    break;
                case DbSynchronizerPackTypes.Target:
                    Targets.Add((ActivityTargetEntity)page.Content);
                    break;
                // Both execution kinds are stored. A new-target execution that has a parent action
                // also adds a counter row with TargetsCount 1, so three such executions under one
                // action give three rows of 1 rather than one row of 3.
                case DbSynchronizerPackTypes.ExecutionForActionNewTarget:
                case DbSynchronizerPackTypes.ExecutionForActionKnownTarget:
                    ActivityExecutionEntity execution = (ActivityExecutionEntity)page.Content;
                    if (page.ContentType == DbSynchronizerPackTypes.ExecutionForActionNewTarget)
                    {
                        if (execution.ActivityActionId != null)
                        {
                            ActionCounters.Add(new UpdateStateCountersDto()
                            {
                                ActivityId = execution.ActivityId,
                                ActionId = execution.ActivityActionId,
                                TargetsCount = 1
                            });                            
                        }
                    }
                    Executions.Add(execution);
                    break;
                case DbSynchronizerPackTypes.Artefact:
                    Artefacts.Add((ActivityArtefactEntity)page.Content);
                    break;
                case DbSynchronizerPackTypes.ActivityState:
                    ActivitiesUpdates.Add((UpdateStateDto)page.Content);
                    break;
                case DbSynchronizerPackTypes.ActionState:
                    ActionsUpdates.Add((UpdateStateDto)page.Content);
                    break;
                case DbSynchronizerPackTypes.ExecutionStateForActionNewTarget:
                case DbSynchronizerPackTypes.ExecutionStateForActionKnownTarget:
                    UpdateStateDto execState = (UpdateStateDto)page.Content;
                    // This mirrors the execution case above, but the action is found through
                    // ParentActionId on the state update.
                    if (page.ContentType == DbSynchronizerPackTypes.ExecutionStateForActionNewTarget)
                    {
                        if (execState.ParentActionId != null)
                        {
                            ActionCounters.Add(new UpdateStateCountersDto()
                            {
                                ActivityId = execState.ActivityId,
                                ActionId = execState.ParentActionId,
                                TargetsCount = 1
                            });                            
                        }
                    }
                    ExecutionUpdates.Add(execState);
                    break;

                case DbSynchronizerPackTypes.ActivityCounters:
                    ActivityCounters.Add((UpdateStateCountersDto)page.Content);
                    break;
                case DbSynchronizerPackTypes.ActionCounters:
                    ActionCounters.Add((UpdateStateCountersDto)page.Content);
                    break;


                // A link adds no entity or update of its own; only when both the action id and the
                // target id are set does it add one target to that action's counter.
                case DbSynchronizerPackTypes.LinkTargetToAction:
                    LinkObjectsDto linkDto = (LinkObjectsDto)page.Content;
                    if (linkDto.ActionId != null)
                    {
                        if (linkDto.TargetId != null)
                        {
                            ActionCounters.Add(new UpdateStateCountersDto()
                            {
                                ActivityId = linkDto.ActivityId,
                                ActionId = linkDto.ActionId,
                                TargetsCount = 1
                            });
                        }
                    }

                    break;

                // Any other tag is skipped, and its payload is dropped without being stored.
                default:
                    break;
            }

        }
    }


    /// <summary>
    /// Counts the six insert lists and then replaces them rather than clearing them, so a reference
    /// taken earlier keeps its items; for example, 2 activities and 3 executions return 5.
    /// </summary>
    public int EmptyInserts()
    {
        int count = (Activities?.Count ?? 0)
            + (Initiators?.Count ?? 0)
            + (Actions?.Count ?? 0)
            + (Targets?.Count ?? 0)
            + (Executions?.Count ?? 0)
            + (Artefacts?.Count ?? 0);

        Activities = new();
        Initiators = new();
        Actions = new();
        Targets = new();
        Executions = new();
        Artefacts = new();

        return count;
    }


    /// <summary>
    /// Works like EmptyInserts for the three state-update lists, including derived target-count
    /// rows being left alone here.
    /// </summary>
    public int EmptyUpdates()
    {
        int count = (ActivitiesUpdates?.Count ?? 0)
            + (ActionsUpdates?.Count ?? 0)
            + (ExecutionUpdates?.Count ?? 0);

        ActivitiesUpdates = new();
        ActionsUpdates = new();
        ExecutionUpdates = new();

        return count;
    }


    /// <summary>
    /// Also empties the counter rows that ParseStorePage derived from executions, states and links,
    /// not just those sent as counter packs.
    /// </summary>
    public int EmptyCounters()
    {
        int count =
              (ActivityCounters?.Count ?? 0)
            + (ActionCounters?.Count ?? 0);

        ActivityCounters = new();
        ActionCounters = new();

        return count;
    }


    /// <summary>
    /// Looks only at the parsed lists, never at PageToInsert, so it is false before ParseStorePage
    /// and after all three Empty methods have run.
    /// </summary>
    public bool AnyParsed()
    {
        return Activities.Count > 0
            || Initiators.Count > 0
            || Actions.Count > 0
            || Targets.Count > 0
            || Executions.Count > 0
            || Executions.Count > 0
            || Artefacts.Count > 0
            || ActivitiesUpdates.Count > 0
            || ActionsUpdates.Count > 0
            || ExecutionUpdates.Count > 0
            || ActivityCounters.Count > 0
            || ActionCounters.Count > 0
            ;
    }
}
