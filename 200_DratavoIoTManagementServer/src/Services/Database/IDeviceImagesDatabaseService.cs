using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;

namespace Dratavo.IoT.ManagementServer.Services.Database;

/// <summary>
/// Device Images database service interface.
/// </summary>
public interface IDeviceImagesDatabaseService
{
    /// <summary>
    /// Gets an image from database.
    /// </summary>
    /// <param name="dbContext">The db context.</param>
    /// <param name="deviceTypeId">The device type id.</param>
    /// <param name="contentId">The content id.</param>
    /// <returns>The tuple of binary content and media type.</returns>
    Task<(byte[] content, string mediaType)> GetImageAsync(ApplicationDbContext dbContext, int? deviceTypeId, string contentId);

    /// <summary>
    /// Saves a <see cref="DeviceImage"/> to database.
    /// </summary>
    /// <param name="dbContext">The db context.</param>
    /// <param name="deviceImage">The <see cref="DeviceImage"/>.</param>
    /// <returns>Success flag.</returns>
    Task<bool> SaveImageAsync(ApplicationDbContext dbContext, DeviceImage deviceImage);

    /// <summary>
    /// Renames an image in database by deviceType and contentId key.
    /// </summary>
    /// <param name="dbContext">The db context.</param>
    /// <param name="deviceTypeId">The device type id.</param>
    /// <param name="contentId">The content id.</param>
    /// <param name="name">The name to rename.</param>
    /// <returns>The <see cref="DeviceImage"/>.</returns>
    Task<DeviceImage> RenameImageAsync(ApplicationDbContext dbContext, int? deviceTypeId, string contentId, string name);

    /// <summary>
    /// Deletes an image from database by deviceType and contentId key.
    /// </summary>
    /// <param name="dbContext">The db context.</param>
    /// <param name="deviceTypeId">The device type id.</param>
    /// <param name="contentId">The content id.</param>
    /// <returns>The <see cref="DeviceImage"/>.</returns>
    Task<DeviceImage> DeleteImageAsync(ApplicationDbContext dbContext, int? deviceTypeId, string contentId);

    /// <summary>
    /// Selects existing contentId to upload images.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="deviceTypeId">The device type id.</param>
    /// <param name="contentIds">The images contentIds.</param>
    /// <returns>The array of contentIds.</returns>
    Task<string[]> SelectExistingByContentIdsAsync(ApplicationDbContext dbContext, int deviceTypeId, IReadOnlyCollection<string> contentIds);

    /// <summary>
    /// Gets a collection of images metadata.
    /// </summary>
    /// <param name="dbContext">The db context.</param>
    /// <param name="deviceTypeId">The device type id.</param>
    /// <param name="contentIds">The contentIds of items.</param>
    /// <returns>Array of <see cref="DeviceImageMetadataDto"/>.</returns>
    Task<DeviceImageMetadataDto[]> GetImagesMetadataAsync(ApplicationDbContext dbContext, int deviceTypeId, string[] contentIds);

    /// <summary>
    /// Gets images content as a streamed container.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="contentIds">The collection of contentIds.</param>
    /// <returns>The <see cref="IStreamedFilesContainer{T}"/>.</returns>
    IStreamedFilesContainer<string> GetImagesContent(ApplicationDbContext dbContext, string[] contentIds);

    /// <summary>
    /// Gets the device images from the database, applies the desired mapping.
    /// </summary>
    /// <typeparam name="T">The target device image output type.</typeparam>
    /// <param name="databaseContext">The database context to use.</param>
    /// <param name="itemsQuery">The items query to filter.</param>
    /// <param name="mappingFunction">The mapping function that maps a DeviceImage to a target device image type.</param>
    /// <returns>A paginated set of device images matching the filter and mapping.</returns>
    PaginatedItems<T> GetDashboardImagesMapped<T>(
        ApplicationDbContext databaseContext,
        ItemsQuery itemsQuery,
        Func<DeviceImage, T> mappingFunction);
}
