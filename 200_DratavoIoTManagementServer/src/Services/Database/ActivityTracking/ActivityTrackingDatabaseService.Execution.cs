/*
 * Reads and updates the execution records of activity tracking. The fetch methods build untracked
 * or projected queries, so nothing they return is tracked by the context. UpdateResultsAsync and
 * UpdateSummaryAsync instead load an activity through FindAsync, change it, and persist it with
 * SaveChangesAsync. FetchExecutionResultsAsync and FetchActivitiesAsync first read an execution
 * and then follow TriggerActions or ActivityActions, so each makes an extra round trip before the
 * final query. A missing record raises no exception here: fetches fall back to null or empty
 * results, and updates return without saving.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.IoT.ManagementServer.DataStructures.SchedulerEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using System.Linq;

namespace Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking;

public partial class ActivityTrackingDatabaseService
{
    /// <inheritdoc />
    public async Task<ActivityExecutionEntity?> FetchAsync(long executionId, CancellationToken cancellationToken)
    {
        return await context.ActivityExecutions
            .AsNoTracking()
            .Where(x => x.Id == executionId)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ActivityExecutionSummaryEntity>> FetchExecutionSummariesAsync(long[] executionIds, CancellationToken cancellationToken)
    {
        // A projection to a non-entity type is not tracked, so AsNoTracking is not needed. Ids
        // with no execution are simply absent, and no ordering is applied, so results need not
        // follow the order of executionIds. An execution without an ExecutionResult maps to a null
        // ExitCode and zero for every count, while its State is still reported.
        return await context.ActivityExecutions
            .Where(x => executionIds.Contains(x.Id))
            .Select(x => new ActivityExecutionSummaryEntity
            {
                ExecutionId = x.Id,
                ActivityExecutionState = x.State,
                ExitCode = x.ExecutionResult == null ? null : x.ExecutionResult.ExitCode,
                SuccessCount = x.ExecutionResult == null ? 0 : x.ExecutionResult.SuccessCount,
                RedundantCount = x.ExecutionResult == null ? 0 : x.ExecutionResult.RedundantCount,
                FailedEnforcementCount = x.ExecutionResult == null ? 0 : x.ExecutionResult.FailedEnforcementCount,
                FailedParametersCount = x.ExecutionResult == null ? 0 : x.ExecutionResult.FailedParametersCount,
                FailedRelatedSettingCount = x.ExecutionResult == null ? 0 : x.ExecutionResult.FailedRelatedSettingCount,
                FailedSupportCount = x.ExecutionResult == null ? 0 : x.ExecutionResult.FailedSupportCount,
                FailedRebootCount = x.ExecutionResult == null ? 0 : x.ExecutionResult.FailedRebootCount,
                FailedShutdownCount = x.ExecutionResult == null ? 0 : x.ExecutionResult.FailedShutdownCount,
                NotificationShownCount = x.ExecutionResult == null ? 0 : x.ExecutionResult.NotificationShownCount,
                NotificationLaterCount = x.ExecutionResult == null ? 0 : x.ExecutionResult.NotificationLaterCount,
                FailedNotificationCount = x.ExecutionResult == null ? 0 : x.ExecutionResult.FailedNotificationCount,
                RebootInitiatedCount = x.ExecutionResult == null ? 0 : x.ExecutionResult.RebootInitiatedCount,
                ShutdownInitiatedCount = x.ExecutionResult == null ? 0 : x.ExecutionResult.ShutdownInitiatedCount,
                FailedButContinuedCount = x.ExecutionResult == null ? 0 : x.ExecutionResult.FailedButContinuedCount,
                FailedCount = x.ExecutionResult == null ? 0 : x.ExecutionResult.FailedCount
            })
            .ToArrayAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<Tuple<IReadOnlyList<ActivityExecutionEntity>, uint, uint>> FetchPagedAsync(PagePropertyFilter filter, CancellationToken cancellationToken)
    {
        return await context.ActivityExecutions
            .AsNoTracking()
            .Filter(filter)
            .Where(x => x.Action.ActivityId == Guid.Empty)
            .GetPaginatedDataAndPagingInformation(cancellationToken, filter.Page, filter.Count, filter.CalculateTotalPages);
    }

    /// <inheritdoc />
    public async Task<Tuple<ActivitySummaryEntity?, ActivityMessageEntity[], ConfigurationResult[], ApplicationResult[], ItemResult[]>> FetchExecutionResultsAsync(long executionId, CancellationToken cancellationToken)
    {
        // The whole execution is loaded because its ExecutionLevel and its action's ActivityId
        // drive the next two queries.
        var execution = await context.ActivityExecutions
            .AsNoTracking()
            .Where(x => x.Id == executionId)
            .FirstOrDefaultAsync(cancellationToken);

        // Chooses where the related activity id comes from. At Trigger level it is the
        // ChildActivityId of the first trigger action for the action's ActivityId; otherwise it is
        // the ActivityId of the ActivityActions row whose Id equals that value. No ordering is
        // applied, so when several trigger actions match, the database decides which one is
        // returned. A missing execution yields 0.
        int activityId = execution is null
            ? 0
            : execution.ExecutionLevel == ExecutionLevel.Trigger
                ? await context.TriggerActions
                    .AsNoTracking()
                    .Where(x => x.ActivityId == execution.Action.ActivityId)
                    .Select(x => x.ChildActivityId)
                    .FirstOrDefaultAsync(cancellationToken)
                : await context.ActivityActions
                    .AsNoTracking()
                    .Where(x => x.Id == execution.Action.ActivityId)
                    .Select(x => x.ActivityId)
                    .FirstOrDefaultAsync(cancellationToken);

        // At Trigger level, an activity whose ExecutionId equals the action's ActivityId also
        // matches, alongside the one found above. RetryCount counts attempts after the first, so 3
        // attempts give 2. AllowPostpone is true only while the activity allows postponing and its
        // notification status is Showing.
        var activity = execution is null
            ? null
            : await context.Activities
                .AsNoTracking()
                .Where(x => (execution.ExecutionLevel == ExecutionLevel.Trigger && x.ExecutionId == execution.Action.ActivityId) || x.ExecutionId == activityId)
                .Select(x => new ActivitySummaryEntity
                {
                    ExecutionId = x.ExecutionId,
                    TypeName = x.TypeName,
                    State = x.State,
                    CreatedUtc = x.CreatedUtc,
                    AllowCancellation = x.AllowCancellation,
                    IsRestart = false,
                    RetryCount = x.ExecutionAttempts - 1,
                    UserId = string.Empty,
                    OriginalActivityId = activityId.ToString(),
                    AllowPostpone = x.AllowPostpone && x.NotificationStatus == NotificationStatus.Showing,
                    PostponeReoccurrenceCount = x.PostponeReoccurrenceCount,
                    ExecutionType = x.ExecutionType
                })
                .FirstOrDefaultAsync(cancellationToken);

        // With no activity, this array and the two below fall back to empty, so the returned
        // arrays are never null.
        var configurationResults = activity is not null ? activity.ConfigurationResults.ToArray() : [];

        var applicationResults = activity is not null ? activity.ApplicationResults.ToArray() : [];

        var itemResults = activity is not null ? activity.ItemResults.ToArray() : [];

        // The message array is sized to Messages.Count up front and then filled by CopyTo. If
        // there is no activity or Messages is null, it stays at length 0.
        var activityMessages = new ActivityMessageEntity[activity is not null && activity.Messages is not null ? activity.Messages.Count : 0];
        if (activity is not null && activity.Messages is not null)
        {
            activity.Messages.CopyTo(activityMessages);
        }

        // The tuple order is summary, messages, configuration results, application results and
        // item results, matching the declared return type.
        return new Tuple<ActivitySummaryEntity?, ActivityMessageEntity[], ConfigurationResult[], ApplicationResult[], ItemResult[]>(activity, activityMessages ?? [], configurationResults!, applicationResults!, itemResults!);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<ActivitySummaryEntity>> FetchActivitiesAsync(long executionId, CancellationToken cancellationToken)
    {
        // Uses the same two-way TriggerActions lookup as FetchPagedActivitiesAsync, but without
        // page filtering and returning summaries. Unlike in FetchExecutionResultsAsync,
        // OriginalActivityId is not set here.
        var actionId = await context.ActivityExecutions
            .AsNoTracking()
            .Where(x => x.Id == executionId)
            .Select(x => x.Action.ActivityId)
            .FirstOrDefaultAsync(cancellationToken);

        var activityIds = context.TriggerActions
            .Where(x => x.ActivityId == actionId)
            .Select(x => x.ParentActivityId);

        var activityParentIds = context.TriggerActions
            .Where(x => x.ParentActivityId == actionId)
            .Select(x => x.ChildActivityId);

        return await context.Activities
            .AsNoTracking()
            .Where(x => activityIds.Contains(x.ExecutionId) || activityParentIds.Contains(x.ExecutionId))
            .Select(x => new ActivitySummaryEntity
            {
                ExecutionId = x.ExecutionId,
                TypeName = x.TypeName,
                State = x.State,
                CreatedUtc = x.CreatedUtc,
                AllowCancellation = x.AllowCancellation,
                IsRestart = false,
                RetryCount = x.ExecutionAttempts - 1,
                UserId = string.Empty,
                AllowPostpone = x.AllowPostpone && x.NotificationStatus == NotificationStatus.Showing,
                PostponeReoccurrenceCount = x.PostponeReoccurrenceCount,
                ExecutionType = x.ExecutionType
            }).ToArrayAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task UpdateResultsAsync(long activityId, IReadOnlyList<ItemResult> results, CancellationToken cancellationToken)
    {
        // FindAsync returns an instance the context already tracks when there is one; otherwise it
        // queries by key. The result stays tracked, so the change below is saved.
        var activity = await context.Activities.FindAsync([activityId], cancellationToken);
        if (activity == null)
        {
            // An unknown id is ignored without error, and nothing is saved.
            return;
        }

        // Results are appended rather than replaced, so repeated calls add to the items stored
        // earlier.
        activity.ItemResults.AddRange(results);

        await context.SaveChangesAsync(cancellationToken);
    }

    /// <inheritdoc />
    public async Task UpdateSummaryAsync(long activityId, int exitCode, IActivityResult? result = null, IReadOnlyDictionary<string, object?>? additionalDetails = null, CancellationToken cancellationToken = default)
    {
        var activity = await context.Activities.FindAsync([activityId], cancellationToken);
        if (activity == null)
        {
            return;
        }

        // AdditionalDetails is overwritten, so passing null clears any earlier details.
        activity.AdditionalDetails = additionalDetails;
        // A new result replaces any earlier one. SuccessCount is the number of item results held
        // so far: for example, 5 after UpdateResultsAsync added five. The other counts are left at
        // their defaults.
        activity.ExecutionResult = new ActivityResultEntity
        {
            ExitCode = exitCode, SuccessCount = activity.ItemResults.Count, Results = result
        };

        await context.SaveChangesAsync(cancellationToken);

        // Logging happens only after the save succeeded, and only for exit code -1; other exit
        // codes are stored without a log entry.
        if (exitCode == -1)
        {
            logger.LogError($"Execution of activity ({activity.ExecutionId}) was failed with an unrecoverable failure (exit code:{exitCode}).");
        }
    }
}
