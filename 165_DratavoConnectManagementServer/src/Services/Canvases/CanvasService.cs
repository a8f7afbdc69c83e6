/*
 * Manages canvases (visual boards and dashboards) on top of a canvas database service. It
 * validates users, device types and device groups before anything is written, then records each
 * change in the audit log. Create and update both run the visual-board and dashboard validators;
 * each validator does work only for its own canvas type and hands back the device type name or the
 * distinct device-group ids that later calls need. A second path syncs system-defined canvases
 * from JSON files in a directory. It deletes stored ones whose unique id no longer appears in a
 * file, then adds or updates the rest.
 */
using System.Text.Json;
using Serilog;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Profiles;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Canvas;

namespace Dratavo.Connect.ManagementServer.Services.Canvases
{
    public class CanvasService : ICanvasService
    {
        /// <summary>
        /// Tags every log event from this class with the CanvasService type as its source context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType); // NSONAR

        public CanvasService(ICanvasDatabaseService canvasDatabaseService, IDeviceGroupService deviceGroupService, IDeviceTypesInMemoryService deviceTypesInMemoryService, ISecurityDatabaseService securityDatabaseService, IAuditLoggingService auditLoggingService, IProfileAndStateParserService profileAndStateParserService)
        {
            CanvasDatabaseService = canvasDatabaseService;
            DeviceGroupService = deviceGroupService;
            DeviceTypesInMemoryService = deviceTypesInMemoryService;
            SecurityDatabaseService = securityDatabaseService;
            AuditLoggingService = auditLoggingService;
            ProfileAndStateParserService = profileAndStateParserService;
        }

        private ICanvasDatabaseService CanvasDatabaseService { get; }

        private IDeviceGroupService DeviceGroupService { get; }

        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }

        private ISecurityDatabaseService SecurityDatabaseService { get; }

        private IAuditLoggingService AuditLoggingService { get; }

        /// <summary>
        /// Used in the shown code only by GetVisualBoardCanvases, to parse the model name filter.
        /// </summary>
        public IProfileAndStateParserService ProfileAndStateParserService { get; set; }

        /// <summary>
        /// The user is checked before the canvas view is validated, so an unknown user fails first
        /// even when the view is also invalid. Device-group links are written after CreateCanvas
        /// because they need the id that persisting the canvas returns. The audit call passes false
        /// here, where ImportCanvasFromFile passes true.
        /// </summary>
        public CanvasView CreateCanvas(ApplicationDbContext databaseContext, CanvasView canvasView, int userId)
        {
            if (SecurityDatabaseService.GetUserById(databaseContext, userId) is null)
            {
                Log.Error("Invalid user Id specified");
                throw new InvalidArgumentException(ErrorCode.CanvasInvalidUser, "createdByUserId", "Invalid user specified");
            }

            ValidateCanvasVisualBoard(canvasView, out var deviceTypeName);
            ValidateCanvasDashboard(databaseContext, canvasView, out var deviceGroupIds);

            canvasView.CreatedByUserId = userId;
            canvasView.CreatedDate = DateTimeOffset.UtcNow;
            canvasView.ModifiedDate = DateTimeOffset.UtcNow;
            canvasView.UniqueId = Guid.NewGuid().ToString();
            canvasView.Hidden = canvasView.Hidden;

            var canvas = CanvasDatabaseService.CreateCanvas(databaseContext, ToCanvas(canvasView));

            CanvasDatabaseService.AddCanvasDeviceGroups(databaseContext, canvas.Id, deviceGroupIds);
            AuditLoggingService.CanvasCreated(canvas.Id, canvas, deviceTypeName, false);

            return new CanvasView(canvas, deviceGroupIds);
        }

