/*
 * Stores, looks up, renames and deletes device images through an Entity Framework context passed
 * in on every call, so the service keeps no state besides its logger. Single-image lookups match
 * on content id together with device type id. When nothing matches, they log and throw
 * EntityNotFoundException. The metadata lookup throws if any requested id is absent. Bulk content
 * is handed to a streaming container built on the raw database connection. Dashboard listing
 * counts, orders, pages and maps images, and skips any image whose mapping fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Image description without the Content bytes; GetImagesMetadataAsync fills it inside the
    /// query projection, so the bytes are never selected.
    /// </summary>
    public class DeviceImageMetadataDto
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public string? ContentId { get; set; }
        public string? ContentType { get; set; }
        public int? DeviceTypeId { get; set; }
    }

    public class DeviceImagesDatabaseService : IDeviceImagesDatabaseService
    {
        /// <summary>
        /// Logger tagged with the declaring type, found by reflection when the class is first
        /// initialized.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType!);

        public async Task<bool> SaveImageAsync(ApplicationDbContext dbContext, DeviceImage deviceImage)
        {
            dbContext.DeviceImages.Add(deviceImage);
            await dbContext.SaveChangesAsync().ConfigureAwait(false);
            Log.Information("Save device image {DeviceImageName} successfully.", deviceImage.Name);
            return true;
        }

        /// <summary>
        /// Returns only the ids already stored for the given device type, so the result can be
        /// shorter than contentIds.
        /// </summary>
        public async Task<string[]> SelectExistingByContentIdsAsync(ApplicationDbContext dbContext, int deviceTypeId, IReadOnlyCollection<string> contentIds)
        {
            // A null or empty id set returns an empty array without touching the database.
            if (contentIds == null || contentIds.Count == 0)
            {
                return [];
            }

            return await dbContext.DeviceImages
                .Where(x => x.DeviceTypeId == deviceTypeId && contentIds.Contains(x.ContentId))
                .Select(x => x.ContentId)
                .ToArrayAsync()
                .ConfigureAwait(false);
        }

        public async Task<(byte[] content, string type)> GetImageAsync(ApplicationDbContext dbContext, int? deviceTypeId, string contentId)
        {
            var entity = await dbContext.DeviceImages
                .FirstOrDefaultAsync(d => d.ContentId == contentId && d.DeviceTypeId == deviceTypeId)
                .ConfigureAwait(false);

            if (entity is null)
            {
                var exception = new EntityNotFoundException(ErrorCode.DeviceImageNotFound, contentId);
                Log.Error(exception, "Failed to find device image {ContentId}", contentId);
                throw exception;
            }

            // Content and type are returned as stored; the null-forgiving operators add no check.
            return (entity.Content!, entity.ContentType!);
        }

        public async Task<DeviceImageMetadataDto[]> GetImagesMetadataAsync(ApplicationDbContext dbContext, int deviceTypeId, string[] contentIds)
        {
            // Duplicates are removed so the missing check compares sets: for ["a", "a", "b"] where
            // only "a" is stored, distinctIds is ["a", "b"] and missing becomes ["b"].
            var distinctIds = contentIds.Distinct().ToArray();

            var metaData = await dbContext.DeviceImages
                .Where(x => x.DeviceTypeId == deviceTypeId && distinctIds.Contains(x.ContentId))
                .Select(x => new DeviceImageMetadataDto
                {
                    Id = x.Id,
                    Name = x.Name,
                    ContentId = x.ContentId,
                    ContentType = x.ContentType,
                    DeviceTypeId = x.DeviceTypeId
                }).ToArrayAsync().ConfigureAwait(false);

            // Every absent id is collected, so one exception reports all of them, comma separated.
            var missing = distinctIds.Except(metaData.Select(x => x.ContentId!)).ToList();
            if (missing.Any())
            {
                var exception = new EntityNotFoundException(ErrorCode.DeviceImageNotFound, missing.ToCommaSeparated());
                Log.Error(exception, "Failed to find device image {ToCommaSeparated}", missing.ToCommaSeparated());
                throw exception;
            }

            return metaData;
        }

        public IStreamedFilesContainer<string> GetImagesContent(ApplicationDbContext dbContext, string[] contentIds)
        {
            // The container gets the raw connection plus table, key column and content column
            // names; unlike the other lookups, no device type filter is passed.
            var connection = DatabaseConnectionHelper.Connection(dbContext.Database);

            return new DbStreamedFilesContainer(
                connection,
                contentIds,
                "DeviceImages",
                "ContentId",
                "Content");
        }
        /// <summary>
        /// Lists images shown on the dashboard, optionally filtered by a name substring, and maps
        /// each one with the caller's function.
        /// </summary>
        public PaginatedItems<T> GetDashboardImagesMapped<T>(ApplicationDbContext databaseContext, ItemsQuery itemsQuery, Func<DeviceImage, T> mappingFunction)
        {
            var imagesList = new List<T>();
            var dashboardImagesQuery = databaseContext.DeviceImages
                .Where(x => x.DisplayedOn == DeviceImageDisplayedOn.Dashboard)
                .ConditionalWhere(!string.IsNullOrWhiteSpace(itemsQuery.Query), x => x.Name.Contains(itemsQuery.Query!));

            // The count is taken before Skip and Take, so TotalCount is the size of the whole
            // filtered set, not of the page.
            var totalCount = dashboardImagesQuery.Count();
            // Ordering by Id gives paging a stable sequence.
            dashboardImagesQuery = dashboardImagesQuery.OrderBy(x => x.Id);
            // Zero or negative Skip and Take mean no offset and no limit; Skip 20 with Take 10
            // yields the 21st to 30th images by Id.
            if (itemsQuery.Skip > 0)
            {
                dashboardImagesQuery = dashboardImagesQuery.Skip(itemsQuery.Skip);
            }

            if (itemsQuery.Take > 0)
            {
                dashboardImagesQuery = dashboardImagesQuery.Take(itemsQuery.Take);
            }

            // Enumerating here runs the paged query against the database.
            foreach (var deviceImage in dashboardImagesQuery)
            {
                try
                {
                    var mappedImage = mappingFunction(deviceImage);
                    imagesList.Add(mappedImage);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "There was an error during deviceImage transformation. Name: {DeviceImageName}; ContentId: {DeviceImageContentId}", deviceImage.Name, deviceImage.ContentId);
                }
            }

            return new PaginatedItems<T>
            {
                Items = imagesList,
                TotalCount = totalCount
            };
        }

        /// <summary>
        /// The entity is tracked by the context, so setting Name and calling SaveChangesAsync
        /// writes the new name; the updated entity is returned.
        /// </summary>
        public async Task<DeviceImage> RenameImageAsync(ApplicationDbContext dbContext, int? deviceTypeId, string contentId, string name)
        {
            var entity = await dbContext.DeviceImages.FirstOrDefaultAsync(d => d.ContentId == contentId && d.DeviceTypeId == deviceTypeId).ConfigureAwait(false);
            if (entity is null)
            {
                var exception = new EntityNotFoundException(ErrorCode.DeviceImageNotFound, contentId);
                Log.Error(exception, "Failed to find device image to rename");
                throw exception;
            }

            entity.Name = name;
            await dbContext.SaveChangesAsync().ConfigureAwait(false);
            Log.Information("Rename device image {ContentId} successfully.", contentId);

            return entity;
        }

        public async Task<DeviceImage> DeleteImageAsync(ApplicationDbContext dbContext, int? deviceTypeId, string contentId)
        {
            var entity = await dbContext.DeviceImages.FirstOrDefaultAsync(d => d.ContentId == contentId && d.DeviceTypeId == deviceTypeId).ConfigureAwait(false);
            if (entity is null)
            {
                var exception = new EntityNotFoundException(ErrorCode.DeviceImageNotFound, contentId);
                Log.Error(exception, "Failed to find device image to delete");
                throw exception;
            }

            // Remove only marks the entity; SaveChangesAsync performs the delete, and the removed
            // entity is returned to the caller.
            dbContext.DeviceImages.Remove(entity);
            await dbContext.SaveChangesAsync().ConfigureAwait(false);
            Log.Information("Delete device image {ContentId} successfully.", contentId);

            return entity;
        }
    }
}
