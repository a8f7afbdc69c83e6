/*
 * Stores, looks up, lists, renames and deletes device images through an EF Core context that the
 * caller passes into each method, so the service itself keeps no state beyond a static logger.
 * Single-image lookups match on content id together with device type id. When an image is missing,
 * the method logs an EntityNotFoundException carrying DeviceImageNotFound and then throws it.
 * Write operations commit at once through SaveChangesAsync on the given context. Bulk content is
 * read through a DbStreamedFilesContainer, not through EF entities, and the dashboard listing
 * pages the results and maps each entity with a function the caller supplies.
 */
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Holds image metadata without the Content bytes, so queries that project into it never load image
/// bodies.
/// </summary>
public class DeviceImageMetadataDto
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string ContentId { get; set; }
    public string ContentType { get; set; }
    public int? DeviceTypeId { get; set; }
}

public class DeviceImagesDatabaseService : IDeviceImagesDatabaseService
{
    /// <summary>
    /// The logger's context is the declaring type, found by reflection, so every log event is
    /// tagged with this class.
    /// </summary>
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// The image is added and committed in one step. A failed save surfaces as an exception from
    /// SaveChangesAsync, never as false.
    /// </summary>
    public async Task<bool> SaveImageAsync(ApplicationDbContext dbContext, DeviceImage? deviceImage)
    {
        dbContext.DeviceImages.Add(deviceImage);
        await dbContext.SaveChangesAsync().ConfigureAwait(false);
        Log.Information("Save device image {DeviceImageName} successfully.", deviceImage.Name);
        return true;
    }

    public async Task<string[]> SelectExistingByContentIdsAsync(ApplicationDbContext dbContext, int deviceTypeId, IReadOnlyCollection<string> contentIds)
    {
        // A null or empty input returns at once without touching the database.
        if (contentIds is null || contentIds.Count == 0)
        {
            return Array.Empty<string>();
        }

        // Only ids already stored for this device type come back, so the result can be shorter
        // than the input.
        return await dbContext.DeviceImages
            .Where(x =>
                x.DeviceTypeId == deviceTypeId &&
                contentIds.Contains(x.ContentId))
            .Select(x => x.ContentId)
            .ToArrayAsync()
            .ConfigureAwait(false);
    }

    public async Task<(byte[], string)> GetImageAsync(ApplicationDbContext dbContext, int? deviceTypeId, string contentId)
    {
        var deviceImage = await dbContext.DeviceImages.FirstOrDefaultAsync(d => d.ContentId == contentId && d.DeviceTypeId == deviceTypeId).ConfigureAwait(false);

        if (deviceImage is null)
        {
            var exception = new EntityNotFoundException(ErrorCode.DeviceImageNotFound, contentId);
            Log.Error(exception, "Failed to find device image {ContentId}", contentId);
            throw exception;
        }

        return (deviceImage.Content, deviceImage.ContentType);
    }

    public async Task<DeviceImageMetadataDto[]> GetImagesMetadataAsync(ApplicationDbContext dbContext, int deviceTypeId, string[] contentIds)
    {
        // Duplicates are removed first, so each missing id is reported once. For example, with
        // ["a","a","b"] requested and only "a" stored, distinctIds is ["a","b"], the query finds
        // "a", and the exception names "b".
        var distinctIds = contentIds.Distinct().ToArray();

        // Project DeviceImage to DeviceImageMetadataDto directly in the DB query.
        var found = await dbContext.DeviceImages.Where(x =>
            x.DeviceTypeId == deviceTypeId &&
            distinctIds.AsEnumerable().Contains(x.ContentId))
        .Select(x => new DeviceImageMetadataDto
        {
            Id = x.Id,
            Name = x.Name,
            ContentId = x.ContentId,
            ContentType = x.ContentType,
            DeviceTypeId = x.DeviceTypeId,
        })
        .ToArrayAsync()
        .ConfigureAwait(false);
        var notFoundIds = distinctIds.Except(found.Select(x => x.ContentId)).ToList();
        // The call is all or nothing: if any requested id is missing, no metadata is returned.
        if (notFoundIds.Any())
        {
            var notFoundException = new EntityNotFoundException(ErrorCode.DeviceImageNotFound, notFoundIds.ToCommaSeparated());
            Log.Error(notFoundException, "Failed to find device image {ToCommaSeparated}", notFoundIds.ToCommaSeparated());
            throw notFoundException;
        }

        return found;
    }

