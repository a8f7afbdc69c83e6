/*
 * Builds filter functions that narrow activity and initiator queries by conditions on related rows
 * rather than on the rows themselves. Each factory captures the database context and returns a
 * function taking a page property filter and a query. That function keeps only rows for which at
 * least one related row in another set passes the filter.
 */
namespace Dratavo.Connect.ManagementServer.Services.Database.ActivityTracking;

using System;
using System.Linq;

using Microsoft.EntityFrameworkCore;

using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

/// <summary>
/// An implementation for activity tracking database service.
/// </summary>
public partial class ActivityTrackingDatabaseService : IActivityTrackingDatabaseService
{
    /// <summary>
    /// An initiator is kept only if its ExternalType is Rule and its ExternalId equals the Id of
    /// some rule passing the filter; a non-rule initiator whose ExternalId happens to match a rule
    /// Id is dropped.
    /// </summary>
    private static Func<PagePropertyFilter, IQueryable<ActivityInitiatorEntity>, IQueryable<ActivityInitiatorEntity>> FilterInitiatorsByRules(ApplicationDbContext context) =>
        (f, q) => q.Where(x =>
            context.Rules.Filter(f)
                .Any(y =>
                    y.Id == x.ExternalId
                    && x.ExternalType == ExternalObjectTypes.Rule
                ));

    /// <summary>
    /// An activity is kept when any of its actions, joined by ActivityId, passes the filter;
    /// activities with no actions never match.
    /// </summary>
    private static Func<PagePropertyFilter, IQueryable<ActivityEntity>, IQueryable<ActivityEntity>> FilterActivitiesByActions(ApplicationDbContext context) =>
        (f, q) => q.Where(x =>
            context.ActivityActions.Filter(f)
                .Any(y =>
                    y.ActivityId == x.Id
                ));

    /// <summary>
    /// Same shape as the action filter, but applied through activity targets.
    /// </summary>
    private static Func<PagePropertyFilter, IQueryable<ActivityEntity>, IQueryable<ActivityEntity>> FilterActivitiesByTargets(ApplicationDbContext context) =>
        (f, q) => q.Where(x =>
            context.ActivityTargets.Filter(f)
                .Any(y =>
                    y.ActivityId == x.Id
                ));

    /// <summary>
    /// Same shape again, applied through activity executions.
    /// </summary>
    private static Func<PagePropertyFilter, IQueryable<ActivityEntity>, IQueryable<ActivityEntity>> FilterActivitiesByExecutions(ApplicationDbContext context) =>
        (f, q) => q.Where(x =>
            context.ActivityExecutions.Filter(f)
                .Any(y =>
                    y.ActivityId == x.Id
                ));
}
