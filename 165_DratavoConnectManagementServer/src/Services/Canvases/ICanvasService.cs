/*
 * Contract for storing and retrieving canvases. Nearly every member takes the caller's
 * ApplicationDbContext. Create, update, delete and the lookups by id run synchronously, while
 * loading from files, reading predefined canvases, importing from a stream and finding canvases by
 * image are asynchronous. Visual board canvases and dashboard canvases are listed through separate
 * paged queries that share the same CanvasItemsQuery.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Canvas;

namespace Dratavo.Connect.ManagementServer.Services.Canvases
{
    /// <summary>
    /// Define service contract for <see cref="ICanvasService"/>.
    /// </summary>
    public interface ICanvasService
    {
        /// <summary>
        /// Delete and GetCanvasById take a CanvasType along with the id.
        /// </summary>
        void DeleteCanvas(ApplicationDbContext databaseContext, int canvasId, CanvasType canvasType);

        CanvasView UpdateCanvas(ApplicationDbContext databaseContext, int canvasId, CanvasView canvasView);

        CanvasView CreateCanvas(ApplicationDbContext databaseContext, CanvasView canvasView, int userId);

        CanvasView GetCanvasById(ApplicationDbContext databaseContext, int canvasId, CanvasType canvasType);

        CanvasView GetCanvasByDeviceTypeId(ApplicationDbContext databaseContext, int deviceTypeId);

        PaginatedItems<CanvasView> GetVisualBoardCanvases(ApplicationDbContext databaseContext, CanvasItemsQuery query);

        PaginatedItems<CanvasView> GetDashboardCanvases(ApplicationDbContext databaseContext, CanvasItemsQuery query);

        /// <summary>
        /// Loads canvases from a base directory into the database and reports the outcome as a
        /// bool; GetPredefinedCanvasObjectFileAsync takes a directory path too but no database
        /// context.
        /// </summary>
        Task<bool> LoadCanvasesFromFileToDbAsync(ApplicationDbContext dbContext, string canvasBaseDirPath);

        Task<List<PreDefinedCanvasView>> GetPredefinedCanvasObjectFileAsync(string canvasBaseDirPath);

        /// <summary>
        /// Imports from a stream together with a CanvasView and the user id and returns the
        /// resulting CanvasView.
        /// </summary>
        Task<CanvasView> ImportCanvasFromFile(ApplicationDbContext databaseContext, Stream stream, CanvasView canvasView, int userId);

        /// <summary>
        /// Finds the canvases that use an image, identified by its string content id.
        /// </summary>
        Task<IList<CanvasView>> GetCanvasesUsingImageAsync(ApplicationDbContext databaseContext, string contentId);
    }
}
