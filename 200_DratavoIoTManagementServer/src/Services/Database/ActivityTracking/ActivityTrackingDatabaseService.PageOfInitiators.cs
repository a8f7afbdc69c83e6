/*
 * Builds one page of activity initiators by narrowing the initiator set with text filters on
 * related actions, targets, executions, artefacts, devices and rules, then left-joining each
 * initiator to its activity. The grouped filter collection splits the caller's filters: the
 * filters named per child type go through ApplyChildrenFiltersIfRequired, and any left over run
 * against the joined rows. The result is paged by initiator name, and errors are logged and
 * rethrown.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.IoT.ManagementServer.DataStructures.Common;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Pagination;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking
{
    public partial class ActivityTrackingDatabaseService: IActivityTrackingDatabaseService
    {
        public async Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfInitiatorsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions)
        {
            try
            {
                // Groups the incoming filters so that each child type can pick out its own, and
                // whatever is left ends up in TheRestfilters.
                var filterCollection = new PageGroupedFiltersCollection(pageFiltersCollection);
                // Entities come back untracked, so edits to the returned items are not saved
                // through this context.
                var query = context.ActivityInitiators.AsNoTracking();

                // Only the Action match skips entries whose Deleted is set. The other child
                // filters do not check Deleted.
                query = ApplyChildrenFiltersIfRequired("Action", query, filterCollection, (filter, source) =>
                    source.Where(x => x.Actions.Any(y => y.Name.Contains(filter.value) && y.Deleted == null)));


                query = ApplyChildrenFiltersIfRequired("Target", query, filterCollection, (filter, source) =>
                    source.Where(x => x.Targets.Any(y => y.Name.Contains(filter.value))));

                query = ApplyChildrenFiltersIfRequired("Execution", query, filterCollection, (filter, source) =>
                    source.Where(x => x.Executions.Any(y => y.Body.Contains(filter.value))));

                // An artefact matches either by name or, when it is an execution-type artefact, by
                // its body text.
                query = ApplyChildrenFiltersIfRequired("Artefact", query, filterCollection, (filter, source) =>
                    source.Where(x => x.Artefacts.OfType<ActivityArtefactEntity>().Any(y => y.Name.Contains(filter.value)) ||
                                     x.Artefacts.OfType<ActivityExecutionEntity>().Any(y => y.Body.Contains(filter.value))));

                // Devices and Rules hold link records, so the name match goes through each link's
                // Device or Rule.
                query = ApplyChildrenFiltersIfRequired("Device", query, filterCollection, (filter, source) =>
                    source.Where(x => x.Devices!.Select(y => y.Device).Any(z => z.Name.Contains(filter.value))));

                query = ApplyChildrenFiltersIfRequired("Rule", query, filterCollection, (filter, source) =>
                    source.Where(x => x.Rules!.Select(y => y.Rule).Any(z => z.Name.Contains(filter.value))));

                // Because this is a left join, an initiator with no matching activity is still
                // returned, with Activity set to null.
                var initiatorsWithActivities = from initiator in query
                                               join activity in context.Activities on initiator.ActivityId equals activity.Id into activityGrouping
                                               from activityLeftJoined in activityGrouping.DefaultIfEmpty()
                                               select new { Initiator = initiator, Activity = activityLeftJoined };

                // The remaining filters apply to the joined initiator and activity rows, not to
                // the initiators alone.
                if (filterCollection.TheRestfilters != null && filterCollection.TheRestfilters.Any())
                {
                    initiatorsWithActivities = initiatorsWithActivities.Filter(filterCollection.TheRestfilters);
                }

                // Results are ordered by initiator name, and TotalCount comes from this paged
                // query.
                var paginatedInitiators = await initiatorsWithActivities.PaginateAsync(
                                                                                       x=>x.Initiator.Name,
                                                                                       pageOptions);

                // Only the initiator and activity slots are filled. The six other slots are null.
                return new PaginatedItems<TrackableItemsJoinedSet>()
                {
                    TotalCount = paginatedInitiators.TotalCount,
                    Items = paginatedInitiators.Items.Select(x => new TrackableItemsJoinedSet(x.Initiator, x.Activity, null, null, null, null, null, null)).ToList()
                };
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get a page of Initiators");
                // A bare throw rethrows the exception while keeping its original stack trace.
                throw;
            }
        }
    }
}
