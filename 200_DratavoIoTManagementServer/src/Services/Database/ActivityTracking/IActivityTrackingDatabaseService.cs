using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.IoT.Common.Databases;
using Dratavo.IoT.ManagementServer.DataStructures.ActivityTracking;
using Dratavo.IoT.ManagementServer.DataStructures.Common;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Services.ActivityTracking;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database.ActivityTracking;

/// <summary>
/// Defines the contract for what can be done with the database concerning activity tracking.
/// </summary>
public interface IActivityTrackingDatabaseService
{
    /// <summary>
    /// Initializes the service with the given db connection string.
    /// </summary>
    /// <param name="connectionString">Db connection string.</param>
    void Init(string connectionString);

    /// <summary>
    /// Tries to gets a page of Initiator records that match the given page filter collection
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="pageFiltersCollection">Page Filters collection</param>
    /// <param name="pageOptions"><see cref="PageOptions"/> used while retrieving the set.</param>
    /// <returns>A page of Initiator joined sets.</returns>
    Task<PaginatedItems<TrackableItemsJoinedSet>?> GetPageOfInitiatorsAsync(ApplicationDbContext context, IPageFiltersCollection? pageFiltersCollection,
        PageOptions? pageOptions);

    /// <summary>
    /// Tries to gets a page of Activity records that match the given page filter collection
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="pageFiltersCollection">Page Filters collection</param>
    /// <param name="pageOptions"><see cref="PageOptions"/> used while retrieving the set.</param>
    /// <returns>A page of Activity joined sets.</returns>
    Task<PaginatedItems<TrackableItemsJoinedSet>?> GetPageOfActivitiesAsync(ApplicationDbContext context, IPageFiltersCollection? pageFiltersCollection,
        PageOptions? pageOptions);

    /// <summary>
    /// Tries to gets a page of Action records that match the given page filter collection
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="pageFiltersCollection">Page Filters collection</param>
    /// <param name="pageOptions"><see cref="PageOptions"/> used while retrieving the set.</param>
    /// <returns>A page of Action joined sets.</returns>
    Task<PaginatedItems<TrackableItemsJoinedSet>?> GetPageOfActionsAsync(ApplicationDbContext context, IPageFiltersCollection? pageFiltersCollection,
        PageOptions? pageOptions);

    /// <summary>
    /// Tries to gets a page of Target records that match the given page filter collection
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="pageFiltersCollection">Page Filters collection</param>
    /// <param name="pageOptions"><see cref="PageOptions"/> used while retrieving the set.</param>
    /// <returns>A page of Target joined sets.</returns>
    Task<PaginatedItems<TrackableItemsJoinedSet>?> GetPageOfTargetsAsync(ApplicationDbContext context, IPageFiltersCollection? pageFiltersCollection,
        PageOptions? pageOptions);

    /// <summary>
    /// Tries to gets a page of Execution records that match the given page filter collection
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="pageFiltersCollection">Page Filters collection</param>
    /// <param name="pageOptions"><see cref="PageOptions"/> used while retrieving the set.</param>
    /// <returns>A page of Execution joined sets.</returns>
    Task<PaginatedItems<TrackableItemsJoinedSet>?> GetPageOfExecutionsAsync(ApplicationDbContext context, IPageFiltersCollection? pageFiltersCollection,
        PageOptions? pageOptions);

    /// <summary>
    /// Tries to gets a page of Artefact records that match the given page filter collection
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="pageFiltersCollection">Page Filters collection</param>
    /// <param name="pageOptions"><see cref="PageOptions"/> used while retrieving the set.</param>
    /// <returns>A page of Artefact joined sets.</returns>
    Task<PaginatedItems<TrackableItemsJoinedSet>?> GetPageOfArtefactsAsync(ApplicationDbContext context, IPageFiltersCollection? pageFiltersCollection,
        PageOptions? pageOptions);

    /// <summary>
    /// Gets db connection context associated with database used. The one that is un-proxied by Entity Framework
    /// and can be used to perform manual commands.
    /// </summary>
    /// <returns><see cref="DatabaseConnectionContext"/></returns>
    Task<DatabaseConnectionContext?> GetDatabaseConnectionContextAsync();

    /// <summary>
    /// Stops the execution page in the database that needs to be stopped with the help of container.
    /// </summary>
    /// <param name="dbContext">Database DB connection</param>
    /// <param name="pageSize">The page size used while stepping iterations of the update.</param>
    /// <param name="olderThan">It seems to be the cutoff where data might need to be updated. Evaluated to 1 week.</param>
    /// <param name="endTime">Production end time for the stop request.</param>
    /// <param name="reasonDescription">The reason this started is to be logged as automation.</param>
    /// <returns>Number of records updated.</returns>
    Task<int> StopPageOfExecutionsAsync(DatabaseConnectionContext dbContext, int pageSize, DateTimeOffset olderThan, DateTimeOffset endTime,
        string reasonDescription);

    /// <summary>
    /// Stops all the actions in the database that needs to be stopped.
    /// </summary>
    /// <param name="dbContext">Database DB connection</param>
    /// <param name="pageSize">The page size used while stepping iterations of the update.</param>
    /// <param name="olderThan">It seems to be the cutoff where data might need to be updated. Evaluated to 1 week.</param>
    /// <param name="endTime">Production end time for the stop request.</param>
    /// <param name="reasonDescription">The reason this started is to be logged as automation.</param>
    /// <returns>Number of records updated.</returns>
    Task<int> StopPageOfActionsAsync(DatabaseConnectionContext dbContext, int pageSize, DateTimeOffset olderThan, DateTimeOffset endTime,
        string reasonDescription);

    /// <summary>
    /// Stops the activity page in the database that needs to be stopped with the help of container.
    /// </summary>
    /// <param name="dbContext">Database DB connection</param>
    /// <param name="pageSize">The page size used while stepping iterations of the update.</param>
    /// <param name="olderThan">It seems to be the cutoff where data might need to be updated. Evaluated to 1 week.</param>
    /// <param name="endTime">Production end time for the stop request.</param>
    /// <param name="reasonDescription">The reason this started is to be logged as automation.</param>
    /// <returns>Number of records updated.</returns>
    Task<int> StopPageOfActivitiesAsync(DatabaseConnectionContext dbContext, int pageSize, DateTimeOffset olderThan, DateTimeOffset endTime,
        string reasonDescription);

    /// <summary>
    /// Inserts database packs of trackable objects in their own tables.
    /// </summary>
    /// <param name="dbContext">Database DB connection</param>
    /// <param name="container">A container with all the database packs for each table.</param>
    Task InsertTrackableObjectsAsync(DatabaseConnectionContext dbContext, DbSyncPacksContainer container);

    /// <summary>
    /// Updates database packs of trackable objects in their own tables.
    /// </summary>
    /// <param name="dbContext">Database DB connection</param>
    /// <param name="container">A container with all the database packs for each table.</param>
    /// <param name="aggregatedActivitiesHandler">Handles what needs to be done whenever activities are being counted during the update.</param>
    Task UpdateTrackableObjectsAsync(DatabaseConnectionContext dbContext, DbSyncPacksContainer container,
                                     Action<List<UpdateStateDto>> aggregatedActivitiesHandler);

    /// <summary>
    /// Updates the trackable object such as initiator and activity with their relevant counters.
    /// </summary>
    /// <param name="dbContext">Database DB connection</param>
    /// <param name="container">A container with all the database packs for each table.</param>
    /// <returns><see cref="Task"/></returns>
    Task UpdateTrackableObjectCountersAsync(DatabaseConnectionContext dbContext, DbSyncPacksContainer container);
}