    public IStreamedFilesContainer<string> GetImagesContent(ApplicationDbContext dbContext, string[] contentIds)
    {
        // The container gets the raw connection plus the table, key column and content column
        // names. No device type filter is applied here.
        return new DbStreamedFilesContainer(dbContext.Database.Connection(), contentIds, "DeviceImages", "ContentId", "Content");
    }

    public PaginatedItems<T> GetDashboardImagesMapped<T>(ApplicationDbContext databaseContext, ItemsQuery itemsQuery, Func<DeviceImage?, T> mappingFunction)
    {
        var itemsList = new List<T>();
        var dataQuery = databaseContext.DeviceImages.Where(x => x.DisplayedOn == DisplayedOn.Dashboard)
            .ConditionalWhere(!string.IsNullOrWhiteSpace(itemsQuery.Query), x => x.Name.Contains(itemsQuery.Query));
        // The count is taken before ordering and paging, so TotalCount covers every match rather
        // than only the page.
        var totalCount = dataQuery.Count();

        // Ordering by Id gives Skip and Take a stable sequence, so pages neither overlap nor leave
        // gaps.
        dataQuery = dataQuery.OrderBy(x => x.Id);
        // Skip and Take are applied only when positive, so Take 0 returns every remaining row. For
        // example, Skip 20 with Take 10 yields the 21st to 30th images by Id.
        if (itemsQuery.Skip > 0)
        {
            dataQuery = dataQuery.Skip(itemsQuery.Skip);
        }

        if (itemsQuery.Take > 0)
        {
            dataQuery = dataQuery.Take(itemsQuery.Take);
        }

        // Enumerating the query runs it against the database synchronously.
        foreach (var deviceImage in dataQuery)
        {
            try
            {
                var mappedImage = mappingFunction(deviceImage);
                itemsList.Add(mappedImage);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "There was an error during deviceImage transformation. Name: {DeviceImageName}; ContentId: {DeviceImageContentId}", deviceImage.Name, deviceImage.ContentId);
            }
        }

        return new PaginatedItems<T> { Items = itemsList, TotalCount = totalCount };
    }

    public async Task<DeviceImage> RenameImageAsync(ApplicationDbContext dbContext, int? deviceTypeId, string contentId, string name)
    {
        var deviceImage = await dbContext.DeviceImages.FirstOrDefaultAsync(d => d.ContentId == contentId && d.DeviceTypeId == deviceTypeId).ConfigureAwait(false);

        if (deviceImage is null)
        {
            var exception = new EntityNotFoundException(ErrorCode.DeviceImageNotFound, contentId);
            Log.Error(exception, "Failed to find device image to rename");
            throw exception;
        }

        // The entity is tracked by the context, so setting Name and saving is enough to update it.
        deviceImage.Name = name;
        await dbContext.SaveChangesAsync().ConfigureAwait(false);
        Log.Information("Rename device image {ContentId} successfully.", contentId);

        return deviceImage;
    }

    public async Task<DeviceImage> DeleteImageAsync(ApplicationDbContext dbContext,int? deviceTypeId, string contentId)
    {
        var deviceImage = await dbContext.DeviceImages.FirstOrDefaultAsync(d => d.ContentId == contentId && d.DeviceTypeId == deviceTypeId).ConfigureAwait(false);

        if (deviceImage is null)
        {
            var exception = new EntityNotFoundException(ErrorCode.DeviceImageNotFound, contentId);
            Log.Error(exception, "Failed to find device image to delete");
            throw exception;
        }

        dbContext.DeviceImages.Remove(deviceImage);
        await dbContext.SaveChangesAsync().ConfigureAwait(false);
        Log.Information("Delete device image {ContentId} successfully.", contentId);

        // The removed entity is returned after the commit, so callers can still read its values.
        return deviceImage;
    }
}
