using System.Linq.Expressions;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Common;

namespace Dratavo.Connect.ManagementServer.Services.Database.ActivityTracking;

/// <summary>
/// Pages joined activity-tracking rows and turns each into a TrackableItemsJoinedSet. The rows are
/// anonymous types; their members are matched by the names the joins give them (ActivityInitiator,
/// Activity, ActivityAction, ActivityTarget, ActivityExecution, ActivityArtefact, Device), and a
/// member a row lacks stays null.
/// </summary>
internal static class TrackableItemsQueryExtensions
{
    public static async Task<PaginatedItems<TrackableItemsJoinedSet>> GetItems<T, TOrderBy>(this IQueryable<T> rows,
        PageOptions pageOptions, Expression<Func<T, TOrderBy>> orderByExpression) where T : class
    {
        var page = await rows.PaginateAsync(orderByExpression, pageOptions);
        return new PaginatedItems<TrackableItemsJoinedSet> { TotalCount = page.TotalCount, Items = page.Items.Select(ToJoinedSet).ToList() };
    }

    private static TrackableItemsJoinedSet ToJoinedSet<T>(T row)
    {
        object? Member(string name) => typeof(T).GetProperty(name)?.GetValue(row);
        return new TrackableItemsJoinedSet((IActivityInitiator?)Member("ActivityInitiator"), (IActivity)Member("Activity")!,
            (IActivityAction?)Member("ActivityAction"), (IActivityTarget?)Member("ActivityTarget"),
            (IActivityExecution?)Member("ActivityExecution"), (IActivityArtefact?)Member("ActivityArtefact"), null,
            (Device?)Member("Device"));
    }
}
