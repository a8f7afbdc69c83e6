/*
 * Entry point for activity tracking. Six paged queries each take the caller's
 * ApplicationDbContext, page filters and page options and return the same TrackableItemsJoinedSet
 * rows, one query for each tracked level: initiators, activities, actions, targets, executions and
 * artefacts. CreateActivity and UpdateActivity both hand back an IActivityContext, for a new
 * activity or for an existing one, and TelemetryHub exposes the tracking telemetry.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.ActivityTracking
{
    public interface IActivityTrackingService
    {
        void Init();
        Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfInitiatorsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions);
        Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfActivitiesAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions);
        Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfActionsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions);
        Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfTargetsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions);
        Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfExecutionsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions);
        Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfArtefactsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions);
        IActivityContext CreateActivity();
        /// <summary>
        /// Identifies the existing activity by a Guid, the same type as
        /// IActivityContext.ActivityId.
        /// </summary>
        IActivityContext UpdateActivity(Guid activityId);
        ActivityTrackingTelemetryHub TelemetryHub { get; }
    }
}
