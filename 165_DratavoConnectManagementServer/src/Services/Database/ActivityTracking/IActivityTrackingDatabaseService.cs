using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.Connect.Common.Databases;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.Services.ActivityTracking;
using Dratavo.Connect.ManagementServer.DataStructures.Common;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;

namespace Dratavo.Connect.ManagementServer.Services.Database.ActivityTracking;

/// <summary>
/// Provides access to the MSC Database for the Activity Tracking.
/// </summary>
public interface IActivityTrackingDatabaseService
{
    /// <summary>
    /// Takes a raw connection string, not an ApplicationDbContext. The page queries here take an
    /// ApplicationDbContext, while the stop, insert and update methods take a
    /// DatabaseConnectionContext, like the one GetDatabaseConnectionContextAsync returns. This
    /// interface does not state whether Init must be called before either group of methods.
    /// </summary>
    void Init(string connectionString);

    /// <summary>
    /// Returns users that are associated with the Trackable Objects, based on the specified filter criteria (page filters).
    /// </summary>
    Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfInitiatorsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection,
        PageOptions pageOptions);

    /// <summary>
    /// Returns activity trackable objects, based on the specified filter criteria (page filters).
    /// </summary>
    Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfActivitiesAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection,
        PageOptions pageOptions);

    /// <summary>
    /// Returns action trackable objects, based on the specified filter criteria (page filters).
    /// </summary>
    Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfActionsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection,
        PageOptions pageOptions);

    /// <summary>
    /// Returns target trackable objects, based on the specified filter criteria (page filters).
    /// </summary>
    Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfTargetsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection,
        PageOptions pageOptions);

    /// <summary>
    /// Returns execution trackable objects, based on the specified filter criteria (page filters).
    /// </summary>
    Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfExecutionsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection,
        PageOptions pageOptions);

    /// <summary>
    /// Returns artefact trackable objects, based on the specified filter criteria (page filters).
    /// </summary>
    Task<PaginatedItems<TrackableItemsJoinedSet>> GetPageOfArtefactsAsync(ApplicationDbContext context, IPageFiltersCollection pageFiltersCollection,
        PageOptions pageOptions);

    /// <summary>
    /// Gets the connection string from MSC's database table.
    /// </summary>
    Task<DatabaseConnectionContext> GetDatabaseConnectionContextAsync();

    /// <summary>
    /// Sets the execution end time of a page of Executions to a specified time (<paramref name="endTime"/>).
    /// Marks a page of Executions as canceled, for which appropriate TrackableActivity exists.
    /// Executions are ordered by start time.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <param name="pageSize">Number of database "rows" to batch.</param>
    /// <param name="olderThan">DateTimeOffset to target only older nodes.</param>
    /// <returns>Task that represents completion of the operation.</returns>
    Task<int> StopPageOfExecutionsAsync(DatabaseConnectionContext dbContext, int pageSize, DateTimeOffset olderThan,
        DateTimeOffset endTime, string reasonDescription);

    /// <summary>
    /// Sets the action end time of a page of Actions to a time of the logout.
    /// Marks a page of Actions as canceled, for which appropriate TrackableActivity exists.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <param name="pageSize">Number of database "rows" to batch.</param>
    /// <param name="olderThan">DateTimeOffset to target only older nodes.</param>
    /// <returns>Task that represents completion of the operation.</returns>
    Task<int> StopPageOfActionsAsync(DatabaseConnectionContext dbContext, int pageSize, DateTimeOffset olderThan,
        DateTimeOffset endTime, string reasonDescription);

    /// <summary>
    /// Sets the activity end time of a page of activities to a time of the logout.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <param name="pageSize">Number of database "rows" to batch.</param>
    /// <param name="olderThan">DateTimeOffset to target only older nodes.</param>
    /// <returns>Task that represents completion of the operation.</returns>
    Task<int> StopPageOfActivitiesAsync(DatabaseConnectionContext dbContext, int pageSize, DateTimeOffset olderThan,
        DateTimeOffset endTime, string reasonDescription);

    /// <summary>
    /// Inserts novel trackable objects.
    /// Sync packs in their last known updated states.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <param name="container">A collection of sync packs.</param>
    /// <returns>Task that represents completion of the operation.</returns>
    Task InsertTrackableObjectsAsync(DatabaseConnectionContext dbContext, DbSyncPacksContainer container);

    /// <summary>
    /// Updates database nodes from trackable objects provided with the update packs.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <param name="container">A collection of sync packs.</param>
    /// <param name="aggregatedActivitiesHandler">The function that will be invoked with the updates for Activities from a single update pack.</param>
    /// <returns>Task that represents completion of the operation.</returns>
    Task UpdateTrackableObjectsAsync(DatabaseConnectionContext dbContext, DbSyncPacksContainer container, Action<List<UpdateStateDto>> aggregatedActivitiesHandler);

    ///<summary>
    /// Updates database nodes count for trackable objects provided with the update packs.
    ///</summary>
    Task UpdateTrackableObjectCountersAsync(DatabaseConnectionContext dbContext, DbSyncPacksContainer container);
}
