using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities.Canvas;

namespace Dratavo.IoT.ManagementServer.Services.Database
{
    /// <summary>
    /// Defines the contract for services that manage the creation, retrieval, deletion and update of canvas devices in the database.
    /// </summary>
    public interface ICanvasDatabaseService
    {
        /// <summary>
        /// Creates the canvas in the database.
        /// </summary>
        /// <param name="databaseContext">The database context.</param>
        /// <param name="canvas">The canvas to create.</param>
        Canvas CreateCanvas(ApplicationDbContext databaseContext, Canvas canvas);

        /// <summary>
        /// Deletes the canvas in the database.
        /// </summary>
        /// <param name="databaseContext">The database context.</param>
        /// <param name="canvasId">The id of the canvas to delete.</param>
        Canvas DeleteCanvas(ApplicationDbContext databaseContext, int canvasId);

        /// <summary>
        /// Gets the canvas in the database by id.
        /// </summary>
        /// <param name="databaseContext">The context of the database.</param>
        /// <param name="canvasId">The canvas id to get.</param>
        Canvas GetCanvasById(ApplicationDbContext databaseContext, int canvasId);

        /// <summary>
        /// Updates the canvas.
        /// </summary>
        /// <param name="databaseContext">The database context.</param>
        /// <param name="canvasId">The id of the canvas to update.</param>
        /// <param name="canvas">The updated canvas.</param>
        (Canvas old, Canvas updated) UpdateCanvas(ApplicationDbContext databaseContext, int canvasId, Canvas canvas);

        /// <summary>
        /// Gets the canvas by device type id.
        /// </summary>
        /// <param name="databaseContext">The database context.</param>
        /// <param name="deviceTypeId">The device type id of the canvas to get.</param>
        Canvas GetCanvasByDeviceTypeId(ApplicationDbContext databaseContext, int deviceTypeId);

        /// <summary>
        /// Gets paginated canvases visual boards as per ItemsQuery
        /// </summary>
        /// <param name="databaseContext">Database Context.</param>
        /// <param name="itemsQuery">Items Query.</param>
        /// <param name="deviceTypeIds">An array of deviceTypeIds (used to select a canvas)</param>
        /// <param name="modelName">A device's modelName (used to select a canvas)</param>
        /// <param name="includeHidden">Whether the hidden canvases should also be returned.</param>
        PaginatedItems<Canvas> GetCanvasesVisualBoards(
            ApplicationDbContext databaseContext, ItemsQuery itemsQuery, int[] deviceTypeIds,
            string modelName, bool includeHidden);

        /// <summary>
        /// Gets paginated canvases as per ItemsQuery
        /// </summary>
        /// <param name="databaseContext">The database context.</param>
        /// <param name="itemsQuery">Items Query.</param>
        /// <param name="includeHidden">Whether the hidden canvases should also be returned.</param>
        PaginatedItems<Canvas> GetCanvasesDashboards(ApplicationDbContext databaseContext, ItemsQuery itemsQuery, bool includeHidden);


        /// <summary>
        /// Gets null or an array of all <see cref="Canvas"/> unique ids based on the usage of the canvas.
        /// Note:
        /// When <see cref="CanvasUserEnum.Agent"/> or empty its equal to <see cref="Canvas"/> with DeviceTypeId.
        /// When <see cref="CanvasUserEnum.User"/> its equal to <see cref="Canvas"/> with DashboardName.
        /// </summary>
        /// <param name="databaseContext">The database context.</param>
        /// <param name="canvasUserEnum">Determine if its intended to filter the canvases used by User, Agent or both.</param>
        Task<IEnumerable<string>> GetAllCanvasUniqueIdsAsync(ApplicationDbContext databaseContext, CanvasUserEnum canvasUserEnum);