        /// <summary>
        /// The canvas must exist and match canvasType, otherwise EntityNotFoundException is thrown
        /// before anything is deleted. Device-group links are removed before the canvas row. The
        /// device type name is looked up from the returned entity; the null-conditional leaves it
        /// null when the type is not found, for example for a dashboard.
        /// </summary>
        public void DeleteCanvas(ApplicationDbContext databaseContext, int canvasId, CanvasType canvasType)
        {
            ValidateCanvasExists(databaseContext, canvasId, canvasType: canvasType);

            CanvasDatabaseService.DeleteCanvasDeviceGroups(databaseContext, canvasId);
            var deletedCanvas = CanvasDatabaseService.DeleteCanvas(databaseContext, canvasId);
            var deviceTypeName = DeviceTypesInMemoryService.FindById(deletedCanvas.DeviceTypeId)?.Name;

            AuditLoggingService.CanvasDeleted(canvasId, deletedCanvas, deviceTypeName);
        }

        /// <summary>
        /// The stored canvas must already have the type given in the view; a mismatch is reported
        /// as not found, so an update cannot change a canvas's type. Device-group ids are replaced
        /// with the validated, de-duplicated set, which is empty for non-dashboards. Both the new
        /// and current canvas returned by the database update go to the audit entry.
        /// </summary>
        public CanvasView UpdateCanvas(ApplicationDbContext databaseContext, int canvasId, CanvasView canvasView)
        {
            ValidateCanvasExists(databaseContext, canvasId, canvasType: canvasView.CanvasType);
            ValidateCanvasVisualBoard(canvasView, out var deviceTypeName);
            ValidateCanvasDashboard(databaseContext, canvasView, out var deviceGroupIds);

            canvasView.ModifiedDate = DateTimeOffset.UtcNow;

            var (newCanvas, currentCanvas) = CanvasDatabaseService.UpdateCanvas(databaseContext, canvasId, ToCanvas(canvasView));
            CanvasDatabaseService.UpdateCanvasDeviceGroups(databaseContext, canvasId, deviceGroupIds);

            AuditLoggingService.CanvasUpdated(canvasId, newCanvas, currentCanvas, deviceTypeName);

            return new CanvasView(newCanvas, deviceGroupIds);
        }

        /// <summary>
        /// Only dashboards carry device-group links; any other type gets an empty array without a
        /// second query.
        /// </summary>
        public CanvasView GetCanvasById(ApplicationDbContext databaseContext, int canvasId, CanvasType canvasType)
        {
            var canvas = ValidateCanvasExists(databaseContext, canvasId, canvasType: canvasType);
            var deviceGroupIds = canvasType == CanvasType.Dashboard ? CanvasDatabaseService.GetCanvasDeviceGroupIds(databaseContext, canvasId) : Array.Empty<int>();

            return new CanvasView(canvas, deviceGroupIds);
        }

        /// <summary>
        /// An unknown device type is an error, while a known type with no canvas returns null
        /// rather than throwing.
        /// </summary>
        public CanvasView? GetCanvasByDeviceTypeId(ApplicationDbContext databaseContext, int deviceTypeId)
        {
            if (DeviceTypesInMemoryService.FindById(deviceTypeId, false) is null)
            {
                Log.Error("Invalid device type id");
                throw new EntityNotFoundException(ErrorCode.NotFoundDeviceType, "deviceTypeId", "Invalid device type id");
            }

            var canvas = CanvasDatabaseService.GetCanvasByDeviceTypeId(databaseContext, deviceTypeId);
            if (canvas is null)
            {
                Log.Debug("No canvas found with that device type id");
                return null;
            }

            return new CanvasView(canvas);
        }

