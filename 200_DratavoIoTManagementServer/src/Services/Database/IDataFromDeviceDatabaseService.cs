using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.DeviceFiles;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Database service layer to process data from device operations with the database.
    /// </summary>
    public interface IDataFromDeviceDatabaseService
    {
        /// <summary>
        /// RUN file to be saved into the DB for the device.
        /// </summary>
        /// <param name="dbContext">The db context.</param>
        /// <param name="dataFromDevice">DataFromDevice as a Json string.</param>
        /// <param name="deviceInternalId">Device internal identifier (DUID).</param>
        /// <returns>Success in task.</returns>
        Task<bool> AddAsync(ApplicationDbContext dbContext, DataFromDevice dataFromDevice, string deviceInternalId);

        /// <summary>
        /// Delete the data from device from the DB and FS.
        /// </summary>
        /// <param name="dbContext">The db context.</param>
        /// <param name="dataFromDeviceId">Data from device id to delete.</param>
        /// <returns>Data from device task.</returns>
        Task<DataFromDevice> DeleteAsync(ApplicationDbContext dbContext, int dataFromDeviceId);

        /// <summary>
        /// Return the data from device by its Id.
        /// </summary>
        /// <param name="dbContext">The db context.</param>
        /// <param name="dataFromDeviceId">The Id of the data from device that we want to get.</param>
        /// <returns>Data from device task.</returns>
        Task<DataFromDevice> GetByIdAsync(ApplicationDbContext dbContext, int dataFromDeviceId);

        /// <summary>
        /// Get Data from device paginated items for a dedicated device.
        /// </summary>
        /// <param name="dbContext">The db context.</param>
        /// <param name="deviceId">The device id.</param>
        /// <param name="query">Query for filtering.</param>
        /// <param name="sortProperty">Sorting property.</param>
        /// <param name="sortAsc">Sort as.</param>
        /// <param name="skip">How many items skip.</param>
        /// <param name="take">How many items take.</param>
        /// <param name="from">Get entries starting from.</param>
        /// <param name="to">Get entries ending at.</param>
        /// <returns>Paginated data from device.</returns>
        Task<PaginatedItems<DataFromDevice>> GetPaginatedItemsAsync(ApplicationDbContext dbContext, int deviceId, string query, string sortProperty, bool sortAsc, int skip, int take, DateTimeOffset? from, DateTimeOffset? to);

        /// <summary>
        /// Delete Data from device items by device id.
        /// </summary>
        /// <param name="dbContext">The db context.</param>
        /// <param name="deviceId">Device Id.</param>
        /// <param name="dateTimeBoundary">A date boundary to delete data: now - dateTimeBoundary. If null delete all the data for the device.</param>
        /// <returns>Deleted Data from devices.</returns>
        Task<DataFromDevice[]> DeleteByDeviceIdAsync(ApplicationDbContext dbContext, int deviceId, DateTimeOffset? dateTimeBoundary);

        /// <summary>
        /// Gets data from device by device internal id and file name.
        /// </summary>
        /// <param name="dbContext">The db context.</param>
        /// <param name="fileName">Uploaded file name.</param>
        /// <param name="deviceInternalId">Device internal identifier (DUID).</param>
        /// <returns>Task for get data from device for insert.</returns>
        Task<DataFromDevice> GetForInsertAsync(ApplicationDbContext dbContext, string fileName, string deviceInternalId);

        /// <summary>
        /// Update data from device on insert.
        /// </summary>
        /// <param name="dbContext">The db context.</param>
        /// <param name="insertUpdateDto">Insert update dto.</param>
        Task UpdateOnInsertAsync(ApplicationDbContext dbContext, DataFromDeviceInsertDto insertUpdateDto);
    }
}
