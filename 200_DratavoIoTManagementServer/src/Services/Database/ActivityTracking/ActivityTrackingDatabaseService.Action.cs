/*
 * Serves paged, read-only lists of activity-tracking records. Every method builds an untracked
 * Entity Framework query, narrows it with the caller's PagePropertyFilter and a key condition, and
 * passes it to GetPaginatedDataAndPagingInformation. That call returns the page of rows together
 * with two uint values derived from filter.Page, filter.Count and filter.CalculateTotalPages.
 * FetchPagedActivitiesAsync first reads one value from the database and then links activities
 * through TriggerActions in both directions. The other methods are each a single query.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking;

public partial class ActivityTrackingDatabaseService
{
    /// <inheritdoc />
    public async Task<Tuple<IReadOnlyList<ActivityTargetEntity>, uint, uint>> FetchPagedTargetsAsync(long executionId, PagePropertyFilter filter, CancellationToken cancellationToken)
    {
        // Filter is applied before the execution condition, and both only narrow the query, so an
        // execution without targets yields an empty page rather than an error.
        return await context.ExecutionTargets
            .AsNoTracking()
            .Filter(filter)
            .Where(x => x.ExecutionId == executionId)
            .GetPaginatedDataAndPagingInformation(cancellationToken, filter.Page, filter.Count, filter.CalculateTotalPages);
    }

    /// <inheritdoc />
    public async Task<Tuple<IReadOnlyList<ActivityEntity>, uint, uint>> FetchPagedActivitiesAsync(long executionId, PagePropertyFilter filter, CancellationToken cancellationToken)
    {
        // Reads only the ActivityId of the execution's action. When no execution has this id,
        // FirstOrDefaultAsync returns the default value, which is then used as is in both
        // trigger-action lookups.
        var actionId = await context.ActivityExecutions
            .AsNoTracking()
            .Where(x => x.Id == executionId)
            .Select(x => x.Action.ActivityId)
            .FirstOrDefaultAsync(cancellationToken);

        // This query and the next are not executed here: they stay IQueryable and become
        // subqueries of the final activity query, so only one more round trip is made.
        var activityIds = context.TriggerActions
            .Where(x => x.ActivityId == actionId)
            .Select(x => x.ParentActivityId);

        // Runs the previous lookup in reverse: trigger actions whose parent is actionId contribute
        // their child ids.
        var activityParentIds = context.TriggerActions
            .Where(x => x.ParentActivityId == actionId)
            .Select(x => x.ChildActivityId);

        // An activity is kept when its ExecutionId appears in either id set. Because the condition
        // filters rows rather than joining, an activity found in both sets appears once.
        return await context.Activities
            .AsNoTracking()
            .Filter(filter)
            .Where(x => activityIds.Contains(x.ExecutionId) || activityParentIds.Contains(x.ExecutionId))
            .GetPaginatedDataAndPagingInformation(cancellationToken, filter.Page, filter.Count, filter.CalculateTotalPages);
    }

    /// <inheritdoc />
    public async Task<Tuple<IReadOnlyList<ActivityActionEntity>, uint, uint>> FetchPagedActivityActionsAsync(Guid activityId, PagePropertyFilter filter, CancellationToken cancellationToken)
    {
        return await context.ActivityActions
            .AsNoTracking()
            .Filter(filter)
            .Where(x => x.ActivityId == activityId)
            .GetPaginatedDataAndPagingInformation(cancellationToken, filter.Page, filter.Count, filter.CalculateTotalPages);
    }

    /// <inheritdoc />
    public async Task<Tuple<IReadOnlyList<ActivityTargetEntity>, uint, uint>> FetchPagedActivityTargetsAsync(Guid activityId, PagePropertyFilter filter, CancellationToken cancellationToken)
    {
        return await context.ActivityTargets
            .AsNoTracking()
            .Filter(filter)
            .Where(x => x.ActivityId == activityId)
            .GetPaginatedDataAndPagingInformation(cancellationToken, filter.Page, filter.Count, filter.CalculateTotalPages);
    }

    /// <inheritdoc />
    public async Task<Tuple<IReadOnlyList<ActivityExecutionEntity>, uint, uint>> FetchPagedActivityExecutionsAsync(Guid activityId, PagePropertyFilter filter, CancellationToken cancellationToken)
    {
        return await context.ActivityExecutions
            .AsNoTracking()
            .Filter(filter)
            .Where(x => x.ActivityId == activityId)
            .GetPaginatedDataAndPagingInformation(cancellationToken, filter.Page, filter.Count, filter.CalculateTotalPages);
    }

    /// <inheritdoc />
    public async Task<Tuple<IReadOnlyList<ActivityInitiatorEntity>, uint, uint>> FetchPagedInitiatorRulesAsync(PagePropertyFilter filter, CancellationToken cancellationToken)
    {
        // The inner join keeps only initiators with ExternalType 2 whose ExternalId matches an
        // existing rule Id. Initiators that point to no rule drop out before filtering and paging.
        var devices = from x in context.ActivityInitiators
                      join r in context.Rules
                      on x.ExternalId equals r.Id
                      where x.ExternalType == 2
                      select x;

        return await devices
            .AsNoTracking()
            .Filter(filter)
            .GetPaginatedDataAndPagingInformation(cancellationToken, filter.Page, filter.Count, filter.CalculateTotalPages);
    }

    /// <inheritdoc />
    public async Task<Tuple<IReadOnlyList<ActivityInitiatorEntity>, uint, uint>> FetchPagedInitiatorsAsync(PagePropertyFilter filter, CancellationToken cancellationToken)
    {
        // Unlike FetchPagedInitiatorRulesAsync, no join or type condition is applied, so every
        // initiator that passes the filter is paged.
        return await context.ActivityInitiators.AsNoTracking()
            .Filter(filter)
            .GetPaginatedDataAndPagingInformation(cancellationToken, filter.Page, filter.Count, filter.CalculateTotalPages);
    }
}
