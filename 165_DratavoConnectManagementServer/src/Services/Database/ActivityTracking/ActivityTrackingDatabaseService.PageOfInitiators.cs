/*
 * Reads one page of activity initiators, each paired with its activity, for the activity tracking
 * views. The incoming filters are split into groups. Filters on child records (actions, targets,
 * executions, artefacts, devices and rules) narrow the initiator query first. The initiators are
 * then left-joined to activities, and the remaining filters apply to the joined rows. The query is
 * paged by initiator name, each row is wrapped in a TrackableItemsJoinedSet, and any failure is
 * logged and rethrown.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.DataStructures.RuleEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Pagination;

namespace Dratavo.Connect.ManagementServer.Services.Database.ActivityTracking;

public partial class ActivityTrackingDatabaseService : IActivityTrackingDatabaseService
{
    /// <summary>
    /// The caller supplies and owns the context, and nothing here disposes it. The result carries
    /// the total count reported by paging plus only the requested page of items.
    /// </summary>
    public async Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfInitiatorsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions)
    {

        try
        {
            // Wraps the flat filter collection so that filters can be picked out by group name
            // below, with the leftovers kept for after the join.
            var pageGroupedFiltersCollection = new PageGroupedFiltersCollection(pageFiltersCollection);

            // AsNoTracking leaves the returned entities untracked by the context, so edits made to
            // them later are not saved through it.
            IQueryable<ActivityInitiatorEntity> filteredInitiators = context.ActivityInitiators.AsNoTracking();

            // Each child filter is applied before the join so it narrows initiators alone. Actions,
            // targets and artefacts hang off the initiator by ActivityId and CreatedAt; executions
            // share its ActivityId; a device or rule is the initiator's external object.
            filteredInitiators = ApplyChildrenFiltersIfRequired("Action", filteredInitiators, pageGroupedFiltersCollection,
                (filter, query) => query.Where(initiator => initiator.ActivityActions.Any(action => action.Name.Contains((string)filter.Value))));

            // Each call receives the query returned by the previous one, so the conditions from
            // different groups stack on the same initiator query.
            filteredInitiators = ApplyChildrenFiltersIfRequired("Target", filteredInitiators, pageGroupedFiltersCollection,
                (filter, query) => query.Where(initiator =>
                                                   initiator.ActivityTargets.Any(target => target.Name.Contains((string)filter.Value))));

            // Execution names are not null-checked here; the expression is translated to SQL,
            // where the null-forgiving operators have no effect.
            filteredInitiators = ApplyChildrenFiltersIfRequired("Execution", filteredInitiators, pageGroupedFiltersCollection,
                (filter, query) => query.Where(initiator =>
                                                   context.ActivityExecutions.Any(execution => execution.ActivityId == initiator.ActivityId && (execution.Name!.Contains((string)filter.Value)))));

            filteredInitiators = ApplyChildrenFiltersIfRequired("Artefact", filteredInitiators, pageGroupedFiltersCollection,
                (filter, query) => query.Where(initiator => initiator.ActivityArtifacts.Any(artefact => artefact.Name.Contains((string)filter.Value))));

            // A device filter matches only initiators whose external type is Device and whose
            // ExternalId points at a device whose name contains the text. A rule-typed initiator
            // never matches, even if a device happens to share its id.
            filteredInitiators = ApplyChildrenFiltersIfRequired("Device", filteredInitiators, pageGroupedFiltersCollection,
                (filter, query) => query.Where(initiator => initiator.ExternalType == ExternalObjectTypes.Device && context.Devices.Any(device => device.Id == initiator.ExternalId && device.Name.Contains((string)filter.Value))));

            filteredInitiators = ApplyChildrenFiltersIfRequired("Rule", filteredInitiators, pageGroupedFiltersCollection,
                (filter, query) => query.Where(initiator => initiator.ExternalType == ExternalObjectTypes.Rule && context.Rules.Any(rule => rule.Id == initiator.ExternalId && rule.Name.Contains((string)filter.Value))));

            // This is a left join, so an initiator keeps its row even when no activity matches.
            // For example, an initiator with ActivityId 7 and no activity 7 still yields one row,
            // with Activity set to null.
            var initiatorsQueryable = filteredInitiators
                .GroupJoin(context.Activities,
                           initiator => initiator.ActivityId,
                           activity => activity.Id,
                           (initiator, activityGrouping) => new { initiator, activityGrouping })
                .SelectMany(h => h.activityGrouping.DefaultIfEmpty(), (joined, activityLeftJoined) => new
                {
                    Initiator = joined.initiator,
                    Activity = activityLeftJoined
                });

            // These are the filters that no child group took. They are applied to the joined shape
            // after the join rather than to initiators alone.
            IEnumerable<PagePropertyFilter>? groupedFiltersCollection = pageGroupedFiltersCollection.TheRestfilters;
            if (groupedFiltersCollection != null && groupedFiltersCollection.Any())
            {
                initiatorsQueryable = initiatorsQueryable.Filter(groupedFiltersCollection);
            }


            // Ordering by initiator name and paging both happen before the projection below, so
            // sets are built only for the rows of the requested page.
            var paginatedResult = await initiatorsQueryable.PaginateAsync(x => x.Initiator.Name, pageOptions);

            return new PaginatedItems<TrackableItemsJoinedSet>
            {
                TotalCount = paginatedResult.TotalCount,
                Items = paginatedResult.Items
                                       .Select(x =>
                                       {
                                           // Only the initiator and its activity are known for
                                           // these rows, so the other six members are set to null.
                                           var set = new TrackableItemsJoinedSet
                                                     (
                                                         initiator: x.Initiator,
                                                         activity: x.Activity,
                                                         action: null,
                                                         target: null,
                                                         execution: null,
                                                         artefact: null,
                                                         rule: null,
                                                         device: null
                                                     );
                                           return set;
                                       }).ToList()
            };
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to get a page of Initiators");
            // A bare throw rethrows the original exception with its stack trace after logging, so
            // callers still see the failure.
            throw;
        }
    }
}
