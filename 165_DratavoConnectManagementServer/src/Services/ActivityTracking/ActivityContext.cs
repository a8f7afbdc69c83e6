/*
 * Records one tracked activity as a stream of entities handed to the database synchronizer: the
 * initiator and the activity itself, then actions, targets, executions and artefacts, and later
 * state and counter updates. Each method builds an entity or DTO with default values and lets the
 * caller's builder delegate fill it in. It then queues the result in a DbSynchronizerPack whose
 * type tells the synchronizer how to store it. The shared ActivityCacheContainer supplies the
 * ActivityId carried by every pack, the CreatedAt stamped on every entity and the NextId used for
 * child objects. Initialize registers that container in the TrackingCache, and CompleteActivity
 * removes it.
 */
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Serilog;
using System.Reflection;

namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking;

internal class ActivityContext : IActivityContext
{
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodInfo.GetCurrentMethod()?.DeclaringType);

    private IActivityTrackingDbSynchronizer dbSynchronizer;
    private TrackingCache cache;
    private ActivityTrackingTelemetryHub? teleHub;
    /// <summary>
    /// Source of ActivityId, CreatedAt and child ids; the first constructor creates it, and the
    /// second takes an existing one from the caller.
    /// </summary>
    private ActivityCacheContainer activityCachedContainer;

    public Guid ActivityId { get; private set; }
    public bool Initialized { get; private set; }

    /// <summary>
    /// Starts a new activity from a fresh container, so ActivityId is known at once, but nothing is
    /// cached or queued until Initialize runs.
    /// </summary>
    public ActivityContext(IActivityTrackingDbSynchronizer dbSynchronizer, TrackingCache cache, ActivityTrackingTelemetryHub? teleHub)
    {
        activityCachedContainer = new();
        this.dbSynchronizer = dbSynchronizer;
        this.cache = cache;
        this.teleHub = teleHub;

        ActivityId = activityCachedContainer.ActivityId;
    }

    /// <summary>
    /// Attaches to an existing container, so every pack from this context carries that container's
    /// ActivityId and takes child ids from its NextId.
    /// </summary>
    public ActivityContext(ActivityCacheContainer activityCached, IActivityTrackingDbSynchronizer dbSynchronizer, TrackingCache cache, ActivityTrackingTelemetryHub? teleHub)
    {
        activityCachedContainer = activityCached;
        this.dbSynchronizer = dbSynchronizer;
        this.cache = cache;
        this.teleHub = teleHub;

        ActivityId = activityCachedContainer.ActivityId;
    }

    public IActivity Initialize(Action<IActivityInitiatorBuilder>? initiatorBuilder, Action<IActivityBuilder>? activityBuilder)
    {
        try
        {
            // Rejects a second call on the same context; Initialized becomes true only after both
            // the initiator and activity packs are queued.
            if (Initialized)
            {
                const string message = "Initiator and Activity are already specified";
                Log.Error(message);
                throw new Exception(message);
            }

            // The container enters the TrackingCache before any entity is built; CompleteActivity
            // is where Forget is called for this ActivityId.
            cache.Add(activityCachedContainer);

            var initiator = new ActivityInitiatorEntity
            {
                CreatedAt = activityCachedContainer.CreatedAt,
                ActivityId = ActivityId,
                Type = ActivityInitiatorTypes.Unknown,
                Name = string.Empty
            };

            // The initiator starts with type Unknown and an empty name; the builder may overwrite
            // these, and a null builder queues the defaults unchanged.
            initiatorBuilder?.Invoke(initiator);

            var entity = new ActivityEntity
            {
                CreatedAt = activityCachedContainer.CreatedAt,
                Id = ActivityId,
                Type = ActivityTypes.Unknown,
                Name = string.Empty,
                ProgressState = ActivityTrackingProgressState.InProgress,
                ResultState = ActivityTrackingResultState.Unknown,
                StartTime = DateTimeOffset.UtcNow
            };

            // The activity starts InProgress with result Unknown and StartTime set to the current
            // UTC time before the builder sees it.
            activityBuilder?.Invoke(entity);

            // The initiator pack is handed over before the activity pack, so the synchronizer
            // receives them in that order.
            dbSynchronizer.Add(new DbSynchronizerPack(DbSynchronizerPackTypes.Initiator, initiator));
            dbSynchronizer.Add(new DbSynchronizerPack(DbSynchronizerPackTypes.Activity, entity));

            Initialized = true;

            return entity;
        }
        catch (Exception ex)
        {
            // Every public method except LinkTargetToAction handles failure the same way: it
            // counts the failure on the telemetry hub if there is one, logs with the ids involved
            // and rethrows the original exception.
            teleHub?.CountFailures();
            Log.Error(ex, "Failed to initialize Activity ({Guid})", ActivityId);
            throw;
        }
    }

    /// <summary>
    /// Initialized is not checked here. The new action's Id comes from NextId; it is the number
    /// later passed to AddExecution, LinkTargetToAction, UpdateActivityAction and
    /// CompleteActivityAction.
    /// </summary>
    public IActivityAction AddAction(Action<IActivityActionBuilder>? activityActionBuilder)
    {
        try
        {
            var entity = new ActivityActionEntity
            {
                CreatedAt = activityCachedContainer.CreatedAt,
                Id = activityCachedContainer.NextId,
                Name = string.Empty,
                ActivityId = ActivityId,
                Type = ActivityActionTypes.Unknown,
                ProgressState = ActivityTrackingProgressState.InProgress,
                ResultState = ActivityTrackingResultState.Unknown
            };

            activityActionBuilder?.Invoke(entity);

            dbSynchronizer.Add(new DbSynchronizerPack(DbSynchronizerPackTypes.Action, entity));

            return entity;
        }
        catch (Exception ex)
        {
            teleHub?.CountFailures();
            Log.Error(ex, "Failed to add Action for Activity {Guid}", ActivityId);
            throw;
        }
    }

    /// <summary>
    /// Targets take their Id from the same NextId source as actions, executions and artefacts; that
    /// Id is what AddExecution, LinkTargetToAction and CompleteExecution take as the target id.
    /// </summary>
    public IActivityTarget AddTarget(Action<IActivityTargetBuilder>? targetBuilder)
    {
        try
        {
            var entity = new ActivityTargetEntity
            {
                CreatedAt = activityCachedContainer.CreatedAt,
                Id = activityCachedContainer.NextId,
                ActivityId = ActivityId,
                Type = ActivityTargetTypes.Unknown,
                Name = string.Empty
            };

            targetBuilder?.Invoke(entity);

            dbSynchronizer.Add(new DbSynchronizerPack(DbSynchronizerPackTypes.Target, entity));

            return entity;
        }
        catch (Exception ex)
        {
            teleHub?.CountFailures();
            Log.Error(ex, "Failed to add Target for Activity {Guid}", ActivityId);
            throw;
        }
    }

    /// <summary>
    /// An execution belongs to one action and optionally one target, and StartTime is stamped now.
    /// newTargetForAction picks between two pack types, and CompleteExecution makes the same choice
    /// for its state pack.
    /// </summary>
    public IActivityExecution AddExecution(int activityActionId,
        int? activityTargetId,
        bool newTargetForAction,
        Action<IActivityExecutionBuilder>? targetBuilder = null)
    {
        try
        {
            var entity = new ActivityExecutionEntity
            {
                CreatedAt = activityCachedContainer.CreatedAt,
                Id = activityCachedContainer.NextId,
                Name = string.Empty,
                ActivityId = ActivityId,
                ActivityActionId = activityActionId,
                ActivityTargetId = activityTargetId,
                Type = ActivityExecutionTypes.Unknown,
                ProgressState = ActivityTrackingProgressState.InProgress,
                ResultState = ActivityTrackingResultState.Unknown,
                StartTime = DateTimeOffset.UtcNow
            };

            targetBuilder?.Invoke(entity);

            var packType = newTargetForAction ?
                DbSynchronizerPackTypes.ExecutionForActionNewTarget :
                DbSynchronizerPackTypes.ExecutionForActionKnownTarget;

            dbSynchronizer.Add(new DbSynchronizerPack(packType, entity));

            return entity;
        }
        catch (Exception ex)
        {
            teleHub?.CountFailures();
            // A null target id is logged as -1.
            Log.Error(ex, "Failed to add Execution for Activity {Guid}, Action {ActivityActionId}, Target {ActivityTargetId}", ActivityId, activityActionId, activityTargetId ?? -1);
            throw;
        }
    }

    /// <summary>
    /// Any of the three parent ids may be null, so an artefact can belong to any combination of
    /// action, target and execution; Time is stamped with the current UTC time.
    /// </summary>
    public IActivityArtefact AddArtefact(int? activityActionId, int? activityTargetId, int? activityExecutionId, Action<IActivityArtefactBuilder> targetBuilder)
    {
        try
        {
            var entity = new ActivityArtefactEntity
            {
                CreatedAt = activityCachedContainer.CreatedAt,
                Id = activityCachedContainer.NextId,
                ActivityId = ActivityId,
                ActivityActionId = activityActionId,
                ActivityTargetId = activityTargetId,
                ActivityExecutionId = activityExecutionId,
                Time = DateTimeOffset.UtcNow,
                Type = ActivityArtefactTypes.Unknown,
                Name = string.Empty
            };
            targetBuilder?.Invoke(entity);

            dbSynchronizer.Add(new DbSynchronizerPack(DbSynchronizerPackTypes.Artefact, entity));

            return entity;
        }
        catch (Exception ex)
        {
            teleHub?.CountFailures();
            Log.Error(ex, "Failed to add Execution for Activity {Guid}, Action {ActivityActionId}, Target {ActivityTargetId}, Execution {ActivityExecutionId}",
                ActivityId, activityActionId ?? -1, activityTargetId ?? -1, activityExecutionId ?? -1);
            throw;
        }
    }


    /// <summary>
    /// Queues a link between an action and a target by their ids. This method has no catch block,
    /// so exceptions from the synchronizer propagate without being counted or logged here.
    /// </summary>
    public void LinkTargetToAction(int activityActionId, int activityTargetId)
    {
        var entity = new LinkObjectsDto
        {
            ActivityId = ActivityId,
            ActionId = activityActionId,
            TargetId = activityTargetId
        };
        dbSynchronizer.Add(new DbSynchronizerPack(DbSynchronizerPackTypes.LinkTargetToAction, entity));
    }

    /// <summary>
    /// Uses the same ActionState pack as CompleteActivityAction but never sends counters; the
    /// handler writes the new state into the DTO.
    /// </summary>
    public void UpdateActivityAction(int activityActionId, Action<IStateTracker>? stateUpdateHandler)
    {
        try
        {
            SetStateInternal(activityActionId, default, default, DbSynchronizerPackTypes.ActionState, stateUpdateHandler);
        }
        catch (Exception ex)
        {
            teleHub?.CountFailures();
            Log.Error(ex, "Failed to update Action for Activity {Guid}, Action {ActivityActionId}", ActivityId, activityActionId);
            throw;
        }
    }

    public void CompleteActivity(Action<IStateTracker>? stateUpdateHandler,
                                Action<ICountersTracker>? countersUpdateHandler = null)
    {
        try
        {
            // At activity level the id and both parent ids stay null, so ActivityId alone
            // identifies the row. Counters, when a handler is given, are queued after the state
            // pack.
            SetStateInternal(default, default, default, DbSynchronizerPackTypes.ActivityState, stateUpdateHandler);
            if (countersUpdateHandler != null)
            {
                UpdateCountersInternal(default, DbSynchronizerPackTypes.ActivityCounters, countersUpdateHandler);
            }
        }
        catch (Exception ex)
        {
            teleHub?.CountFailures();
            Log.Error(ex, "Failed to complete Activity ({Guid})", ActivityId);
            throw;
        }
        finally
        {
            // Runs in finally, so the activity leaves the TrackingCache even when queuing its
            // state or counters throws.
            cache.Forget(ActivityId);
        }
    }

    public void CompleteActivityAction(int activityActionId, Action<IStateTracker>? stateUpdateHandler, Action<ICountersTracker>? countersUpdateHandler = null)
    {
        try
        {
            SetStateInternal(activityActionId, default, default, DbSynchronizerPackTypes.ActionState, stateUpdateHandler);

            if (countersUpdateHandler != null)
            {
                UpdateCountersInternal(activityActionId, DbSynchronizerPackTypes.ActionCounters, countersUpdateHandler);
            }
        }
        catch (Exception ex)
        {
            teleHub?.CountFailures();
            Log.Error(ex, "Failed to complete Action for Activity {Guid}, Action {ActivityActionId}", ActivityId, activityActionId);
            throw;
        }
    }

    public void CompleteExecution(int activityExecutionId,
                                  int parentactivityActionId,
                                  int parentActivityTargetId,
                                  bool newTargetForAction,
                                  Action<IStateTracker>? stateUpdateHandler)
    {
        try
        {
            var packType = newTargetForAction ?
                DbSynchronizerPackTypes.ExecutionStateForActionNewTarget :
                DbSynchronizerPackTypes.ExecutionStateForActionKnownTarget;

            // The execution id becomes Index, and its action and target ids become the parent ids.
            SetStateInternal(activityExecutionId, parentactivityActionId, parentActivityTargetId, packType, stateUpdateHandler);
        }
        catch (Exception ex)
        {
            teleHub?.CountFailures();
            Log.Error(ex, "Failed to complete Execution ({ActivityExecutionId}) for Activity {Guid}, Action {ParentactivityActionId}, Target {ParentActivityTargetId}",
                activityExecutionId, ActivityId, parentactivityActionId, parentActivityTargetId);
            throw;
        }
    }

    /// <summary>
    /// Shared by every state update: it fills an UpdateStateDto with ActivityId and up to three
    /// ids, passes it to the handler, then queues it under packType. Example: CompleteExecution(12,
    /// 3, 7, …) gives Index 12, ParentActionId 3 and ParentTargetId 7, while CompleteActivity
    /// leaves all three null.
    /// </summary>
    private void SetStateInternal(int? id,
                                  int? parentActionId,
                                  int? parentTargetId,
                                  DbSynchronizerPackTypes packType,
                                  Action<IStateTracker>? stateUpdateHandler)
    {
        UpdateStateDto dto = new()
        {
            ActivityId = ActivityId,
            Index = id,
            ParentActionId = parentActionId,
            ParentTargetId = parentTargetId
        };

        stateUpdateHandler?.Invoke(dto);
        dbSynchronizer.Add(new DbSynchronizerPack(packType, dto));
    }

    private void UpdateCountersInternal(int? activityActionId,
                                        DbSynchronizerPackTypes packType,
                                        Action<ICountersTracker>? countersUpdateHandler)
    {
        // ActionId is null for activity counters and set for action counters; both callers invoke
        // this only with a non-null handler.
        var dto = new UpdateStateCountersDto { ActivityId = ActivityId, ActionId = activityActionId };

        countersUpdateHandler?.Invoke(dto);
        dbSynchronizer.Add(new DbSynchronizerPack(packType, dto));
    }
}
