/*
 * Declares dashboard image storage, with each operation taking the caller's ApplicationDbContext.
 * Upload reads the image from an HttpRequest and returns a string. Rename, delete and fetch
 * address an image by a string content id, and thumbnails come back as paginated views.
 */
using Microsoft.AspNetCore.Http;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Helpers;

namespace Dratavo.IoT.ManagementServer.Services;

public interface IDashboardImageService
{
    Task<string> UploadAsync(ApplicationDbContext databaseContext, string imageName, HttpRequest request);

    Task RenameAsync(ApplicationDbContext databaseContext, string contentId, string name);

    Task DeleteAsync(ApplicationDbContext databaseContext, string contentId);

    Task<(byte[] image, string contentType)> GetByIdAsync(ApplicationDbContext databaseContext, string contentId);

    PaginatedItems<ThumbnailImageView> GetThumbnails(ApplicationDbContext databaseContext, ItemsQuery itemsQuery);
}
