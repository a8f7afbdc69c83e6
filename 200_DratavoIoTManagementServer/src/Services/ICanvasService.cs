/*
 * Declares canvas create, read, update and delete over a caller-supplied ApplicationDbContext,
 * paged listing of visual board and dashboard canvases, and loading or importing canvases from
 * files and streams. Most methods are synchronous; file loading, predefined canvas reading, import
 * and image lookups return tasks.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Canvas;
using Dratavo.IoT.ManagementServer.WebEntities.Canvas.ExportImport;

namespace Dratavo.IoT.ManagementServer.Services;

public interface ICanvasService
{
    /// <summary>
    /// Delete and get by id take a CanvasType besides the id, while UpdateCanvas takes only the id
    /// and view.
    /// </summary>
    void DeleteCanvas(ApplicationDbContext databaseContext, int canvasId, CanvasType canvasType);

    CanvasView UpdateCanvas(ApplicationDbContext databaseContext, int canvasId, CanvasView canvasView);

    CanvasView CreateCanvas(ApplicationDbContext databaseContext, CanvasView canvasView, int userId);

    CanvasView GetCanvasById(ApplicationDbContext databaseContext, int canvasId, CanvasType canvasType);

    CanvasView GetCanvasByDeviceTypeId(ApplicationDbContext databaseContext, int deviceTypeId);

    PaginatedItems<CanvasView> GetVisualBoardCanvases(ApplicationDbContext databaseContext, CanvasItemsQuery query);

    PaginatedItems<CanvasView> GetDashboardCanvases(ApplicationDbContext databaseContext, CanvasItemsQuery query);

    /// <summary>
    /// Returns a bool and takes a base directory path, as GetPredefinedCanvasObjectFileAsync also
    /// does.
    /// </summary>
    Task<bool> LoadCanvasesFromFileToDbAsync(ApplicationDbContext dbContext, string canvasBaseDirPath);

    Task<List<PreDefinedCanvasView>> GetPredefinedCanvasObjectFileAsync(string canvasBaseDirPath);

    /// <summary>
    /// Returns a Task although its name lacks the Async suffix; the canvas content is read from a
    /// Stream.
    /// </summary>
    Task<CanvasView> ImportCanvasFromFile(ApplicationDbContext databaseContext, Stream stream, CanvasView canvasView, int userId);
    Task<IList<CanvasView>> GetCanvasesUsingImageAsync(ApplicationDbContext databaseContext, string contentId);
}