        /// <summary>
        /// The device type filter is expanded to a list of ids that may include its ancestors, and
        /// the model name is parsed before the query. The paged entities are mapped to views, and
        /// the total count is carried over unchanged.
        /// </summary>
        public PaginatedItems<CanvasView> GetVisualBoardCanvases(ApplicationDbContext databaseContext, CanvasItemsQuery query)
        {
            var deviceTypeIds = RetrieveDeviceTypeIds(query.DeviceTypeId, query.IncludeAncestors);
            var modelName = ProfileAndStateParserService.ParseModelName(query.ModelName);

            var paginatedCanvasItems = CanvasDatabaseService.GetCanvasesVisualBoards(databaseContext, query, deviceTypeIds, modelName, query.IncludeHidden);
            var canvasViews = paginatedCanvasItems.Items.Select(x => new CanvasView(x)).ToList();
            return new PaginatedItems<CanvasView>
            {
                Items = canvasViews,
                TotalCount = paginatedCanvasItems.TotalCount
            };
        }

        /// <summary>
        /// Device-group ids for the whole page are fetched in one call keyed by canvas id rather
        /// than once per canvas.
        /// </summary>
        public PaginatedItems<CanvasView> GetDashboardCanvases(ApplicationDbContext databaseContext, CanvasItemsQuery query)
        {
            var paginatedCanvasItems = CanvasDatabaseService.GetCanvasesDashboards(databaseContext, query, query.IncludeHidden);
            var canvasIds = paginatedCanvasItems.Items.Select(x => x.Id).ToArray();
            var canvasDeviceGroups = CanvasDatabaseService.GetCanvasDeviceGroupIds(databaseContext, canvasIds);
            var canvasViews = MapToViewsPopulateDeviceGroups(paginatedCanvasItems.Items, canvasDeviceGroups);
            return new PaginatedItems<CanvasView>
            {
                Items = canvasViews,
                TotalCount = paginatedCanvasItems.TotalCount
            };
        }

        /// <summary>
        /// Returns an empty array when no id is given or the id is not a known device type.
        /// Otherwise it returns the id alone, or the id first followed by its parents. For example,
        /// for 7 with parents 3 and 1 it returns [7, 3, 1].
        /// </summary>
        private int[] RetrieveDeviceTypeIds(int? deviceTypeId, bool includeAncestors)
        {
            if (!deviceTypeId.HasValue)
            {
                return Array.Empty<int>();
            }

            if (DeviceTypesInMemoryService.FindById(deviceTypeId.Value, false) is null)
            {
                return Array.Empty<int>();
            }

            if (!includeAncestors)
            {
                return [deviceTypeId.Value];
            }

            return DeviceTypesInMemoryService.GetParentTypeIds(deviceTypeId.Value).Prepend(deviceTypeId.Value).ToArray();
        }

        /// <summary>
        /// A canvas with no entry in the dictionary keeps the DeviceGroupIds that the CanvasView
        /// constructor gave it.
        /// </summary>
        private List<CanvasView> MapToViewsPopulateDeviceGroups(IEnumerable<Canvas> canvases, Dictionary<int, int[]> canvasDeviceGroups)
        {
            return canvases.Select(x =>
            {
                var canvasView = new CanvasView(x);
                if (canvasDeviceGroups.TryGetValue(canvasView.Id, out var deviceGroupIds))
                {
                    canvasView.DeviceGroupIds = deviceGroupIds;
                }

                return canvasView;
            }).ToList();
        }

