using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database.ActivityTracking;

/// <summary>
/// Pages of the other trackable items, each joined with the items it belongs to through the
/// entities' navigations. The page filters apply to the item's own properties (and, by path, to
/// its navigations); sorting follows the page options.
/// </summary>
public partial class ActivityTrackingDatabaseService
{
    /// <summary>
    /// Each page fills the joined-set slots for its own item and the navigations it includes, and
    /// leaves the rest null. For activities, the item itself fills the activity slot.
    /// </summary>
    public Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfActivitiesAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions) =>
        GetPageOfItemsAsync(context.Activities.AsNoTracking().Include(x => x.Initiator), pageFiltersCollection, pageOptions,
            x => new TrackableItemsJoinedSet(x.Initiator, x, null, null, null, null, null, null), "Activities");

    public Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfActionsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions) =>
        GetPageOfItemsAsync(context.ActivityActions.AsNoTracking().Include(x => x.Ativity).Include(x => x.Initiator), pageFiltersCollection, pageOptions,
            x => new TrackableItemsJoinedSet(x.Initiator, x.Ativity, x, null, null, null, null, null), "Actions");

    public Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfTargetsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions) =>
        GetPageOfItemsAsync(context.ActivityTargets.AsNoTracking().Include(x => x.Activity).Include(x => x.Initiator), pageFiltersCollection, pageOptions,
            x => new TrackableItemsJoinedSet(x.Initiator, x.Activity, null, x, null, null, null, null), "Targets");

    /// <summary>
    /// Executions include no initiator, so their initiator slot is always null.
    /// </summary>
    public Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfExecutionsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions) =>
        GetPageOfItemsAsync(context.ActivityExecutions.AsNoTracking().Include(x => x.Activity).Include(x => x.ActivityAction).Include(x => x.ActivityTarget), pageFiltersCollection, pageOptions,
            x => new TrackableItemsJoinedSet(null, x.Activity, x.ActivityAction, x.ActivityTarget, x, null, null, null), "Executions");

    public Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfArtefactsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions) =>
        GetPageOfItemsAsync(context.ActivityArtefacts.AsNoTracking().Include(x => x.Ativity).Include(x => x.Initiator).Include(x => x.ActivityAction).Include(x => x.ActivityTarget).Include(x => x.ActivityExecution),
            pageFiltersCollection, pageOptions, x => new TrackableItemsJoinedSet(x.Initiator, x.Ativity, x.ActivityAction, x.ActivityTarget, x.ActivityExecution, x, null, null), "Artefacts");

    private static async Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfItemsAsync<T>(IQueryable<T> items, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions,
        Func<T, TrackableItemsJoinedSet> toJoinedSet, string itemsName) where T : class
    {
        try
        {
            // A null filter collection means no filters. Sorting uses the CreatedAt property
            // through EF.Property, so every entity paged here must map a CreatedAt property.
            var page = await items.Filter(pageFiltersCollection?.GetFilters() ?? []).PaginateAsync(x => EF.Property<DateTimeOffset>(x, "CreatedAt"), pageOptions);
            // The joined set is built in memory after the page has loaded. The Includes above must
            // therefore cover every navigation the projection reads, or those slots come back
            // null.
            return new PaginatedItems<TrackableItemsJoinedSet> { TotalCount = page.TotalCount, Items = page.Items.Select(toJoinedSet).ToList() };
        }
        catch (Exception ex)
        {
            // Logged and rethrown unchanged, like the page of initiators.
            Log.Error(ex, "Failed to get a page of {ItemsName}", itemsName);
            throw;
        }
    }
}
