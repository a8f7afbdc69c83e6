using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.IoT.ManagementServer.DataStructures.Common;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Microsoft.EntityFrameworkCore;
using Dratavo.IoT.ManagementServer.WebEntities.ActivityTracking;
using ActivityAction = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.ActivityAction;
using Device = Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities.Device;
using SchedulerAction = Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking.SchedulerAction;

namespace Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking
{
    /// <summary>
    /// Builds the read-only queries behind the activity tracking lists. Each public method filters
    /// every table on its own first, then joins the filtered sets around the activity. It returns
    /// one flattened row per combination of related records, newest activity first, one page at a
    /// time.
    /// </summary>
    public class ActivityTrackingDatabaseService : IActivityTrackingDatabaseService
    {
        #region Public Methods

        /// <summary>
        /// Retrieves a paginated list of tracked activities with their related entities based on provided filters and page options.
        /// </summary>
        /// <param name="context">Database context used to access activity tracking data.</param>
        /// <param name="pageFiltersCollection">Collection of filters used to refine the queried results.</param>
        /// <param name="pageOptions">Options that control sorting, paging and other presentation parameters.</param>
        /// <returns>Paginated collection containing activity tracking data that satisfies the supplied filters and options.</returns>
        public Task<PaginatedItems<TrackableItemsJoinedSet>> GetTrackedActivitiesPaginatedListAsync(ApplicationDbContext context
            , IPageFiltersCollection pageFiltersCollection
            , PageOptions pageOptions)
        {
            // Each table is narrowed separately before the joins. For tables reached through a
            // left join (rule, device, execution), a filter only turns the joined member into
            // null; it never removes the activity row. Only filters on initiators, activities and
            // actions can drop whole activities from this list.
            var queryableActivityInitiators = context.ActivityInitiators.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityInitiatorRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableActivityInitiators);
            var queryableActivities = context.Activities.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableActivities);
            var queryableActivityActions = context.ActivityActions.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityActionRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableActivityActions);
            var queryableRules = context.Rules.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.RuleRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableRules);
            var queryableDevices = context.Devices.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.DeviceRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableDevices);
            var queryableActivityExecutions = context.ActivityExecutions.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityExecutionRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableActivityExecutions);

            // Initiator, activity and action are inner joins, so an activity missing any of them
            // never shows up. Targets, executions, artefacts, rule and device are left joins: a
            // missing match yields a null member, and the activity row is kept. Each left join
            // multiplies rows. An activity with 2 targets and 3 executions gives 6 rows before
            // artefacts are added, and those rows can fall on different pages. Targets and
            // artefacts are joined here from the full sets in the context, so their root filters
            // do not narrow this list. The (int?) cast in the artefact key makes both anonymous
            // key types match, which the GroupJoin needs in order to compile. Rows of one activity
            // share OccurredAt, and this sort does not fix their order among themselves.
            var result = queryableActivityInitiators
                .Join(queryableActivities, 
                    x => x.ActivityId,
                    y => y.ActivityId,
                    (x,y) => new { ActivityInitiator = x, Activity = y})
                .Join(queryableActivityActions,
                    x => x.Activity.Id,
                    y => y.ActivityId,
                    (x, y) => new { x.ActivityInitiator, x.Activity, ActivityAction = y })
                .GroupJoin(context.ActivityTargets,
                    x => x.Activity.Id,
                    y => y.ActivityId,
                    (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, ActivityTargets = y})
                .SelectMany(x => x.ActivityTargets.DefaultIfEmpty(), (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, ActivityTarget = y })
                .GroupJoin(queryableActivityExecutions,
                    x => x.Activity.Id,
                    y => y.ActivityId,
                    (x,y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityTarget, ActivityExecutions = y})
                .SelectMany(x => x.ActivityExecutions.DefaultIfEmpty(), (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityTarget, ActivityExecution = y })
                .GroupJoin(context.ActivityArtefacts
                    ,x => new { x.Activity.Id, ActivityExecutionId = (int?)x.ActivityExecution.Id }
                    , y => new { Id = y.ActivityId, ActivityExecutionId = y.ActivityExecutionId }
                    , (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityTarget, x.ActivityExecution, ActivityArtefacts = y})
                .SelectMany(x => x.ActivityArtefacts.DefaultIfEmpty(), (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityTarget, x.ActivityExecution, ActivityArtefact = y })
                .GroupJoin(queryableRules,
                    x => x.Activity.RuleId,
                    y => y.Id,
                    (x,y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityTarget, x.ActivityExecution, x.ActivityArtefact, Rules = y})
                .SelectMany(x => x.Rules.DefaultIfEmpty(), (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityTarget, x.ActivityExecution, x.ActivityArtefact, Rule = y })
                .GroupJoin(queryableDevices
                    , x => x.Activity.DeviceId
                    , y => y.Id
                    , (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityTarget, x.ActivityExecution, x.ActivityArtefact, x.Rule, Device = y })
                .SelectMany(x => x.Device.DefaultIfEmpty(), (x, y) => new
                        { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityTarget, x.ActivityExecution, x.ActivityArtefact, x.Rule, Device = y})
                .Select(x => new TrackableItemsJoinedSet
                {
                    ActivityInitiator = x.ActivityInitiator
                    , Activity = x.Activity
                    , ActivityAction = x.ActivityAction
                    , ActivityTarget = x.ActivityTarget
                    , ActivityExecution = x.ActivityExecution
                    , ActivityArtefact = x.ActivityArtefact
                    , Rule = x.Rule
                    , Device = x.Device
                })
                .OrderByDescending(x => x.Activity.OccurredAt)
                .ToPaginatedListAsync(pageOptions);
            // The task is returned without awaiting it. The query runs inside
            // ToPaginatedListAsync, so the context must stay alive and unused by other operations
            // until the caller awaits the result.
            return result;
        }

        /// <summary>
        /// Asynchronously retrieves a paginated list of created artefacts based on specified filters and page options.
        /// </summary>
        /// <param name="context">Database context used to access persisted data.</param>
        /// <param name="pageFiltersCollection">Collection of filters to refine the result set.</param>
        /// <param name="pageOptions">Options controlling pagination and sorting of the results.</param>
        /// <returns>A task that represents the asynchronous operation, containing paginated items matching the specified filters and options.</returns>
        public Task<PaginatedItems<TrackableItemsJoinedSet>> GetCreatedArtefactsPaginatedListAsync(ApplicationDbContext context 
            , IPageFiltersCollection pageFiltersCollection
            , PageOptions pageOptions)
        {
            // Artefacts are filtered first because they take part in an inner join below. Only
            // activities with at least one artefact passing these filters appear, with one row per
            // such artefact.
            var queryableActivityArtefacts = context.ActivityArtefacts.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityArtefactRootFilters
                , pageFiltersCollection.ActivityInitiatorFilters, ref queryableActivityArtefacts);

            // The same per-table filtering as in the activities list. Here targets are also
            // filtered, because their set is the one joined below.
            var queryableActivityInitiators = context.ActivityInitiators.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityInitiatorRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableActivityInitiators);
            var queryableActivities = context.Activities.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableActivities);
            var queryableActivityActions = context.ActivityActions.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityActionRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableActivityActions);
            var queryableTargets = context.ActivityTargets.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityTargetRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableTargets);
            var queryableRules = context.Rules.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.RuleRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableRules);
            var queryableDevices = context.Devices.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.DeviceRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableDevices);
            var queryableActivityExecutions = context.ActivityExecutions.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityExecutionRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableActivityExecutions);

            // null handling for left joins see: https://stackoverflow.com/questions/47666337/left-join-null-handling-expression-tree-ef6
            var result = queryableActivityInitiators
                .Join(queryableActivities, 
                    x => x.ActivityId,
                    y => y.ActivityId,
                    (x,y) => new { ActivityInitiator = x, Activity = y })
                .Join(queryableActivityActions,
                    x => x.Activity.Id,
                    y => y.ActivityId,
                    (x, y) => new { x.ActivityInitiator, x.Activity, ActivityAction = y })
                .Join(queryableActivityArtefacts,
                    x => x.Activity.Id,
                    y => y.ActivityId,
                    (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, ActivityArtefact = y})
                .GroupJoin(queryableTargets,
                    x => new { x.Activity.Id, x.ActivityArtefact.ActivityExecutionId },
                    y => new { Id = y.ActivityId, ActivityExecutionId = (int?)y.Id },
                    (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityArtefact, ActivityTargets = y})
                .SelectMany(x => x.ActivityTargets.DefaultIfEmpty(), (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityArtefact, ActivityTarget = y })
                .GroupJoin(queryableActivityExecutions,
                    x => new { x.Activity.Id, ActivityExecutionId = (int?)x.ActivityArtefact.ActivityExecutionId },
                    y => new { Id = y.ActivityId, ActivityExecutionId = (int?)y.Id },
                    (x,y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityArtefact, x.ActivityTarget, ActivityExecutions = y})
                .SelectMany(x => x.ActivityExecutions.DefaultIfEmpty(), (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityArtefact, x.ActivityTarget, ActivityExecution = y })
                .GroupJoin(queryableRules,
                    x => x.Activity.RuleId,
                    y => y.Id,
                    (x,y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityArtefact, x.ActivityTarget, x.ActivityExecution, Rules = y})
                .SelectMany(x => x.Rules.DefaultIfEmpty(), (x, y) => new 
                    {
                        x.ActivityInitiator,
                        x.Activity,
                        x.ActivityAction,
                        x.ActivityArtefact,
                        x.ActivityTarget,
                        x.ActivityExecution,
                        Rule = y
                    })
                .GroupJoin(queryableDevices
                    , x => x.Activity.DeviceId
                    , y => y.Id
                    , (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityArtefact, x.ActivityTarget, x.ActivityExecution, x.Rule, Device = y })
                .SelectMany(x => x.Device.DefaultIfEmpty(), (x, y) => new
                        { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityArtefact, x.ActivityTarget, x.ActivityExecution, x.Rule, Device = y})
                .Select(x => new TrackableItemsJoinedSet
                {
                     ActivityInitiator = x.ActivityInitiator
                    , Activity = x.Activity
                    , ActivityAction = x.ActivityAction
                    , ActivityArtefact = x.ActivityArtefact
                    , ActivityTarget = x.ActivityTarget
                    , ActivityExecution = x.ActivityExecution
                    , Rule = x.Rule
                    , Device = x.Device
                })
                .OrderByDescending(x => x.Activity.OccurredAt)
                .ToPaginatedListAsync(pageOptions);
            // Returned without awaiting, so the context must outlive the caller's await.
            return result;
        }

        /// <summary>
        /// Asynchronously retrieves a paginated list of activity executions that match the provided filters and page options.
        /// </summary>
        /// <param name="context">Database context used to access persisted data.</param>
        /// <param name="pageFiltersCollection">Collection of filters used to refine the query results.</param>
        /// <param name="pageOptions">Options that control paging and sorting of the returned results.</param>
        /// <returns>A task that represents the asynchronous operation, containing the paginated activity executions.</returns>
        public Task<PaginatedItems<TrackableItemsJoinedSet>> GetActivityExecutionsPaginatedListAsync(ApplicationDbContext context,
            IPageFiltersCollection pageFiltersCollection,
            PageOptions pageOptions)
        {
            // Same per-table filtering as the activities list, except that targets pass through
            // their own root filters. Artefacts are not joined, so artefact filters play no part
            // in this list.
            var queryableActivityInitiators = context.ActivityInitiators.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityInitiatorRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableActivityInitiators);
            var queryableActivities = context.Activities.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableActivities);
            var queryableActivityActions = context.ActivityActions.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityActionRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableActivityActions);
            var queryableTargets = context.ActivityTargets.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityTargetRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableTargets);
            var queryableRules = context.Rules.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.RuleRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableRules);
            var queryableDevices = context.Devices.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.DeviceRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableDevices);
            var queryableActivityExecutions = context.ActivityExecutions.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityExecutionRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableActivityExecutions);

            // null handling for left joins see: https://stackoverflow.com/questions/47666337/left-join-null-handling-expression-tree-ef6
            var result = queryableActivityInitiators
                .Join(queryableActivities,
                    x => x.ActivityId,
                    y => y.ActivityId,
                    (x, y) => new { ActivityInitiator = x, Activity = y })
                .Join(queryableActivityActions,
                    x => x.Activity.Id,
                    y => y.ActivityId,
                    (x, y) => new { x.ActivityInitiator, x.Activity, ActivityAction = y })
                .GroupJoin(queryableTargets,
                    x => x.Activity.Id,
                    y => y.ActivityId,
                    (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, ActivityTargets = y })
                .SelectMany(x => x.ActivityTargets.DefaultIfEmpty(), (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, ActivityTarget = y })
                .GroupJoin(queryableActivityExecutions,
                    x => x.Activity.Id,
                    y => y.ActivityId,
                    (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityTarget, ActivityExecutions = y })
                .SelectMany(x => x.ActivityExecutions.DefaultIfEmpty(), (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityTarget, ActivityExecution = y })
                .GroupJoin(queryableRules,
                    x => x.Activity.RuleId,
                    y => y.Id,
                    (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityTarget, x.ActivityExecution, Rules = y })
                .SelectMany(x => x.Rules.DefaultIfEmpty(), (x, y) => new
                    {
                        x.ActivityInitiator,
                        x.Activity,
                        x.ActivityAction,
                        x.ActivityTarget,
                        x.ActivityExecution,
                        Rule = y
                    })
                .GroupJoin(queryableDevices
                    , x => x.Activity.DeviceId
                    , y => y.Id
                    , (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityTarget, x.ActivityExecution, x.Rule, Device = y })
                .SelectMany(x => x.Device.DefaultIfEmpty(), (x, y) => new
                { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityTarget, x.ActivityExecution, x.Rule, Device = y })
                .Select(x => new TrackableItemsJoinedSet
                {
                    ActivityInitiator = x.ActivityInitiator
                    , Activity = x.Activity
                    , ActivityAction = x.ActivityAction
                    , ActivityTarget = x.ActivityTarget
                    , ActivityExecution = x.ActivityExecution
                    , Rule = x.Rule
                    , Device = x.Device
                })
                .OrderByDescending(x => x.Activity.OccurredAt)
                .ToPaginatedListAsync(pageOptions);
            // Returned without awaiting, so the context must outlive the caller's await.
            return result;
        }

        /// <summary>
        /// Retrieves a paginated list of CRUD artefacts along with related entity data.
        /// </summary>
        /// <param name="context">Database context used to query CRUD artefacts.</param>
        /// <param name="pageFiltersCollection">Collection of filters to refine the result set.</param>
        /// <param name="pageOptions">Options controlling pagination and result paging parameters.</param>
        /// <returns>A paginated collection containing the requested CRUD artefacts.</returns>
        public Task<PaginatedItems<TrackableItemsJoinedSet>> GetCrudArtefactsPaginatedListAsync(ApplicationDbContext context,
            IPageFiltersCollection pageFiltersCollection,
            PageOptions pageOptions)
        {
            // Same shape as the created-artefacts list. Artefacts are inner-joined, so only
            // activities with a matching artefact appear, one row per artefact. The target and
            // execution joins key on the artefact's ActivityExecutionId, compared against the
            // target's or execution's Id.
            var queryableActivityArtefacts = context.ActivityArtefacts.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityArtefactRootFilters
                , pageFiltersCollection.ActivityInitiatorFilters, ref queryableActivityArtefacts);

            // The other tables are filtered one by one, as in the other lists. Filtered rule,
            // device and execution sets only null out their members in the rows.
            var queryableActivityInitiators = context.ActivityInitiators.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityInitiatorRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableActivityInitiators);
            var queryableActivities = context.Activities.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableActivities);
            var queryableActivityActions = context.ActivityActions.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityActionRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableActivityActions);
            var queryableTargets = context.ActivityTargets.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityTargetRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableTargets);
            var queryableRules = context.Rules.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.RuleRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableRules);
            var queryableDevices = context.Devices.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.DeviceRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableDevices);
            var queryableActivityExecutions = context.ActivityExecutions.AsQueryable();
            ApplyEntityFilters(context, pageFiltersCollection.ActivityExecutionRootFilters, pageFiltersCollection.ActivityInitiatorFilters, ref queryableActivityExecutions);

            // null handling for left joins see: https://stackoverflow.com/questions/47666337/left-join-null-handling-expression-tree-ef6
            var result = queryableActivityInitiators
                .Join(queryableActivities, 
                    x => x.ActivityId,
                    y => y.ActivityId,
                    (x,y) => new { ActivityInitiator = x, Activity = y })
                .Join(queryableActivityActions,
                    x => x.Activity.Id,
                    y => y.ActivityId,
                    (x, y) => new { x.ActivityInitiator, x.Activity, ActivityAction = y })
                .Join(queryableActivityArtefacts,
                    x => x.Activity.Id,
                    y => y.ActivityId,
                    (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, ActivityArtefact = y})
                .GroupJoin(queryableTargets,
                    x => new { x.Activity.Id, x.ActivityArtefact.ActivityExecutionId },
                    y => new { Id = y.ActivityId, ActivityExecutionId = (int?)y.Id },
                    (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityArtefact, ActivityTargets = y})
                .SelectMany(x => x.ActivityTargets.DefaultIfEmpty(), (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityArtefact, ActivityTarget = y })
                .GroupJoin(queryableActivityExecutions,
                    x => new { x.Activity.Id, ActivityExecutionId = (int?)x.ActivityArtefact.ActivityExecutionId },
                    y => new { Id = y.ActivityId, ActivityExecutionId = (int?)y.Id },
                    (x,y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityArtefact, x.ActivityTarget, ActivityExecutions = y})
                .SelectMany(x => x.ActivityExecutions.DefaultIfEmpty(), (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityArtefact, x.ActivityTarget, ActivityExecution = y })
                .GroupJoin(queryableRules,
                    x => x.Activity.RuleId,
                    y => y.Id,
                    (x,y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityArtefact, x.ActivityTarget, x.ActivityExecution, Rules = y})
                .SelectMany(x => x.Rules.DefaultIfEmpty(), (x, y) => new
                    {
                        x.ActivityInitiator,
                        x.Activity,
                        x.ActivityAction,
                        x.ActivityArtefact,
                        x.ActivityTarget,
                        x.ActivityExecution,
                        Rule = y
                    })
                .GroupJoin(queryableDevices
                    , x => x.Activity.DeviceId
                    , y => y.Id
                    , (x, y) => new { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityArtefact, x.ActivityTarget, x.ActivityExecution, x.Rule, Device = y })
                .SelectMany(x => x.Device.DefaultIfEmpty(), (x, y) => new
                        { x.ActivityInitiator, x.Activity, x.ActivityAction, x.ActivityArtefact, x.ActivityTarget, x.ActivityExecution, x.Rule, Device = y})
                .Select(x => new TrackableItemsJoinedSet
                {
                    ActivityInitiator = x.ActivityInitiator
                    , Activity = x.Activity
                    , ActivityAction = x.ActivityAction
                    , ActivityArtefact = x.ActivityArtefact
                    , ActivityTarget = x.ActivityTarget
                    , ActivityExecution = x.ActivityExecution
                    , Rule = x.Rule
                    , Device = x.Device
                })
                .OrderByDescending(x => x.Activity.OccurredAt)
                .ToPaginatedListAsync(pageOptions);
            // Returned without awaiting, so the context must outlive the caller's await.
            return result;
        }
        #endregion Public Methods
        
        #region Private Methods

        /// <summary>
        /// Applies context filtering to the provided query and returns the filtered list of entities.
        /// </summary>
        /// <param name="context">Database context used to query the underlying data.</param>
        /// <param name="filters">Collection of predicates used to filter the entities.</param>
        /// <returns>A list of entities that match the supplied filters.</returns>
        private static List<T> ApplyContextFiltering<T>(ApplicationDbContext context,
            IEnumerable<Expression<Func<T, bool>>> filters)
            where T : class
        {
            // Runs a database query right away and loads every matching row of T into memory. A
            // table with many rows that pass the filters makes this list large, and an empty
            // filter list loads the whole table, subject to whatever ApplyContextFiltering does
            // with no filters.
            return context.Set<T>().ApplyContextFiltering(filters.ToList()).ToList();
        }

        /// <summary>
        /// Applies the specified activity filter to the target query, returning only activity targets that match the filter.
        /// </summary>
        /// <param name="context">Database context used to query activity targets and artefacts.</param>
        /// <param name="filter">Page property filter specifying the criteria to apply.</param>
        /// <param name="query">Queryable collection of activity targets to filter.</param>
        /// <returns>A queryable collection of activity targets matching the supplied filter.</returns>
        private static IQueryable<ActivityTargetEntity> ApplyActivityFilter(ApplicationDbContext context
            ,PagePropertyFilter filter
            ,IQueryable<ActivityTargetEntity> query)
        {
            // A target is kept only when an artefact passing the filter has the same ActivityId
            // and an ActivityExecutionId equal to this target's Id. A target with no such artefact
            // is dropped.
            var result = query.Where(x => context.ActivityArtefacts.Filter(filter).Any(y =>
                y.ActivityId == x.ActivityId
                && y.ActivityExecutionId == x.Id)
            );
            return result;
        }
        
        /// <summary>
        /// Applies all initiator filters to the provided Activity Initiator query.
        /// </summary>
        /// <param name="context">The database context to query associated data.</param>
        /// <param name="filters">Collection of page property filters to apply.</param>
        /// <param name="q">The original query of Activity Initiator entities.</param>
        /// <returns>A queryable collection of Activity Initiator entities that satisfy the filters.</returns>
        private static IQueryable<ActivityInitiatorEntity> ApplyActivityInitiatorFilters(ApplicationDbContext context
            , IEnumerable<PagePropertyFilter> filters
            , IQueryable<ActivityInitiatorEntity> q)
        {
            // Each filter wraps the previous query, so all filters must hold together (logical
            // AND). An empty filter list returns q unchanged, so every initiator passes.
            return filters.Aggregate(q, (current, initiatorFilter) => ApplyInitiatorFilter(context, initiatorFilter, current));
        }

        /// <summary>
        /// Applies entity filters to the provided query and assigns the filtered result back to the query parameter.
        /// </summary>
        /// <param name="context">Database context used to query associated data.</param>
        /// <param name="rootEntityFilters">Filters that apply to the root entity.</param>
        /// <param name="activityInitiatorFilters">Filters that apply to the activity initiator entities.</param>
        /// <param name="query">Queryable collection to be filtered; it is replaced with the filtered result on return.</param>
        private static void ApplyEntityFilters<TEntity>(ApplicationDbContext context
            , IEnumerable<Expression<Func<TEntity, bool>>> rootEntityFilters
            , IEnumerable<PagePropertyFilter> activityInitiatorFilters
            , ref IQueryable<TEntity> query)
            where TEntity : class
        {
            // Built per call. The initiator filters are re-applied for every table, so each table
            // gets the same initiator restriction.
            var initiatorIdsQuery = context.ActivityInitiators.AsQueryable();
            initiatorIdsQuery = ApplyActivityInitiatorFilters(context, activityInitiatorFilters.ToList(), initiatorIdsQuery);

            // Left as a deferred query, so it becomes a subquery inside each table's Where rather
            // than being loaded here.
            var initiatorsIds = initiatorIdsQuery.Select(x => x.ActivityId);

            // The root filters run now, against the database, and their result is held in memory.
            // Every call therefore issues a query before the main joined query is built.
            var queryFiltered = ApplyContextFiltering(context, rootEntityFilters.ToList()).ToList();
            // The incoming query is discarded and rebuilt from the full set, restricted to the
            // entities loaded above. Anything the caller had already composed onto the ref
            // argument is lost. Containment is tested on entity instances, so the result depends
            // on how the provider translates an entity list in Contains.
            query = (context.Set<TEntity>().AsQueryable()
                .Where(x => queryFiltered.Contains(x))
                ).AsQueryable();      
            // Dispatch is on the simple type name, so renaming one of these entity classes
            // silently moves it to the default branch. Only the four types listed get the
            // initiator restriction. Initiators, rules, devices and executions leave this method
            // with just their root filters.
            switch(typeof(TEntity).Name)
            {
                case nameof(ActivityEntity):
                    // Keeps activities whose ActivityId appears among the ActivityIds of the
                    // filtered initiators. With no initiator filters that is every initiator's
                    // ActivityId, so no activity without an initiator survives.
                    query = (query as IQueryable<ActivityEntity>).Where(x => initiatorsIds.Contains(x.ActivityId)).Select(y => y).AsQueryable() as IQueryable<TEntity>;
                    break;
                // Same restriction as for activities, matched through the action's ActivityId.
                case nameof(ActivityActionEntity):
                    query = (query as IQueryable<ActivityActionEntity>).Where(x => initiatorsIds.Contains(x.ActivityId)).Select(y => y).AsQueryable() as IQueryable<TEntity>;
                    break;
                // Same restriction, matched through the artefact's ActivityId.
                case nameof(ActivityArtefactEntity):
                    query = (query as IQueryable<ActivityArtefactEntity>).Where(x => initiatorsIds.Contains(x.ActivityId)).Select(y => y).AsQueryable() as IQueryable<TEntity>;
                    break;
                // Same restriction, matched through the target's ActivityId.
                case nameof(ActivityTargetEntity):
                    query = (query as IQueryable<ActivityTargetEntity>).Where(x => initiatorsIds.Contains(x.ActivityId)).Select(y => y).AsQueryable() as IQueryable<TEntity>;
                    break;
                // Types without a case keep only the root-filter result built above.
                default:
                    return;
            }
        }
        
        /// <summary>
        /// Applies the specified execution filter to the target query, filtering activity execution entities accordingly.
        /// </summary>
        /// <param name="context">Database context used to retrieve related activity data.</param>
        /// <param name="filter">Page property filter describing the execution criteria.</param>
        /// <param name="query">Queryable collection of activity execution entities to be filtered.</param>
        /// <returns>A queryable collection of activity execution entities that match the supplied filter.</returns>
        private static IQueryable<ActivityExecutionEntity> ApplyExecutionFilter(ApplicationDbContext context
            ,PagePropertyFilter filter
            ,IQueryable<ActivityExecutionEntity> query)
        {
            // When filtering with activity which is always ActivityArtefact, we need to also
            // filter the other tables with common FKs
            var result = context.ActivityArtefacts.Filter(filter).AsQueryable();

            // An execution is kept only when an artefact passing the filter has the same activity
            // and points to this execution by Id. Executions that produced no matching artefact
            // are dropped.
            return query.Where(x =>
                result.Any(y => y.ActivityId == x.ActivityId
                && y.ActivityExecutionId == x.Id)
                );
        }
        
        /// <summary>
        /// Applies the specified filter to initiator entities and returns the matching initiator records.
        /// </summary>
        /// <param name="context">Database context used to query the initiator entities.</param>
        /// <param name="filter">Filter to apply on the initiator entities.</param>
        /// <param name="query">Queryable collection of initiator entities to be filtered.</param>
        /// <returns>A queryable collection containing the initiator entities that satisfy the filter.</returns>
        private static IQueryable<ActivityInitiatorEntity> ApplyInitiatorFilter(ApplicationDbContext context
            , PagePropertyFilter filter
            , IQueryable<ActivityInitiatorEntity> query)
        {
            // When filtering with activity which is always ActivityArtefact, we need to also
            // filter the other tables with common FKs
            var result = context.ActivityArtefacts.Filter(filter).AsQueryable();

            // The filter is evaluated against artefacts, not initiators. An initiator is kept when
            // any matching artefact shares its ActivityId. When no artefact matches, no initiator
            // survives, and every table restricted through this result comes back empty.
            return query.Where(x =>
                result.Any(y => y.ActivityId == x.ActivityId)
            );
        }

        #endregion
    }
}