        /// <summary>
        /// A null list means a canvas file could not be read, so this returns false without
        /// touching the database. Except is a set difference: with stored ids A, B, C and file ids
        /// A, C, D, only B is deleted. A, C and D are then passed on to be added or updated.
        /// </summary>
        public async Task<bool> LoadCanvasesFromFileToDbAsync(ApplicationDbContext dbContext, string canvasBaseDirPath)
        {
            var predefinedCanvasList = await GetPredefinedCanvasObjectFileAsync(canvasBaseDirPath).ConfigureAwait(false);
            if (predefinedCanvasList == null)
            {
                Log.Error("Could not load the canvas json files from {CanvasBaseDirPath}. Cannot continue with pre-defined canvas installation", canvasBaseDirPath);
                return false;
            }

            var dbCanvasIds = await CanvasDatabaseService.GetAllCanvasUniqueIdsAsync(dbContext, CanvasUserEnum.SystemDefined).ConfigureAwait(false);
            var predefinedCanvasIds = predefinedCanvasList.Select(x => x.UniqueId);
            var canvasIdsToBeDeleted = dbCanvasIds.Except(predefinedCanvasIds);
            await CanvasDatabaseService.DeleteCanvasesByUniqueIdAsync(dbContext, canvasIdsToBeDeleted).ConfigureAwait(false);

            var canvasesToBeCreatedOrUpdated = CreateCanvasFromPredefinedCanvases(predefinedCanvasList);
            await CanvasDatabaseService.AddUpdateCanvasesAsync(dbContext, canvasesToBeCreatedOrUpdated, true).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// A missing directory yields an empty list, not null, so the caller carries on rather than
        /// reporting failure.
        /// </summary>
        public async Task<List<PreDefinedCanvasView>?> GetPredefinedCanvasObjectFileAsync(string canvasBaseDirPath)
        {
            var emptyPreDefinedCanvasList = new List<PreDefinedCanvasView>();
            if (!Directory.Exists(canvasBaseDirPath))
            {
                Log.Warning("Pre-defined canvas directory {CanvasBaseDirPath} not found", canvasBaseDirPath);
                return emptyPreDefinedCanvasList;
            }

            var canvasList = await SerializeCanvasFromJsonStringAsync(canvasBaseDirPath).ConfigureAwait(false);
            return canvasList;
        }

        /// <summary>
        /// Only the visual-board check runs here; no dashboard device groups are validated or
        /// linked. A deserialization exception is logged and swallowed, so it ends in the same
        /// CanvasInvalidJsonBlob error as a null result. The stored JsonBlob is the parsed template
        /// re-serialized with the default options, not the uploaded bytes. Imported canvases are
        /// always stored hidden.
        /// </summary>
        public async Task<CanvasView> ImportCanvasFromFile(ApplicationDbContext databaseContext, Stream stream, CanvasView canvasView, int userId)
        {
            ValidateCanvasVisualBoard(canvasView, out var deviceTypeName);
            CanvasJsonTemplateView? canvasJsonBlob = null;
            try
            {
                canvasJsonBlob = await JsonSerializer.DeserializeAsync<CanvasJsonTemplateView>(stream).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception trying to deserialize the canvas json blob imported");
            }

            if (canvasJsonBlob is null)
            {
                throw new InvalidArgumentException(ErrorCode.CanvasInvalidJsonBlob, "canvasJsonBlob");
            }

            if (SecurityDatabaseService.GetUserById(databaseContext, userId) is null)
            {
                Log.Error("Invalid user Id specified");
                throw new InvalidArgumentException(ErrorCode.CanvasInvalidUser, "createdByUserId", "Invalid user specified");
            }

            canvasView.CreatedByUserId = userId;
            canvasView.CreatedDate = DateTimeOffset.UtcNow;
            canvasView.ModifiedDate = DateTimeOffset.UtcNow;
            canvasView.UniqueId = Guid.NewGuid().ToString();
            canvasView.Hidden = true;
            canvasView.JsonBlob = JsonSerializer.Serialize(canvasJsonBlob, JsonSerializerUtilities.DefaultOptions);

            var canvas = CanvasDatabaseService.CreateCanvas(databaseContext, ToCanvas(canvasView));

            AuditLoggingService.CanvasCreated(canvas.Id, canvas, deviceTypeName, true);
            return new CanvasView(canvas);
        }

        /// <summary>
        /// The content id must parse as a Guid, otherwise InvalidArgumentException is thrown before
        /// any query.
        /// </summary>
        public async Task<IList<CanvasView>> GetCanvasesUsingImageAsync(ApplicationDbContext databaseContext, string contentId)
        {
            if (!Guid.TryParse(contentId, out _))
            {
                throw new InvalidArgumentException(ErrorCode.CanvasInvalidContentId, nameof(contentId));
            }

            var canvases = await CanvasDatabaseService.GetCanvasesUsingImageAsync(databaseContext, contentId).ConfigureAwait(false);

            return canvases.Select(x => new CanvasView(x)).ToList();
        }

        /// <summary>
        /// A file missing its name or unique id, or naming an unknown internal device type id, is
        /// logged and skipped. Any exception while opening or parsing a file makes the whole method
        /// return null, dropping canvases already collected.
        /// </summary>
        private async Task<List<PreDefinedCanvasView>?> SerializeCanvasFromJsonStringAsync(string canvasBaseDirPath)
        {
            var predefinedCanvasList = new List<PreDefinedCanvasView>();

            foreach (var filePath in Directory.GetFiles(canvasBaseDirPath))
            {
                try
                {
                    await using var fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read);
                    var preDefinedCanvasView = await JsonSerializer.DeserializeAsync<PreDefinedCanvasView>(fileStream, JsonSerializerUtilities.DefaultOptions).ConfigureAwait(false);

                    if (string.IsNullOrWhiteSpace(preDefinedCanvasView.Name))
                    {
                        Log.Error("Canvas name is null");
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(preDefinedCanvasView.UniqueId))
                    {
                        Log.Error("Canvas uniqueId is null");
                        continue;
                    }

                    var deviceType = DeviceTypesInMemoryService.FindByInternalId(preDefinedCanvasView.DeviceTypeInternalId);
                    if (deviceType is null)
                    {
                        Log.Error("Invalid device type Id specified {id}", preDefinedCanvasView.DeviceTypeInternalId);
                        continue;
                    }

                    // Maps the file's internal device type id to the runtime id that the Canvas
                    // entity stores.
                    preDefinedCanvasView.DeviceTypeId = deviceType.Id;
                    predefinedCanvasList.Add(preDefinedCanvasView);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Exception in trying to read the canvas definition from the file {FilePath} and deserializing it with exception", filePath);
                    return null;
                }
            }

            return predefinedCanvasList;
        }

