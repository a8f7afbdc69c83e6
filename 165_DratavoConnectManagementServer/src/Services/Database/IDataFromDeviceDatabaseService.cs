using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.DeviceFiles;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Extends standard DB access service.
/// </summary>
public interface IDataFromDeviceDatabaseService
{
    /// <summary>
    /// Adds data files from device in <paramref name="dbContext"/>.
    /// </summary>
    /// <param name="dbContext">The database.</param>
    /// <param name="dataFromDevice">Entity to be added.</param>
    /// <param name="deviceInternalId">Internal Id of the device.</param>
    /// <returns>If the entity is successfully added, this method returns <c>True</c>, <c>False</c> otherwise.</returns>
    Task<bool> AddAsync(ApplicationDbContext dbContext, DataFromDevice dataFromDevice, string deviceInternalId);

    /// <summary>
    /// Deletes data files from device in <paramref name="dbContext"/>.
    /// </summary>
    /// <param name="dbContext">The database.</param>
    /// <param name="dataFromDeviceId">Id of the entity to be deleted.</param>
    /// <returns>If the delete action completes, <see cref="DataFromDevice"/> instance representing deleted entity, or <c>null</c> if deletion failed.</returns>
    Task<DataFromDevice?> DeleteAsync(ApplicationDbContext dbContext, int dataFromDeviceId);

    /// <summary>
    /// Retrieves data files from device in <paramref name="dbContext"/>.
    /// </summary>
    /// <param name="dbContext">The database.</param>
    /// <param name="dataFromDeviceId">Id of the entity.</param>
    /// <returns>If found, <see cref="DataFromDevice"/> instance representing retrieved entity, or <c>null</c> otherwise.</returns>
    Task<DataFromDevice?> GetByIdAsync(ApplicationDbContext dbContext, int dataFromDeviceId);

    /// <summary>
    /// Gets all paginated data files from device in <paramref name="dbContext"/>.
    /// </summary>
    /// <param name="dbContext">The database.</param>
    /// <param name="deviceId">Unique identifier of the device for which the data fies are uploaded.</param>
    /// <param name="query">A keyword to do the 'StartWith' 'EndWith' or 'Contains' query on the data file names.</param>
    /// <param name="sortProperty">The column name on which we need to sort the data file names.</param>
    /// <param name="sortAsc">Sort the resulting data file names in ascending or descending order.</param>
    /// <param name="skip">The number of entities to skip in the sorted result set.</param>
    /// <param name="take">The number of entities to fetch in the sorted result set.</param>
    /// <param name="from">Starting date for the data file upload date range.</param>
    /// <param name="to">End date for the data file upload date range.</param>
    /// <returns><see cref="PaginatedItems{DataFromDevice}"/> instance representing retrieved entities.</returns>
    Task<PaginatedItems<DataFromDevice>> GetPaginatedItemsAsync(
        ApplicationDbContext dbContext,
        int deviceId,
        string? query,
        string sortProperty,
        bool sortAsc,
        int skip,
        int take,
        DateTimeOffset? from,
        DateTimeOffset? to);

    /// <summary>
    /// Deletes all the data files from device associated with a particular device (<paramref name="deviceId"/>) in <paramref name="dbContext"/>.
    /// Also only deletes the data files associated with devices that are <paramref name="dateTimeBoundary"/> old.
    /// </summary>
    /// <param name="dbContext">The database.</param>
    /// <param name="deviceId">Unique identifier of the device for which the data fies has to be deleted.</param>
    /// <param name="dateTimeBoundary">Date and time to filter the data files that needs to be deleted.</param>
    Task<DataFromDevice[]> DeleteByDeviceIdAsync(ApplicationDbContext dbContext, int deviceId, DateTimeOffset? dateTimeBoundary);

    /// <summary>
    /// Gets a data files from device in <paramref name="dbContext"/>.
    /// </summary>
    /// <param name="dbContext">The database.</param>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="deviceInternalId">Internal Id of the device.</param>
    /// <returns>DataFromDevice from the Db if found, if not found returns <c>null</c>.</returns>
    Task<DataFromDevice?> GetForInsertAsync(ApplicationDbContext dbContext, string fileName, string deviceInternalId);

    /// <summary>
    /// Updates the database after insertion of a new file 
    /// </summary>
    /// <param name="dbContext">The database.</param>
    /// <param name="insertUpdateDto">Information required to update.</param>
    Task UpdateOnInsertAsync(ApplicationDbContext dbContext, DataFromDeviceInsertDto insertUpdateDto); 
}
