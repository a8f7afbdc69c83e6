using Microsoft.EntityFrameworkCore;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking
{
    /// <summary>
    /// Provides database services for activity tracking operations.
    /// </summary>
    public partial class ActivityTrackingDatabaseService : IActivityTrackingDatabaseService
    {
        /// <summary>
        /// Restricts the given activity actions to those that have a matching activity execution within the filtered executions.
        /// </summary>
        /// <param name="filter">The page property filter applied to the activity executions.</param>
        /// <param name="query">The activity actions to restrict.</param>
        /// <param name="context">The database context used to access activity execution data.</param>
        /// <returns>The activity actions that have a matching execution for the same activity and action.</returns>
        private IQueryable<ActivityActionEntity> GetActivityActions(PagePropertyFilter filter, IQueryable<ActivityActionEntity> query, ApplicationDbContext context)
        {
            // The whole predicate stays inside the expression tree, so Entity Framework Core turns
            // it into a correlated EXISTS subquery and nothing runs until the result is
            // enumerated. An action counts only when ActivityId and action id both match, so an
            // execution carrying the same action id under another activity is ignored. If the
            // filter leaves no executions, no actions are returned.
            return query.Where(x => context.ActivityExecutions.Filter(filter)
                .Any(y => y.ActivityId == x.ActivityId && y.ActivityActionId == x.Id));
        }

        /// <summary>
        /// Restricts the given activity actions to those that have a matching activity artefact within the filtered artefacts.
        /// </summary>
        /// <param name="filter">The page property filter applied to the activity artefacts.</param>
        /// <param name="query">The activity actions to restrict.</param>
        /// <param name="context">The database context used to access activity artefact data.</param>
        /// <returns>The activity actions that have a matching artefact for the same activity and action.</returns>
        private IQueryable<ActivityActionEntity> GetRelatedActivityActions(PagePropertyFilter filter, IQueryable<ActivityActionEntity> query, ApplicationDbContext context)
        {
            // This mirrors the execution check but tests artefacts. Both ids must match, and an
            // empty filtered artefact set yields no actions. Actions with several artefacts still
            // appear once, because Any only tests existence.
            return query.Where(x => context.ActivityArtefacts.Filter(filter)
                .Any(y => y.ActivityId == x.ActivityId && y.ActivityActionId == x.Id));
        }

        /// <summary>
        /// Restricts the given activity actions to those with an execution whose target is of the device type, as long as
        /// the filtered devices are not empty.
        /// </summary>
        /// <param name="filter">The page property filter applied to the devices.</param>
        /// <param name="query">The activity actions to restrict.</param>
        /// <param name="context">The database context used to access device data.</param>
        /// <returns>The activity actions that have an execution targeting a device.</returns>
        private IQueryable<ActivityActionEntity> GetRelatedActivityActionDevices(PagePropertyFilter filter, IQueryable<ActivityActionEntity> query, ApplicationDbContext context)
        {
            // Each filtered device is compared with the execution: if none remain, nothing is
            // returned, and otherwise every action passes that has an execution whose target type
            // is 1 and whose ExternalId equals the Id of a filtered device. The nullable cast lets
            // that comparison translate against ExternalId.
            return query.Where(x => context.Devices.Filter(filter)
                .Any(y => x.ActivityExecutions
                    .Any(z => (int)z.ActivityTarget.ExternalType == 1 && z.ActivityTarget.ExternalId == ((long?)y.Id))));
        }
    }
}
