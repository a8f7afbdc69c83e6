/*
 * Activity tracking is exposed through this service. Paged reads of initiators, activities,
 * actions, targets, executions and artefacts go straight to the injected database service, using
 * the caller's context, filters and page options. Writes go through ActivityContext objects, and
 * each of them shares this service's db synchronizer, in-memory TrackingCache and telemetry hub.
 * Init must run before CreateActivity or UpdateActivity, because Init is the only place the cache
 * is assigned. Dispose disposes the synchronizer that was passed to the constructor.
 */
using System.Buffers;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Channels;
using Serilog;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.Services.Configuration;
using Dratavo.Connect.ManagementServer.Services.Database.ActivityTracking;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking;

public class ActivityTrackingService(IActivityTrackingDatabaseService activityTrackingDatabaseService, ITelemetryService telemetryService, IActivityTrackingDbSynchronizer dbSynchronizer)
    : IActivityTrackingService, IDisposable
{
    protected IActivityTrackingDatabaseService ActivityTrackingDatabaseService { get; } = activityTrackingDatabaseService;
    /// <summary>
    /// The hub is fetched under the same key as ActivityTrackingTelemetryHub.HubId, and every
    /// ActivityContext built here gets this one instance.
    /// </summary>
    protected ActivityTrackingTelemetryHub teleHub = telemetryService.GetTelemetryHub<ActivityTrackingTelemetryHub>("ActivityTracking");
    protected IActivityTrackingDbSynchronizer dbSynchronizer = dbSynchronizer;
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    /// <summary>
    /// Assigned only in Init. It is shared by all contexts this service creates, and it is the only
    /// place UpdateActivity looks for an existing activity.
    /// </summary>
    private TrackingCache cache;

    public ActivityTrackingTelemetryHub TelemetryHub { get => teleHub; }

    public void Init()
    {
        cache = new TrackingCache(teleHub);
    }


    /// <summary>
    /// Only the injected synchronizer is disposed; the cache and the hub are left as they are.
    /// </summary>
    public void Dispose()
    {
        dbSynchronizer.Dispose();
    }


    /// <summary>
    /// This and the five GetPageOf methods below only forward to the database service, which does
    /// the filtering and paging; the context passed in is not disposed here.
    /// </summary>
    public async Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfInitiatorsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions)
    {
        return await ActivityTrackingDatabaseService.GetPageOfInitiatorsAsync(context, pageFiltersCollection, pageOptions);
    }


    public async Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfActivitiesAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions)
    {
        return await ActivityTrackingDatabaseService.GetPageOfActivitiesAsync(context, pageFiltersCollection, pageOptions);
    }


    public async Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfActionsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions)
    {
        return await ActivityTrackingDatabaseService.GetPageOfActionsAsync(context, pageFiltersCollection, pageOptions);
    }


    public async Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfTargetsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions)
    {
        return await ActivityTrackingDatabaseService.GetPageOfTargetsAsync(context, pageFiltersCollection, pageOptions);
    }


    public async Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfExecutionsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions)
    {
        return await ActivityTrackingDatabaseService.GetPageOfExecutionsAsync(context, pageFiltersCollection, pageOptions);
    }


    public async Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfArtefactsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions)
    {
        return await ActivityTrackingDatabaseService.GetPageOfArtefactsAsync(context, pageFiltersCollection, pageOptions);
    }


    public IActivityContext CreateActivity()
    {
        // No cached container is passed, unlike in UpdateActivity. The new context gets the same
        // synchronizer, cache and hub as every other context.
        return new ActivityContext(dbSynchronizer, cache, teleHub);
    }


    public IActivityContext UpdateActivity(Guid activityId)
    {
        // An activity can be reopened only while its id is still in the cache. An unknown id is
        // logged and then thrown as a plain Exception; the method never returns null.
        if (!cache.TryGet(activityId, out ActivityCacheContainer? activityContainer))
        {
            string errorMessage = $"Unknown activity {activityId}";
            Log.Error(errorMessage);
            throw new Exception(errorMessage);
        }

        // The container found in the cache is handed to the context, so the context works on the
        // existing activity's cached state.
        return new ActivityContext(activityContainer, dbSynchronizer, cache, teleHub);
    }
}