        /// <summary>
        /// Add or update <see cref="Canvas"/> by provided canvas unique ID.
        /// </summary>
        /// <param name="databaseContext">Instance of the application database context.</param>
        /// <param name="canvasList">List of canvases to be added to the database.</param>
        /// <param name="skipOverwritingHidden">Do not overwrite canvases that have <see cref="Canvas.IsHidden"/> true.</param>
        Task AddUpdateCanvasesAsync(ApplicationDbContext databaseContext, IEnumerable<Canvas> canvasList, bool skipOverwritingHidden);

        /// <summary>
        /// Remove <see cref="Canvas"/> from the database.
        /// </summary>
        /// <param name="databaseContext">Instance of the application database context.</param>
        /// <param name="uniqueCanvasIdList">List of canvases unique id to be deleted from the database.</param>
        Task DeleteCanvasesByUniqueIdAsync(ApplicationDbContext databaseContext, IEnumerable<string> uniqueCanvasIdList);

        /// <summary>
        /// Return the one <see cref="Canvas"/> by provided unique ID.
        /// </summary>
        /// <param name="databaseContext">Instance of the application database context.</param>
        /// <param name="uniqueId">The unique ID of the <see cref="Canvas"/>.</param>
        Task<Canvas> GetCanvasByUniqueIdAsync(ApplicationDbContext databaseContext, string uniqueId);

        /// <summary>
        /// Return all <see cref="Canvas"/> that has image with provided contentId .
        /// </summary>
        /// <param name="databaseContext">Instance of the application database context.</param>
        /// <param name="contentId">The image content unique Id.</param>
        public Task<IList<Canvas>> GetCanvasesUsingImageAsync(
            ApplicationDbContext databaseContext, string contentId);

        /// <summary>
        /// Gets all the canvas device groups linked with the canvas
        /// </summary>
        /// <param name="databaseContext">Instance of the database context.</param>
        /// <param name="canvasId">Id of the canvas.</param>
        /// <returns>Device Group Ids</returns>
        public int[] GetCanvasDeviceGroupIds(ApplicationDbContext databaseContext, int canvasId);

        /// <summary>
        /// Gets all device group Ids linked with each canvas.
        /// </summary>
        /// <param name="databaseContext">Instance of the database context.</param>
        /// <param name="canvasIds">Ids of the canvas.</param>
        /// <returns>Dictionary of Device Group Ids</returns>
        Dictionary<int, int[]> GetCanvasDeviceGroupIds(ApplicationDbContext databaseContext, int[] canvasIds);

        /// <summary>
        /// Adds all device group links with the canvas
        /// </summary>
        /// <param name="databaseContext">Instance of the database context.</param>
        /// <param name="canvasId">Id of the canvas.</param>
        /// <param name="deviceGroupIds">Ids of device groups</param>
        public void AddCanvasDeviceGroups(ApplicationDbContext databaseContext, int canvasId, int[] deviceGroupIds);

        /// <summary>
        /// Deletes all device group links for provided canvas id
        /// </summary>
        /// <param name="databaseContext">Instance of the database context.</param>
        /// <param name="canvasId">Id of the canvas.</param>
        public void DeleteCanvasDeviceGroups(ApplicationDbContext databaseContext, int canvasId);

         /// <summary>
         /// Deletes one or more device group link(s) for provided canvas id.
         /// </summary>
         /// <param name="databaseContext">Instance of the database context.</param>
         /// <param name="canvasId">Id of the canvas.</param>
         /// <param name="deviceGroupIds">Ids of device group(s) to delete.</param>
         public void DeleteCanvasDeviceGroups(ApplicationDbContext databaseContext, int canvasId, int[] deviceGroupIds);

         /// <summary>
         /// Updates all device group links
         /// </summary>
         /// <param name="databaseContext">Instance of the database context.</param>
         /// <param name="canvasId">Id of the canvas.</param>
         /// <param name="desiredGroups">desiredGroups of device group link .</param>
         public void UpdateCanvasDeviceGroups(ApplicationDbContext databaseContext, int canvasId, int[] desiredGroups);
    }
}