        /// <summary>
        /// Each predefined canvas becomes an entity with both dates set to now and Hidden false.
        /// Its structured JsonBlob is serialized to a string with the default options.
        /// </summary>
        private List<Canvas> CreateCanvasFromPredefinedCanvases(List<PreDefinedCanvasView> preDefinedCanvasList)
        {
            var canvasList = new List<Canvas>();
            foreach (var predefinedCanvas in preDefinedCanvasList)
            {
                var canvas = new Canvas
                {
                    Description = predefinedCanvas.Description,
                    DeviceTypeId = predefinedCanvas.DeviceTypeId,
                    ModelNames = predefinedCanvas.ModelNames,
                    JsonBlob = JsonSerializer.Serialize(predefinedCanvas.JsonBlob, JsonSerializerUtilities.DefaultOptions),
                    ModifiedDate = DateTimeOffset.UtcNow,
                    Name = predefinedCanvas.Name,
                    UniqueId = predefinedCanvas.UniqueId,
                    CreatedDate = DateTimeOffset.UtcNow,
                    Hidden = false
                };
                canvasList.Add(canvas);
            }
            return canvasList;
        }

        /// <summary>
        /// When canvasType is null only existence is checked. A canvas of a different type is
        /// reported as not found, under its own error code.
        /// </summary>
        private Canvas ValidateCanvasExists(ApplicationDbContext databaseContext, int canvasId, CanvasType? canvasType = default)
        {
            var canvas = CanvasDatabaseService.GetCanvasById(databaseContext, canvasId);

            if (canvas is null)
            {
                Log.Error("Invalid canvas Id specified");
                throw new EntityNotFoundException(ErrorCode.CanvasNotFound, "canvas", "Invalid canvas Id specified");
            }

            if (canvasType.HasValue && canvas.CanvasType != canvasType)
            {
                Log.Error("Canvas type specified is different from target type");
                throw new EntityNotFoundException(ErrorCode.CanvasNotOfRequestedType, canvasId);
            }

            return canvas;
        }

