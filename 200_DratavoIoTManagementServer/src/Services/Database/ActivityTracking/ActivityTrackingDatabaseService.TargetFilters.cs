/*
 * Narrows a query of activity targets by a page property filter aimed at a related table: actions,
 * executions, artefacts or devices. Each helper adds an existence check, so a target stays only if
 * some filtered row links back to it.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.Database.Query;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking
{
    public partial class ActivityTrackingDatabaseService : IActivityTrackingDatabaseService
    {
        private static IQueryable<ActivityTargetEntity> ApplyPropertyFilter(ApplicationDbContext context, PagePropertyFilter f, IQueryable<ActivityTargetEntity> q)
        {
            // A target passes when an action of its own activity matches the filter and that
            // action has an execution recorded against this target.
            return q.Where(x => context.ActivityActions.Filter(f).Any(y => y.ActivityId == x.ActivityId && y.ActivityExecutions.Any(z => z.ActivityTargetId == x.Id)));
        }

        private static IQueryable<ActivityTargetEntity> ApplyPropertyFilterForActivityExecutions(ApplicationDbContext context, PagePropertyFilter f, IQueryable<ActivityTargetEntity> q)
        {
            // Both keys must match, so an execution from another activity on the same target does
            // not count.
            return q.Where(x => context.ActivityExecutions.Filter(f).Any(y => y.ActivityId == x.ActivityId && y.ActivityTargetId == x.Id));
        }

        private static IQueryable<ActivityTargetEntity> ApplyPropertyFilterForArtefacts(ApplicationDbContext context, PagePropertyFilter f, IQueryable<ActivityTargetEntity> q)
        {
            return q.Where(x => context.ActivityArtefacts.Filter(f).Any(y => y.ActivityId == x.ActivityId && y.ActivityTargetId == x.Id));
        }

        private static IQueryable<ActivityTargetEntity> ApplyPropertyFilterForDevices(ApplicationDbContext context, PagePropertyFilter f, IQueryable<ActivityTargetEntity> q)
        {
            // Only Device-type targets can pass, and the cast lets the device Id be compared with
            // ExternalId.
            return q.Where(x => context.Devices.Filter(f).Any(y => (long?)y.Id == x.ExternalId && x.ExternalType == ActivityTargetExternalType.Device));
        }
    }
}
