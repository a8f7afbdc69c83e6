/*
 * Declares storage for device images, each addressed by an optional device type id and a content
 * id. Callers save, rename, delete and look up single images, check which content ids already
 * exist, and fetch metadata or streamed content for a set of ids. Every member takes the caller's
 * ApplicationDbContext, so the caller owns that context and its lifetime.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Database service for <see cref="DeviceImage"/>.
/// </summary>
public interface IDeviceImagesDatabaseService
{
    /// <summary>
    /// Returns a hash paired with a content type, not the image body.
    /// </summary>
    Task<(byte[] Hash, string ContentType)> GetImageAsync(ApplicationDbContext dbContext, int? deviceTypeId, string contentId);
    Task<bool> SaveImageAsync(ApplicationDbContext dbContext, DeviceImage deviceImage);
    Task<DeviceImage> RenameImageAsync(ApplicationDbContext dbContext, int? deviceTypeId, string contentId, string name);
    Task<DeviceImage> DeleteImageAsync(ApplicationDbContext dbContext, int? deviceTypeId, string contentId);
    Task<string[]> SelectExistingByContentIdsAsync(ApplicationDbContext dbContext, int deviceTypeId, IReadOnlyCollection<string> contentIds);
    Task<DeviceImageMetadataDto[]> GetImagesMetadataAsync(ApplicationDbContext dbContext, int deviceTypeId, string[] contentIds);
    IStreamedFilesContainer<string> GetImagesContent(ApplicationDbContext dbContext, string[] contentIds);
    /// <summary>
    /// Pages images by ItemsQuery and projects each DeviceImage into T through mappingFunction.
    /// </summary>
    PaginatedItems<T> GetDashboardImagesMapped<T>(ApplicationDbContext databaseContext, ItemsQuery itemsQuery, Func<DeviceImage, T> mappingFunction);
}
