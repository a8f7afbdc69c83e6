using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking.Executor.Activity;
using Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking.Executor.Linux.Command;
using Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking.Executor.Linux.File;
using Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking.Executor.Linux.Setup;
using Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking.Executor.Windows.Command;
using Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking.Executor.Windows.Firmware;
using Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking.Executor.Windows.RemoteSupport;
using Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking.Executor.Windows.Setup;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking;

/// <summary>
/// Service to fetch and store activity tracking data.
/// </summary>
public partial class ActivityTrackingDatabaseService : IActivityTrackingDatabaseService
{
    /// <summary>
    /// Creates the filter that keeps only initiators whose linked rule matches a page filter.
    /// </summary>
    private static Func<PagePropertyFilter, IQueryable<ActivityInitiatorEntity>, IQueryable<ActivityInitiatorEntity>> CreateInitiatorRuleFilter(ApplicationDbContext context)
    {
        // The delegate captures the context, so it must not outlive it. The page filter applies to
        // Rules, not to initiators. Any becomes a subquery, and because the ExternalType check is
        // inside it, initiators of other types never match.
        return (f, q) => q.Where(x => context.Rules.Filter(f).Any(y => y.Id == x.ExternalId && x.ExternalType == 2));
    }

    /// <summary>
    /// Creates the filters that keep only activities whose actions, targets or executions match a page filter.
    /// </summary>
    private static Func<PagePropertyFilter, IQueryable<ActivityEntity>, IQueryable<ActivityEntity>>[] CreateActivityRelationFilters(ApplicationDbContext context)
    {
        // Each delegate keeps an activity only if at least one related action, target or execution
        // passes the filter. Activities with no related rows of that kind are always dropped.
        return
        [
            (f, q) => q.Where(x => context.ActivityActions.Filter(f).Any(y => y.ActivityId == x.Id)),
            (f, q) => q.Where(x => context.ActivityTargets.Filter(f).Any(y => y.ActivityId == x.Id)),
            (f, q) => q.Where(x => context.ActivityExecutions.Filter(f).Any(y => y.ActivityId == x.Id))
        ];
    }
}
