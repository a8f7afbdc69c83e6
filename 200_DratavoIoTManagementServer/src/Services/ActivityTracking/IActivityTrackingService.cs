/*
 * Pages through tracked activity records and opens activity contexts, either new or bound to an
 * existing activity id. Every paging method takes the caller's database context, a filter
 * collection and page options, and returns the same joined-set item type, so one rendering path
 * can serve all six views. A telemetry hub is exposed as a read-only property.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.IoT.ManagementServer.DataStructures.Common;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.ActivityTracking
{
    public interface IActivityTrackingService
    {
        void Init();

        Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfInitiatorsAsync(ApplicationDbContext context,
            IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions);

        Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfActivitiesAsync(ApplicationDbContext context,
            IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions);

        Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfActionsAsync(ApplicationDbContext context,
            IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions);

        Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfTargetsAsync(ApplicationDbContext context,
            IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions);

        Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfExecutionsAsync(ApplicationDbContext context,
            IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions);

        Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfArtefactsAsync(ApplicationDbContext context,
            IPageFiltersCollection pageFiltersCollection, PageOptions pageOptions);

        /// <summary>
        /// CreateActivity takes no id, while UpdateActivity needs the Guid of an existing activity;
        /// both return the same context type.
        /// </summary>
        IActivityContext CreateActivity();
        IActivityContext UpdateActivity(Guid activityId);

        ActivityTrackingTelemetryHub TelemetryHub { get; }
    }
}