        /// <summary>
        /// Rejects a null view and a name that is null, empty or whitespace only.
        /// </summary>
        private void ValidateCanvasView(CanvasView canvasView)
        {
            if (canvasView is null)
            {
                Log.Error("Canvas view is null");
                throw new InvalidArgumentException(ErrorCode.CanvasViewNull, "canvasView", "Canvas view is null");
            }

            if (string.IsNullOrWhiteSpace(canvasView.Name))
            {
                Log.Error("Canvas name is null");
                throw new InvalidArgumentException(ErrorCode.CanvasNameNull, "name", "Canvas name is null");
            }
        }

        /// <summary>
        /// deviceTypeName is null for any non-visual-board canvas, since only visual boards are
        /// tied to a device type and only they are checked.
        /// </summary>
        private void ValidateCanvasVisualBoard(CanvasView canvasView, out string? deviceTypeName)
        {
            ValidateCanvasView(canvasView);

            if (canvasView.CanvasType != CanvasType.VisualBoard)
            {
                deviceTypeName = null;
                return;
            }

            var deviceType = DeviceTypesInMemoryService.FindById(canvasView.DeviceTypeId, false);
            if (deviceType is null)
            {
                Log.Error("Invalid device type Id specified");
                throw new InvalidArgumentException(ErrorCode.CanvasInvalidDeviceType, "deviceTypeId", "Invalid device type specified");
            }

            deviceTypeName = deviceType.Name;
        }

        /// <summary>
        /// deviceGroupIds is always assigned, as an empty array for non-dashboards or when no
        /// groups are given. Duplicates are dropped before lookup. For example, [4, 4, 9] becomes
        /// [4, 9]; if FindByIds returns only group 4, the exception lists 9.
        /// </summary>
        private void ValidateCanvasDashboard(ApplicationDbContext databaseContext, CanvasView canvasView, out int[] deviceGroupIds)
        {
            ValidateCanvasView(canvasView);

            deviceGroupIds = Array.Empty<int>();

            if (canvasView.CanvasType != CanvasType.Dashboard)
            {
                return;
            }

            if (canvasView.DeviceGroupIds is not null && canvasView.DeviceGroupIds.Any())
            {
                deviceGroupIds = canvasView.DeviceGroupIds.Distinct().ToArray();

                var deviceGroups = DeviceGroupService.FindByIds(databaseContext, deviceGroupIds);
                var availableDeviceGroupIds = deviceGroups.Select(x => x.Id).ToHashSet();
                var missingIds = deviceGroupIds.Except(availableDeviceGroupIds).ToList();

                if (missingIds.Any())
                {
                    Log.Error("Selected devices groups not found");
                    throw new InvalidArgumentException(ErrorCode.CanvasInvalidGroups, "groups", "Selected devices groups not found: " + missingIds.ToCommaSeparated());
                }
            }
        }


        /// <summary>
        /// Id is not copied: create gets it from persistence and update passes canvasId separately.
        /// </summary>
        private static Canvas ToCanvas(CanvasView canvasView)
        {
            return new Canvas
            {
                Name = canvasView.Name,
                Description = canvasView.Description,
                JsonBlob = canvasView.JsonBlob,
                DeviceTypeId = canvasView.DeviceTypeId,
                ModelNames = canvasView.ModelNames,
                CreatedDate = canvasView.CreatedDate,
                ModifiedDate = canvasView.ModifiedDate,
                CreatedByUserId = canvasView.CreatedByUserId,
                UniqueId = canvasView.UniqueId,
                Hidden = canvasView.Hidden,
                CanvasType = canvasView.CanvasType,
                Thumbnail = canvasView.Thumbnail,
            };
        }
    }
}
