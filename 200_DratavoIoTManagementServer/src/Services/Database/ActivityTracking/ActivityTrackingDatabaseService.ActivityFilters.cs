/*
 * Narrows activity and activity-action queries to rows linked to records that match a page
 * property filter. Each method filters another table of the injected context and keeps only the
 * query rows with at least one linked match, returning a query that is still deferred.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

using Microsoft.EntityFrameworkCore;

namespace Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking
{
    /// <inheritdoc/>
    public partial class ActivityTrackingDatabaseService(ApplicationDbContext context) : IActivityTrackingDatabaseService
    {
        /// <inheritdoc/>
        public IQueryable<ActivityEntity> GetFilteredActivityTargets(PagePropertyFilter filters, IQueryable<ActivityEntity> query)
        {
            // An activity survives only if some filtered artefact carries its id.
            return query.Where(x => context.ActivityArtefacts
                                        .Filter(filters)
                                        .Any(y => y.ActivityId == x.Id));
        }

        /// <inheritdoc/>
        public IQueryable<ActivityEntity> GetFilteredActivityDevices(PagePropertyFilter filters, IQueryable<ActivityEntity> query)
        {
            // Only targets of type Device count, so equal ids of other target types never match.
            return query.Where(x => context.Devices
                                        .Filter(filters)
                                        .Any(y => x.ActivityTargets.Any(z => z.ExternalId == (long?)y.Id && z.ExternalType == ActivityTargetType.Device)));
        }

        /// <inheritdoc/>
        public IQueryable<ActivityActionEntity> GetFilteredActivityTargets(PagePropertyFilter filters, IQueryable<ActivityActionEntity> query)
        {
            // An action needs a filtered target of the same activity whose executions reference
            // this action's id.
            return query.Where(x => context.ActivityTargets
                                        .Filter(filters)
                                        .Any(y => y.ActivityId == x.ActivityId &&
                                        y.ActivityExecutions.Any(z => z.ActivityActionId == (int?)x.Id)));
        }
    }
}
