/*
 * Declares upload, rename, delete, fetch and paged thumbnail listing of dashboard images. Each
 * image is addressed by a string content id, and each call runs against a caller-supplied
 * ApplicationDbContext.
 */
namespace Dratavo.Connect.ManagementServer.Services;

using Database;
using DataStructures.ManagementServerEntities;
using Microsoft.AspNetCore.Http;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using WebEntities;

public interface IDashboardImageService
{
    /// <summary>
    /// Takes the raw HttpRequest rather than a bound model and returns a string.
    /// </summary>
    Task<string> UploadAsync(ApplicationDbContext databaseContext, string imageName, HttpRequest request);

    Task RenameAsync(ApplicationDbContext databaseContext, string contentId, string name);

    Task DeleteAsync(ApplicationDbContext databaseContext, string contentId);

    /// <summary>
    /// Returns an unnamed tuple of raw bytes and a string, so callers read it by position.
    /// </summary>
    Task<(byte[], string)> GetByIdAsync(ApplicationDbContext databaseContext, string contentId);

    PaginatedItems<ThumbnailImageView> GetThumbnails(ApplicationDbContext databaseContext, ItemsQuery itemsQuery);
}
