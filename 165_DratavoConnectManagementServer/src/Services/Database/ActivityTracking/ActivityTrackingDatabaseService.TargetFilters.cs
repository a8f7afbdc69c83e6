/*
 * Narrows a query of activity targets to those linked to rows in another table that pass that
 * table's own Filter(filters). Each method adds a correlated Where subquery and returns the
 * still-unexecuted IQueryable, so the methods can be chained onto one query.
 */
using System.Linq;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database.ActivityTracking
{
    public partial class ActivityTrackingDatabaseService : IActivityTrackingDatabaseService
    {
        private IQueryable<ActivityTargetEntity> ApplyActionsFilter(
            PagePropertyFilter filters, IQueryable<ActivityTargetEntity> query, ApplicationDbContext context)
        {
            // A target stays only if a matching action in the same activity has an execution
            // pointing at this very target. Sharing the activity alone is not enough.
            return query
                .Where(x => context.ActivityActions.Filter(filters)
                    .Any(y =>
                        y.ActivityId == x.ActivityId
                        && y.ActivityExecutions.Any(z =>
                            z.ActivityTargetId == x.Id)));
        }
        
        private IQueryable<ActivityTargetEntity> ApplyExecutionsFilter(
            PagePropertyFilter filters, IQueryable<ActivityTargetEntity> query, ApplicationDbContext context)
        {
            // Both ActivityId and target id must match, so a filtered execution of another target
            // in the same activity does not keep this one.
            return query
                .Where(x => context.ActivityExecutions.Filter(filters)
                    .Any(y =>
                        y.ActivityId == x.ActivityId
                        && y.ActivityTargetId == x.Id));
        }
        
        private IQueryable<ActivityTargetEntity> ApplyArtefactsFilter(
            PagePropertyFilter filters, IQueryable<ActivityTargetEntity> query, ApplicationDbContext context)
        {
            return query
                .Where(x => context.ActivityArtefacts.Filter(filters)
                    .Any(y =>
                        y.ActivityId == x.ActivityId
                        && y.ActivityTargetId == x.Id));
        }

        private IQueryable<ActivityTargetEntity> ApplyDevicesFilter(
            PagePropertyFilter filters, IQueryable<ActivityTargetEntity> query, ApplicationDbContext context)
        {
            // The cast makes the device id comparable with ExternalId. Targets whose ExternalType
            // is not Device fail this test, so they are always dropped whenever this filter is
            // applied.
            return query
                .Where(x => context.Devices.Filter(filters)
                    .Any(y =>
                        (long)y.Id == x.ExternalId
                        && x.ExternalType ==
                        ExternalObjectTypes.Device));
        }
    }
}
