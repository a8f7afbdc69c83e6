using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Canvas = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities.Canvas;

namespace Dratavo.Connect.ManagementServer.Services.Database;

/// <summary>
/// Service for managing <see cref="Canvas"/> entities in the database.
/// </summary>
public interface ICanvasDatabaseService
{
    /// <summary>
    /// Creates a new <see cref="Canvas"/> in the database.
    /// Throws if there is a duplicate query view.
    /// </summary>
    Canvas CreateCanvas(ApplicationDbContext databaseContext, Canvas canvas);

    /// <summary>
    /// Deletes a <see cref="Canvas"/> from the database.
    /// Throws if the virtual board or query view are not found.
    /// </summary>
    Canvas DeleteCanvas(ApplicationDbContext databaseContext, int canvasId);

    /// <summary>
    /// Gets a unique <see cref="Canvas"/> object from the database for the given virtual board id.
    /// If virtual board is not found, returns null.
    /// </summary>
    Canvas GetCanvasById(ApplicationDbContext databaseContext, int canvasId);

    /// <summary>
    /// Updates an existing <see cref="Canvas"/> in the database.
    /// Throws if the virtual board or query view are not found.
    /// </summary>
    (Canvas NewCanvas, Canvas OldCanvas) UpdateCanvas(ApplicationDbContext databaseContext, int canvasId, Canvas canvas);
    
    /// <summary>
    /// Gets a unique <see cref="Canvas"/> object from the database for the given device type.
    /// If canvas is not found, returns null.
    /// </summary>
    Canvas GetCanvasByDeviceTypeId(ApplicationDbContext databaseContext, int deviceTypeId);

    /// <summary>
    /// Gets a paginated list of all <see cref="Canvas"/> objects in the database.
    /// Returns an empty list if no boards are found.
    /// </summary>
    PaginatedItems<Canvas> GetCanvasesVisualBoards(ApplicationDbContext databaseContext, ItemsQuery itemsQuery, int[] deviceTypeIds, string? modelName, bool includeHidden);

    /// <summary>
    /// Returns a list of all Canvas IDs for a given canvas type.
    /// Filters based on whether it should only return 'ManagementServerOwned' canvases
    /// or all canvases regardless of ownership.
    /// </summary>
    Task<IEnumerable<string>> GetAllCanvasUniqueIdsAsync(ApplicationDbContext databaseContext, WebEntities.Canvas.CanvasUserEnum canvasUserEnum);

    /// <summary>
    /// Adds or updates the given list of canvases in the database.
    /// </summary>
    Task AddUpdateCanvasesAsync(ApplicationDbContext databaseContext, IEnumerable<Canvas> canvasList, bool skipOverwritingHidden);

    /// <summary>
    /// Deletes the given list of canvases in the database.
    /// </summary>
    Task DeleteCanvasesByUniqueIdAsync(ApplicationDbContext databaseContext, IEnumerable<string> uniqueCanvasIdList);

    /// <summary>
    /// Looks the canvas up by its unique string id rather than its numeric id.
    /// </summary>
    Task<Canvas> GetCanvasByUniqueIdAsync(ApplicationDbContext databaseContext, string uniqueId);

    /// <summary>
    /// Finds the canvases that use the image with the given content id.
    /// </summary>
    Task<IList<Canvas>> GetCanvasesUsingImageAsync(ApplicationDbContext databaseContext, string contentId);
    
    /// <summary>
    /// Returns the device group ids linked to one canvas.
    /// </summary>
    int[] GetCanvasDeviceGroupIds(ApplicationDbContext databaseContext, int canvasId);
    
    /// <summary>
    /// Batch form of the lookup above, keyed by canvas id.
    /// </summary>
    Dictionary<int, int[]> GetCanvasDeviceGroupIds(ApplicationDbContext databaseContext, int[] canvasIds);
    
    /// <summary>
    /// Links the given device groups to the canvas.
    /// </summary>
    void AddCanvasDeviceGroups(ApplicationDbContext databaseContext, int canvasId, int[] deviceGroupIds);

    /// <summary>
    /// Removes all device group links of the canvas.
    /// </summary>
    void DeleteCanvasDeviceGroups(ApplicationDbContext databaseContext, int canvasId);
    
    /// <summary>
    /// Removes only the listed device group links.
    /// </summary>
    void DeleteCanvasDeviceGroups(ApplicationDbContext databaseContext, int canvasId, int[] deviceGroupIds);

    /// <summary>
    /// Brings the canvas's links into line with desiredGroups.
    /// </summary>
    void UpdateCanvasDeviceGroups(ApplicationDbContext databaseContext, int canvasId, int[] desiredGroups);
    
    /// <summary>
    /// Dashboard counterpart of the visual board listing; hidden canvases are returned only when
    /// includeHidden is set.
    /// </summary>
    PaginatedItems<Canvas> GetCanvasesDashboards(ApplicationDbContext databaseContext, ItemsQuery itemsQuery, bool includeHidden);
}
