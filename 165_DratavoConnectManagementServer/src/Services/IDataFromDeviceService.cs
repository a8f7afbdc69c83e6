/*
 * Declares bookkeeping for data received from devices: recording, paging, preparing for and
 * updating on insert, deleting, and emailing a file from the file store. Every method takes the
 * caller's ApplicationDbContext. GetForInsertAsync returns the same DataFromDeviceInsertDto type
 * that UpdateOnInsertAsync accepts.
 */
namespace Dratavo.Connect.ManagementServer.Services;

using Database;
using DataStructures.DeviceFiles;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using WebEntities;

public interface IDataFromDeviceService
{
    /// <summary>
    /// userId and ruleId are both nullable. The device is given by its internal string id, not by
    /// the numeric id that GetAsync and DeleteByDeviceIdAsync use.
    /// </summary>
    Task AddAsync(
        ApplicationDbContext dbContext,
        FileStoreType fileStoreType,
        string purpose,
        string contentType,
        int? userId,
        int? ruleId,
        string deviceInternalId);

    /// <summary>
    /// query, from and to are nullable. skip and take select the page, and sortProperty with
    /// sortAsc set the order.
    /// </summary>
    Task<PaginatedItems<DataFromDeviceView>> GetAsync(
        ApplicationDbContext dbContext,
        int deviceId,
        string? query,
        string sortProperty,
        bool sortAsc,
        int skip,
        int take,
        DateTimeOffset? from,
        DateTimeOffset? to);

    Task<DataFromDeviceInsertDto> GetForInsertAsync(
        ApplicationDbContext dbContext,
        string fileName,
        string deviceInternalId);

    Task DeleteAsync(ApplicationDbContext dbContext, int dataFromDeviceId);

    /// <summary>
    /// dateTimeBoundary is nullable, so callers may pass no boundary at all.
    /// </summary>
    Task DeleteByDeviceIdAsync(ApplicationDbContext dbContext, int deviceId, DateTimeOffset? dateTimeBoundary);

    Task UpdateOnInsertAsync(ApplicationDbContext dbContext, DataFromDeviceInsertDto dataFromDevice);

    Task EmailFileFromFileStoreAsync(ApplicationDbContext dBContext, EmailDataFromDeviceView emailDataFromDeviceView);
}
