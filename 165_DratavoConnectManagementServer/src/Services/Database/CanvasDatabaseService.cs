/*
 * Stores and queries canvases and their links to device groups through an EF Core context that
 * each caller passes in, so the service keeps no state of its own besides its logger. Most writers
 * call SaveChanges before they return. The startup sync methods AddUpdateCanvasesAsync and
 * DeleteCanvasesByUniqueIdAsync stage all their changes and save once at the end, and they leave
 * alone any canvas that has a CreatedByUserId. Device-group membership is reconciled by reading
 * the current ids, computing a transition, then deleting and adding. The listing methods build a
 * filtered query and pass it to Paginate with an optional name filter.
 */
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Canvas;
using System.Linq.Expressions;
using System.Reflection;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public class CanvasDatabaseService : ICanvasDatabaseService
{
    /// <summary>
    /// GetCurrentMethod runs inside the static initializer, so its DeclaringType is this class, and
    /// log events are tagged with it.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);
    
    public Canvas CreateCanvas(ApplicationDbContext databaseContext, Canvas canvas)
    {
        // The tracked entity is returned after SaveChanges, so any values the store generates,
        // such as the key, are filled in for the caller.
        var resultEntity = databaseContext.Canvases.Add(canvas).Entity;
        databaseContext.SaveChanges();
        return resultEntity;
    }

    public int[] GetCanvasDeviceGroupIds(ApplicationDbContext databaseContext, int canvasId)
    {
        return databaseContext.CanvasDeviceGroups.Where(x => x.CanvasId == canvasId).Select(x => x.DeviceGroupId)
            .ToArray();
    }

    /// <summary>
    /// Grouping yields keys only for canvases that have rows, so a requested canvas with no device
    /// groups is absent from the dictionary rather than mapped to an empty array.
    /// </summary>
    public Dictionary<int, int[]> GetCanvasDeviceGroupIds(ApplicationDbContext databaseContext, int[] canvasIds)
    {
        return databaseContext.CanvasDeviceGroups.Where(x => canvasIds.AsEnumerable().Contains(x.CanvasId))
            .GroupBy(x => x.CanvasId)
            .ToDictionary(group => group.Key, group => group.Select(il => il.DeviceGroupId).ToArray());
    }

    public void AddCanvasDeviceGroups(ApplicationDbContext databaseContext, int canvasId, int[] deviceGroupIds)
    {
        // A null or empty list returns before anything is staged, so no SaveChanges round trip
        // happens.
        if (deviceGroupIds == null || !deviceGroupIds.Any())
        {
            return;
        }

        var newCanvasDeviceGroup = deviceGroupIds
            .Select(x => new CanvasDeviceGroup { CanvasId = canvasId, DeviceGroupId = x })
            .ToList();
        databaseContext.CanvasDeviceGroups.AddRange(newCanvasDeviceGroup);
        databaseContext.SaveChanges();
    }

    public void DeleteCanvasDeviceGroups(ApplicationDbContext databaseContext, int canvasId)
    {
        databaseContext.DeleteWhere<CanvasDeviceGroup>(c => c.CanvasId == canvasId);
        databaseContext.SaveChanges();
    }

    public void DeleteCanvasDeviceGroups(ApplicationDbContext databaseContext, int canvasId, int[] deviceGroupIds)
    {
        if (deviceGroupIds == null || !deviceGroupIds.Any())
        {
            return;
        }

        databaseContext.DeleteWhere<CanvasDeviceGroup>(x =>
            x.CanvasId == canvasId && deviceGroupIds.AsEnumerable().Contains(x.DeviceGroupId));
        databaseContext.SaveChanges();
    }

    public void UpdateCanvasDeviceGroups(ApplicationDbContext databaseContext, int canvasId, int[] desiredGroups)
    {
        // A null or empty desired list returns early and leaves the current links as they are; it
        // never clears them. Removing every link is done through DeleteCanvasDeviceGroups(context,
        // canvasId).
        if (desiredGroups == null || !desiredGroups.Any())
        {
            return;
        }

        var currentGroupList = GetCanvasDeviceGroupIds(databaseContext, canvasId);
        // The first part of the tuple is used as the ids to delete and the second as the ids to
        // add. Each of the two calls below saves on its own, so two separate SaveChanges calls
        // follow.
        var (groupsToDelete, groupsToAdd) = currentGroupList.CalculateTransition(desiredGroups);
        DeleteCanvasDeviceGroups(databaseContext, canvasId, groupsToDelete);
        AddCanvasDeviceGroups(databaseContext, canvasId, groupsToAdd);
    }

    /// <summary>
    /// Canvases are matched by UniqueId. A new canvas is added. An existing one with a
    /// CreatedByUserId is only logged and kept as the user left it. Any other existing one gets its
    /// description, device type, JSON, dates, name and model names overwritten, but not its
    /// Thumbnail. Nothing is saved until the loop finishes.
    /// </summary>
    public async Task AddUpdateCanvasesAsync(ApplicationDbContext databaseContext, IEnumerable<Canvas> canvasList, bool skipOverwritingHidden)
    {
        foreach (var canvas in canvasList)
        {
            var existingCanvas =
                databaseContext.Canvases.FirstOrDefault(x => x.UniqueId == canvas.UniqueId);
            if (existingCanvas == null)
            {
                databaseContext.Canvases.Add(canvas);
                Log.Debug("Canvas with unique id {CanvasUniqueId} added to db during MS startup", canvas.UniqueId);
            }
            else if (existingCanvas.CreatedByUserId != null)
            {
                Log.Information("Canvas unique id {UniqueId} is created by {CreatedByUserId} and cannot be updated during MS startup ", existingCanvas.UniqueId, existingCanvas.CreatedByUserId);
            }
            else
            {
                Log.Debug("Canvas with unique id {CanvasUniqueId} updated to db  during MS startup", canvas.UniqueId);
                existingCanvas.Description = canvas.Description;
                existingCanvas.DeviceTypeId = canvas.DeviceTypeId;
                existingCanvas.JsonBlob = canvas.JsonBlob;
                existingCanvas.ModifiedDate = canvas.ModifiedDate;
                existingCanvas.Name = canvas.Name;
                existingCanvas.ModelNames = canvas.ModelNames;
                // When skipOverwritingHidden is true, the Hidden flag already in the database is
                // kept.
                if (!skipOverwritingHidden)
                {
                    existingCanvas.Hidden = canvas.Hidden;
                }
            }
        }
        await databaseContext.SaveChangesAsync().ConfigureAwait(false);
    }
    public Canvas DeleteCanvas(ApplicationDbContext databaseContext, int canvasId)
    {
        // Find looks at the context's tracked entities before it queries the database. A missing
        // id is logged and raised as EntityNotFoundException with CanvasNotFound.
        var canvas = databaseContext.Canvases.Find(canvasId);
        if (canvas == null)
        {
            Log.Error("Invalid canvas Id specified");
            throw new EntityNotFoundException(ErrorCode.CanvasNotFound, "canvas", "Invalid canvas Id specified");
        }

        databaseContext.Canvases.Remove(canvas);
        databaseContext.SaveChanges();
        return canvas;
    }

    public async Task DeleteCanvasesByUniqueIdAsync(ApplicationDbContext databaseContext, IEnumerable<string> uniqueCanvasIdList)
    {
        foreach (var canvasId in uniqueCanvasIdList)
        {
            var canvas = await databaseContext.Canvases.FirstOrDefaultAsync(x => x.UniqueId == canvasId).ConfigureAwait(false);
            // A missing canvas and a user-created canvas are treated the same: the id is logged
            // and skipped, and the other ids are still processed.
            if (canvas == null || canvas.CreatedByUserId != null)
            {
                Log.Information("Canvas with unique ID {CanvasId} is not present in DB or created by user and cannot be deleted during MS startup", canvasId);
                continue;
            }
            Log.Information("Canvas with unique id {CanvasUniqueId} deleted during during MS startup", canvas.UniqueId);
            databaseContext.Canvases.Remove(canvas);
        }
        await databaseContext.SaveChangesAsync().ConfigureAwait(false);
    }

    public Canvas GetCanvasById(ApplicationDbContext databaseContext, int canvasId)
    {
        // Returns null for an unknown id, whereas DeleteCanvas and UpdateCanvas throw.
        return databaseContext.Canvases.Find(canvasId);
    }

    public async Task<Canvas> GetCanvasByUniqueIdAsync(ApplicationDbContext databaseContext, string uniqueId)
    {
        return await databaseContext.Canvases.FirstOrDefaultAsync(x => x.UniqueId == uniqueId).ConfigureAwait(false);
    }

    public async Task<IList<Canvas>> GetCanvasesUsingImageAsync(ApplicationDbContext databaseContext, string contentId)
    {
        // This is a plain substring test on the JSON text, so any canvas whose blob contains
        // contentId anywhere is returned. Rows with a null JsonBlob are excluded.
        return await databaseContext.Canvases.Where(c => c.JsonBlob != null && c.JsonBlob.Contains(contentId))
            .ToListAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Update canvas by Id
    /// </summary>
    /// <param name="databaseContext">Database context to use</param>
    /// <param name="canvasId">canvas id</param>
    /// <param name="input">canvas data</param>
    public (Canvas NewCanvas, Canvas OldCanvas) UpdateCanvas(
        ApplicationDbContext databaseContext,
        int canvasId,
        Canvas input)
    {
        var canvas = databaseContext.Canvases.Find(canvasId);
        if (canvas == null)
        {
            Log.Error("Invalid canvas Id specified");
            throw new EntityNotFoundException(ErrorCode.CanvasNotFound, "canvas", "Invalid canvas Id specified");
        }
        
        // The copy is taken before the tracked entity is changed in place, so OldCanvas keeps the
        // values from before the update.
        var oldCanvas = canvas.Clone();
        
        // Unlike the startup sync, this also copies Hidden and Thumbnail without condition.
        // UniqueId, CanvasType and CreatedByUserId are not changed.
        canvas.Name = input.Name;
        canvas.Description = input.Description;
        canvas.JsonBlob = input.JsonBlob;
        canvas.DeviceTypeId = input.DeviceTypeId;
       
        canvas.ModelNames = input.ModelNames;
        canvas.ModifiedDate = input.ModifiedDate;
        canvas.Hidden = input.Hidden;
        canvas.Thumbnail = input.Thumbnail;
        databaseContext.SaveChanges();
        return (canvas, oldCanvas);
    }
    public Canvas GetCanvasByDeviceTypeId(ApplicationDbContext databaseContext, int deviceTypeId)
    {
        // Without an ordering, the database decides which row comes first when several canvases
        // share a device type.
        return databaseContext.Canvases.FirstOrDefault(canvas => canvas.DeviceTypeId == deviceTypeId);
    }

    public PaginatedItems<Canvas> GetCanvasesVisualBoards(ApplicationDbContext databaseContext, ItemsQuery itemsQuery,
        int[] deviceTypeIds, string modelName, bool includeHidden)
    {
        // A null or empty deviceTypeIds applies no device-type filter. Boards without a
        // DeviceTypeId are dropped only when the filter applies. Hidden boards stay in only when
        // includeHidden is true.
        var allVisualBoards =
            databaseContext.Canvases.Where(x => x.CanvasType == CanvasType.VisualBoard)
                .ConditionalWhere(deviceTypeIds != null && deviceTypeIds.Any(),
                    x => x.DeviceTypeId != null && deviceTypeIds.AsEnumerable().Contains(x.DeviceTypeId.Value))
                .ConditionalWhere(!includeHidden, x => !x.Hidden);
        // When a model name is given, AsEnumerable loads the matching boards into memory, and
        // paging and sorting then run over that in-memory query. Example: for modelName "X2", a
        // board with ["X1"] is dropped, while boards with [] or ["X2"] are kept.
        var filterExpression = GetQueryExpression(itemsQuery.Query);
        // The model-name filter runs before paging, so pages and TotalCount reflect the full
        // matching set. Boards with a null or empty ModelNames list match every model.
        var visualBoards = string.IsNullOrWhiteSpace(modelName)
            ? allVisualBoards
            : allVisualBoards.AsEnumerable().Where(
                    x => x.ModelNames == null || x.ModelNames.Contains(modelName) || x.ModelNames.Count == 0)
                .AsQueryable();

        // A null filterExpression, which comes from an empty query, means no name filter is
        // applied before skip, take and sorting.
        return visualBoards.Paginate(itemsQuery.Skip, itemsQuery.Take, filterExpression,
            itemsQuery.SortProperty, itemsQuery.SortAsc);
    }

    public PaginatedItems<Canvas> GetCanvasesDashboards(ApplicationDbContext databaseContext, ItemsQuery itemsQuery,
        bool includeHidden)
    {
        var allDashboards =
            databaseContext.Canvases.Where(x => x.CanvasType == CanvasType.Dashboard)
                .ConditionalWhere(!includeHidden, x => !x.Hidden);
        var filterExpression = GetQueryExpression(itemsQuery.Query);
        return allDashboards.Paginate(itemsQuery.Skip, itemsQuery.Take, filterExpression, itemsQuery.SortProperty,
            itemsQuery.SortAsc);
    }

    public async Task<IEnumerable<string>> GetAllCanvasUniqueIdsAsync(ApplicationDbContext databaseContext,
        CanvasUserEnum canvasUserEnum)
    {
        // Any value other than All or SystemDefined returns the ids of user-created canvases, that
        // is, those with a non-null CreatedByUserId.
        if (canvasUserEnum == CanvasUserEnum.All)
        {
            return await databaseContext.Canvases.Select(x => x.UniqueId).ToListAsync().ConfigureAwait(false);
        }

        if (canvasUserEnum == CanvasUserEnum.SystemDefined)
        {
            return await databaseContext.Canvases.Where(x => x.CreatedByUserId == null).Select(x => x.UniqueId)
                .ToListAsync().ConfigureAwait(false);
        }

        return await databaseContext.Canvases.Where(x => x.CreatedByUserId != null).Select(x => x.UniqueId)
            .ToListAsync().ConfigureAwait(false);
    }

    #region Private Methods
    private Expression<Func<Canvas, bool>> GetQueryExpression(string query)
    {
        // Matching ignores case. For example, the query "Main" matches the name "main board". A
        // query made only of spaces is not empty, so it still builds a filter that looks for those
        // spaces.
        return !string.IsNullOrEmpty(query) ? canvas => canvas.Name.ToLower().Contains(query.ToLower()) : null;
    }

    #endregion
}
