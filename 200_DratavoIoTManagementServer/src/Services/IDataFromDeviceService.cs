using Dratavo.IoT.Common.Definitions.FileStoreModels;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.DeviceFiles;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services;

/// <summary>
/// Files received from devices, stored as FileStore entries.
/// </summary>
public interface IDataFromDeviceService
{
    /// <summary>
    /// Registers a new FileStore entry.  and mark it as temporarily in progress.
    /// </summary>
    Task AddAsync(ApplicationDbContext dbContext,
        FileStoreType fileStoreType,
        string purpose,
        string contentType,
        int? userId,
        int? ruleId,
        string deviceInternalId);

    /// <summary>
    /// Returns a paginated list of FileStore entries for a given device with optional filtering and date range.
    /// </summary>
    Task<PaginatedItems<DataFromDeviceView>> GetAsync(
        ApplicationDbContext dbContext,
        int deviceId,
        string query,
        string sortProperty,
        bool sortAsc,
        int skip,
        int take,
        DateTimeOffset? from,
        DateTimeOffset? to);

    /// <summary>
    /// Gets the record needed before a file is written, looked up by file name and the device's
    /// internal id.
    /// </summary>
    Task<DataFromDeviceInsertDto> GetForInsertAsync(ApplicationDbContext dbContext, string fileName, string deviceInternalId);

    /// <summary>
    /// Deletes a FileStore entry and the corresponding file of the given entry ID.
    /// </summary>
    Task DeleteAsync(ApplicationDbContext dbContext, int dataFromDeviceId);

    /// <summary>
    /// Deletes a FileStore entries and its corresponding files belonging to the given device ID.
    /// </summary>
    Task DeleteByDeviceIdAsync(ApplicationDbContext dbContext, int deviceId, DateTimeOffset? dateTimeBoundary);

    /// <summary>
    /// Updates the file size and mark it as valid or errored
    /// </summary>
    Task UpdateOnInsertAsync(ApplicationDbContext dbContext, DataFromDeviceInsertDto dataFromDevice);

    /// <summary>
    /// Emails a file associated with the device from the FileStore.
    /// </summary>
    /// <param name="dBContext">Db context.</param>
    /// <param name="emailDataFromDeviceView">emailDataFromDeviceView.</param>
    Task EmailFileFromFileStoreAsync(ApplicationDbContext dBContext, EmailDataFromDeviceView emailDataFromDeviceView);
}
