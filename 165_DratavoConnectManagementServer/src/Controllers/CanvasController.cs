using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using NSwag.Annotations;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Filters;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.Canvases;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Canvas;
using Dratavo.Connect.ManagementServer.WebEntities.Canvas.ExportImport;

namespace Dratavo.Connect.ManagementServer.Controllers
{
    /// <summary>
    /// Exposes canvas CRUD, package export and import, file-based import and dashboard image
    /// management. The route segment {canvasType} selects visual boards or dashboards.
    /// </summary>
    public class CanvasController : BaseApiController
    {
        /// <summary>
        /// The logger is tagged with this controller's type, so entries can be filtered by source.
        /// </summary>
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        #region private properties

        private ICanvasService CanvasService { get; }

        private ICanvasExportImportService CanvasExportImportService { get; }

        private IDashboardImageService DashboardImageService { get; }

        #endregion private properties

        /// <summary>
        /// The services are stored as given. Each call receives the request's DatabaseContext, so
        /// the services themselves hold no per-request state.
        /// </summary>
        public CanvasController(ICanvasService canvasService, ICanvasExportImportService canvasExportImportService, IDashboardImageService dashboardImageService)
        {
            CanvasService = canvasService;
            CanvasExportImportService = canvasExportImportService;
            DashboardImageService = dashboardImageService;
        }

        #region API methods

        /// <summary>
        /// Creates a given Canvas.
        /// </summary>
        /// <param name="canvas"> a canvas object. </param>
        /// <param name="canvasType"> The type of canvas either 'visualboard' or 'dashboard' </param>
        /// <response code="201">On success, return canvas</response>
        /// <response code="500">Internal system errors.</response>
        [ConnectAuthorize(PermissionTypes.VisualizationEditing, FunctionPermissions.Create)]
        [SwaggerResponse(HttpStatusCode.Created, typeof(CanvasView), Description = "On success, return canvas")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid argument was supplied via canvas object")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/canvas/{canvasType}")]
        [HttpPost]
        [DbContextTransactionFilter]
        public IActionResult CreateCanvas([FromBody] CanvasView canvas, [FromRoute] string canvasType)
        {
            // The route value overrides any CanvasType sent in the body. This means the URL alone
            // decides whether a visual board or a dashboard is created. An unknown type fails
            // here, before model-binding errors are examined.
            canvas.CanvasType = ParseCanvasTypeString(canvasType);
            var parsingExceptions = GetParsingExceptions();
            // Only the first collected parsing error is reported, even when the body has several
            // invalid fields.
            if (parsingExceptions.Any())
            {
                var kvp = parsingExceptions.FirstOrDefault();
                throw new InvalidArgumentException(ErrorCode.CanvasFailedToParse, kvp.Key, kvp.Value.ErrorMessage, kvp.Value.Exception);
            }

            var createdCanvas = CanvasService.CreateCanvas(DatabaseContext, canvas, TokenUser.UserId);
            return Created("/api/canvas", createdCanvas);
        }

        /// <summary>
        /// Deletes a specified Canvas.
        /// </summary>
        /// <param name="canvasId"> Id of the Canvas object to be deleted </param>
        /// <param name="canvasType"> The type of canvas either 'visualboard' or 'dashboard' </param>
        /// <response code="200">Return OK on success</response>
        /// <response code="500">Internal system errors.</response>
        [ConnectAuthorize(PermissionTypes.VisualizationEditing, FunctionPermissions.Delete)]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/canvas/{canvasType}/{canvasId:int}")]
        [HttpDelete]
        [DbContextTransactionFilter]
        public IActionResult DeleteCanvas([FromRoute(Name = "canvasId")] int canvasId, [FromRoute(Name = "canvasType")] string canvasType)
        {
            var canvasTypeEnum = ParseCanvasTypeString(canvasType);
            // The parsed type is passed along with the Id, so the service can check that the
            // canvas is of the kind named in the route.
            CanvasService.DeleteCanvas(DatabaseContext, canvasId, canvasTypeEnum);
            return Ok();
        }

        /// <summary>
        /// Update a given Canvas.
        /// </summary>
        /// <param name="canvasId">Id of the Canvas  to be updated </param>
        /// <param name="canvasType">The type of canvas either 'visualboard' or 'dashboard' </param>
        /// <param name="canvasView">Canvas object to be updated in the canvas </param>
        /// <response code="200">On success, return updated Canvas</response>
        /// <response code="404">Invalid Canvas id.</response>
        /// <response code="500">Internal system errors.</response>
        [ConnectAuthorize(PermissionTypes.VisualizationEditing, FunctionPermissions.Update)]
        [SwaggerResponse(HttpStatusCode.OK, typeof(CanvasView), Description = "On success, return updated Canvas")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid Canvas id.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid argument was supplied via canvas object")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/canvas/{canvasType}/{canvasId:int}")]
        [HttpPut]
        [DbContextTransactionFilter]
        public IActionResult UpdateCanvas(
            [FromRoute(Name = "canvasId")] int canvasId,
            [FromRoute(Name = "canvasType")] string canvasType,
            [FromBody] CanvasView canvasView)
        {
            // As in CreateCanvas, the route segment overrides the body's CanvasType before the
            // update is validated and applied.
            canvasView.CanvasType = ParseCanvasTypeString(canvasType);
            var parsingExceptions = GetParsingExceptions();
            if (parsingExceptions.Any())
            {
                var kvp = parsingExceptions.FirstOrDefault();
                throw new InvalidArgumentException(ErrorCode.CanvasFailedToParse, kvp.Key, kvp.Value.ErrorMessage, kvp.Value.Exception);
            }

            // canvasId comes from the route and is passed separately, so an Id inside the body
            // does not select the canvas to update.
            var updatedCanvas = CanvasService.UpdateCanvas(DatabaseContext, canvasId, canvasView);
            return Ok(updatedCanvas);
        }

        /// <summary>
        /// Gets a Canvas by Canvas Id.
        /// </summary>
        /// <param name="canvasType">The type of canvas either 'visualboard' or 'dashboard' </param>
        /// <param name="canvasId">Id of the given Canvas</param>
        /// <response code="200">On success, return a Canvas</response>
        /// <response code="404">Invalid Canvas Id.</response>
        /// <response code="500">Internal system errors.</response>
        [SwaggerResponse(HttpStatusCode.OK, typeof(CanvasView), Description = "On success, return a Canvas")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid Canvas Id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/canvas/{canvasType}/{canvasId:int}")]
        [HttpGet]
        [ConnectAuthorize]
        public IActionResult GetCanvasById([FromRoute(Name = "canvasType")] string canvasType, [FromRoute(Name="canvasId")] int canvasId)
        {
            var canvasTypeEnum = ParseCanvasTypeString(canvasType);

            // As with delete, the lookup is scoped by both Id and type.
            var canvas = CanvasService.GetCanvasById(DatabaseContext, canvasId, canvasTypeEnum);
            return Ok(canvas);
        }

        /// <summary>
        /// Export the entire info for the given canvasId as a zip
        /// </summary>
        /// <param name="canvasId">The Id of the configured canvas</param>
        /// <response code="200">On success, return a zipped canvas</response>
        /// <response code="404">Invalid Canvas Id.</response>
        /// <response code="500">Internal system errors.</response>
        [SwaggerResponse(HttpStatusCode.OK, typeof(CanvasView), Description = "On success, return a zipped canvas")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "Invalid Canvas Id.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/canvas/{canvasId:int}/package")]
        [HttpGet]
        [ConnectAuthorize]
        public async Task<IActionResult> ExportPackage(int canvasId)
        {
            // The export data is gathered in full before the response starts. Errors here, such as
            // an unknown canvasId, can still become an error response.
            var exportDto = await CanvasExportImportService.ExportAsync(DatabaseContext, canvasId)
                .ConfigureAwait(false);

            // The zip is written straight into the response stream through the callback, so no
            // archive is held in memory first. The file name uses the Id from the package
            // metadata. For example, canvas 42 is downloaded as "canvas_42.zip".
            return new FileStreamCallbackResult("application/zip",
                $"canvas_{exportDto.PackageMetadata.CanvasId}.zip",
                outputStream => CanvasArchival.ZipAsync(exportDto, outputStream));
        }

        /// <summary>
        /// Imports canvas from the given zip file. This is the inverse operation of the export endpoint.
        /// </summary>
        /// <param name="canvasUpload"> Canvas upload view file </param>
        /// <response code="201">On success, return canvas</response>
        /// <response code="400">Invalid argument was supplied via canvas object or invalid file imported</response>
        [Route("api/canvas/package")]
        [SwaggerResponse(HttpStatusCode.Created, typeof(CanvasView), Description = "On success, return canvas")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid argument was supplied via canvas object or invalid file imported")]
        [HttpPost]
        [ConnectAuthorize(PermissionTypes.VisualizationEditing, FunctionPermissions.Create)]
        public async Task<IActionResult> ImportPackage([FromForm] CanvasUploadPackageView canvasUpload)
        {
            // The uploaded file stream is disposed when the method returns, after both unzipping
            // and import have finished with it.
            await using var inputStream = canvasUpload.File.OpenReadStream();

            var exportDto = await CanvasArchival
                .UnzipAsync(inputStream)
                .ConfigureAwait(false);

            // UnzipAsync returns null when the upload cannot be read as a canvas package. That
            // case becomes a 400 UnzipFailed response and nothing is imported.
            if (exportDto == null)
            {
                return BadRequest(new ErrorView { ErrorCode = ErrorCode.VisualBoardImportIncorrectPackageFormat });
            }

            var importResult = await CanvasExportImportService
                .ImportAsync(DatabaseContext, canvasUpload, exportDto, TokenUser.UserId)
                .ConfigureAwait(false);

            // A package created by a newer version is rejected with 400 CanvasImportOldVersion
            // instead of being imported. Every other status returns the imported canvas.
            if (importResult.Status == CanvasImportStatus.FailureImportedPackageHasNewerVersion)
            {
                return BadRequest(new ErrorView { ErrorCode = ErrorCode.VisualBoardImportNewerVersion });
            }

            return Created("/api/canvas/package", importResult.Canvas);
        }

        /// <summary>
        /// Returns paginated list of canvases.
        /// </summary>
        /// <param name="canvasType">The type of canvas either 'visualboard' or 'dashboard' </param>
        /// <param name="itemsQuery">Optional query params to paginate results</param>
        /// <response code="200">On success, return paginated list of canvases</response>
        /// <response code="500">Internal system errors.</response>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<CanvasView>), Description = "On success, return paginated list of canvases")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/canvas/{canvasType}")]
        [HttpGet]
        [ConnectAuthorize]
        public IActionResult GetCanvases([FromRoute(Name="canvasType")] string canvasType ,[FromQuery] CanvasItemsQuery itemsQuery)
        {
            var canvasTypeEnum = ParseCanvasTypeString(canvasType);
            // Every type other than Visualboard is routed to the dashboard listing.
            var canvases = canvasTypeEnum == CanvasType.VisualBoard ? CanvasService.GetVisualBoardCanvases(DatabaseContext, itemsQuery) : CanvasService.GetDashboardCanvases(DatabaseContext, itemsQuery);
            var objectResult = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, canvases.Items);
            // The body holds only the requested page, while the "total-count" header carries the
            // full number of matching canvases so clients can page through them.
            Response.Headers.Add( "total-count", canvases.TotalCount.ToString() );

            return objectResult;
        }

        /// <summary>
        /// Imports a given Canvas.
        /// </summary>
        /// <response code="201">On success, return canvas</response>
        /// <response code="400">Invalid argument was supplied via canvas object or invalid file imported</response>
        /// <response code="500">Internal system errors.</response>
        [ConnectAuthorize(PermissionTypes.VisualizationEditing, FunctionPermissions.Create)]
        [SwaggerResponse(HttpStatusCode.Created, typeof(CanvasView), Description = "On success, return canvas")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid argument was supplied via canvas object or invalid file imported")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/canvas/import")]
        [HttpPost]
        [DbContextTransactionFilter]
        public async Task<IActionResult> ImportCanvas()
        {
            // Request.Form is read only when the content type is a form, so a non-form request
            // leaves files null and is rejected below.
            var files = Request.HasFormContentType ? Request.Form.Files : null;
            CanvasView uploadedCanvasView = null;
            Stream fileEntryStream = null;
            // Both conditions reject the same non-form request, because files is null exactly when
            // HasFormContentType is false.
            if (files == null || !Request.HasFormContentType)
            {
                Log.Error("Received invalid upload request");
                throw new InvalidArgumentException(ErrorCode.InvalidCanvasImportFile, "Canvas File", "Request does not contain multipart/form-data");
            }

            Log.Debug("Successfully completed reading the canvas json file");

            try
            {
                foreach (var file in files)
                {
                    // The part's Content-Disposition name may arrive quoted, so the quotes are
                    // trimmed before the exact, case-sensitive comparison with "CanvasView". Only
                    // a part with that name is parsed as JSON metadata.
                    if (string.Equals(ContentDispositionHeaderValue.Parse(file.Headers.ContentDisposition).Name?.Trim('"'), "CanvasView"))
                    {
                        // The reader is disposed at the end of this block, and that also disposes
                        // the metadata part's stream.
                        using var sr = new StreamReader(file.OpenReadStream());
                        uploadedCanvasView = JsonSerializer.Deserialize<CanvasView>
                            (await sr.ReadToEndAsync().ConfigureAwait(false));
                    }
                    else
                    {
                        // Every part not named "CanvasView" is taken as the canvas file. If
                        // several such parts are sent, the last one read wins. These streams are
                        // left open because the service reads them after the loop.
                        fileEntryStream = file.OpenReadStream();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception in trying to load canvas data from file");
                throw new InvalidArgumentException(ErrorCode.InvalidCanvasImportFile, "Canvas File");
            }
            // If no "CanvasView" part was sent, uploadedCanvasView is still null here. If no other
            // part was sent, fileEntryStream is still null. Both values are handed to the service
            // as they are.
            var canvasView =
            await CanvasService.ImportCanvasFromFile(DatabaseContext, fileEntryStream, uploadedCanvasView, TokenUser.UserId).ConfigureAwait(false);
            return Created("/api/canvas/import", canvasView);
        }

        /// <summary>
        /// Returns a list of canvases uses the given content id.
        /// </summary>
        /// <param name="contentId">Unique id of the content used uniquely within the canvas</param>
        /// <response code="200">On success, return list of canvases</response>
        /// <response code="400">Invalid format of contentId</response>
        /// <response code="500">Internal system errors.</response>
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<CanvasView>), Description = "On success, return list of canvases")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Invalid format of contentId")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [Route("api/canvas/image")]
        [HttpGet]
        [ConnectAuthorize]
        public async Task<IActionResult> GetCanvasesUsingImageAsync([FromQuery] string contentId)
        {
            // contentId is passed unchanged. Validating its format is left to the service.
            var canvases = await CanvasService.GetCanvasesUsingImageAsync(DatabaseContext, contentId).ConfigureAwait(false);
            var objectResult = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, canvases);
            // This list is not paginated, so "total-count" equals the number of items in the body.
            Response.Headers.Add("total-count", canvases.Count.ToString());

            return objectResult;
        }

        /// <summary>
        /// Uploads a given Dashboard image Widget.
        /// </summary>
        /// <response code="200">Return OK on success</response>
        /// <response code="400">Uploaded request content format is invalid or exceeds maximum size</response>
        /// <response code="404">If canvasId is invalid</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/dashboard-image-widgets")]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.BadRequest, typeof(ErrorView), Description = "Uploaded request content format is invalid or exceeds maximum size")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "If canvasId is invalid")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPost]
        [ConnectAuthorize]
        public async Task<IActionResult> UploadDashboardImageWidgetAsync([FromQuery] string imageName)
        {
            // The whole request is passed to the service, which reads the image content from the
            // body. The returned content Id is the key used by the rename, delete and get
            // endpoints.
            var contentId = await DashboardImageService.UploadAsync(DatabaseContext, imageName, Request).ConfigureAwait(false);
            return Ok(contentId);
        }

        /// <summary>
        /// Renames a given Dashboard image Widget.
        /// </summary>
        /// <param name="contentId">Unique id of the content used uniquely within the canvas</param>
        /// <param name="name"> Name of the Dashboard image Widget to be updated</param>
        /// <response code="200">Return OK on success</response>
        /// <response code="404">If canvasId is invalid</response>
        /// <response code="404">If canvas is not a dashboard</response>
        /// <response code="404">If contentId is invalid or does not belong to the canvas</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/dashboard-image-widgets/{contentId}")]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "If canvasId is invalid")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "If canvas is not a dashboard")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "If contentId is invalid or does not belong to the canvas")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpPut]
        [ConnectAuthorize]
        public async Task<IActionResult> RenameDashboardImageAsync([FromRoute(Name = "contentId")] string contentId, [FromQuery] string name)
        {
            // The new name comes from the query string, not from the body.
            await DashboardImageService.RenameAsync(DatabaseContext, contentId, name).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Deletes a given Dashboard image Widget.
        /// </summary>
        /// <param name="contentId">Unique id of the content used uniquely within the canvas</param>
        /// <response code="200">Return OK on success</response>
        /// <response code="404">If canvasId is invalid</response>
        /// <response code="404">If canvas is not a dashboard</response>
        /// <response code="404">If contentId is invalid or does not belong to the canvas</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/dashboard-image-widgets/{contentId}")]
        [SwaggerResponse(HttpStatusCode.OK, null, Description = "Return OK on success")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "If canvasId is invalid")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "If canvas is not a dashboard")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "If contentId is invalid or does not belong to the canvas")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpDelete]
        [ConnectAuthorize]
        public async Task<IActionResult> DeleteDashboardImageAsync([FromRoute(Name = "contentId")] string contentId)
        {
            await DashboardImageService.DeleteAsync(DatabaseContext, contentId).ConfigureAwait(false);
            return Ok();
        }

        /// <summary>
        /// Gets a given Dashboard image.
        /// </summary>
        /// <param name="contentId">Unique id of the content used uniquely within the canvas</param>
        /// <response code="200">On success, return dashboard image</response>
        /// <response code="404">If canvasId is invalid</response>
        /// <response code="404">If canvas is not a dashboard</response>
        /// <response code="404">If contentId is invalid or does not belong to the canvas</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/dashboard-image-widgets/{contentId}")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(HttpResponseMessage), Description = "On success, return dashboard image")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "If canvasId is invalid")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "If canvas is not a dashboard")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "If contentId is invalid or does not belong to the canvas")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpGet]
        [ConnectAuthorize]
        public async Task<IActionResult> GetDashboardImageAsync([FromRoute(Name = "contentId")] string contentId)
        {
            var (byteContent, contentType) = await DashboardImageService.GetByIdAsync(DatabaseContext, contentId)
                .ConfigureAwait(false);

            // Responses are marked as expiring one year from now, so clients and caches may reuse
            // an image without asking again.
            Response.GetTypedHeaders().Expires = DateTimeOffset.Now.AddYears(1);
            // The "attachment" disposition tells browsers to download the image instead of showing
            // it inline.
            Response.Headers.ContentDisposition = "attachment";

            return File(byteContent, contentType);
        }

        /// <summary>
        /// Gets the thumbnail images of the dashboard image widgets for a given Canvas.
        /// </summary>
        /// <param name="itemsQuery">Optional query params to paginate results</param>
        /// <response code="200">On success, return dashboard widget thumbnail images</response>
        /// <response code="404">If canvasId is invalid</response>
        /// <response code="500">Internal system errors.</response>
        [Route("api/dashboard-image-widgets/thumbnails")]
        [SwaggerResponse(HttpStatusCode.OK, typeof(IEnumerable<ThumbnailImageView>), Description = "On success, return dashboard widget thumbnail images")]
        [SwaggerResponse(HttpStatusCode.NotFound, typeof(ErrorView), Description = "If canvasId is invalid")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, typeof(ErrorView), Description = "Internal system errors.")]
        [HttpGet]
        [ConnectAuthorize]
        public IActionResult GetDashboardWidgetThumbnailImages([FromQuery] ItemsQuery itemsQuery)
        {
            var images = DashboardImageService.GetThumbnails(DatabaseContext, itemsQuery);

            var objectResult = ControllerResponseHelper.CreateResponse(Request, HttpStatusCode.OK, images.Items);
            // As in GetCanvases, the header reports the total number of thumbnails and the body
            // holds only the current page.
            Response.Headers.Add("total-count", images.TotalCount.ToString());
            return objectResult;
        }

        #endregion API methods

        #region private methods
        /// <summary>
        /// Turns the canvasType route segment into a CanvasType value. The segment is reduced to
        /// its English letters and lower-cased, then matched against every enum member name, also
        /// lower-cased. For example, "Visual-Board" becomes "visualboard" and matches
        /// CanvasType.Visualboard. Because the lookup is built from the enum itself, a new enum
        /// member becomes a valid route value with no change here.
        /// </summary>
        private CanvasType ParseCanvasTypeString(string canvasTypeRouteParam)
        {
            // Separators and casing in the route value are ignored, so "dash_board", "DashBoard"
            // and "dashboard" all map to the same member.
            var cleanCanvasType = canvasTypeRouteParam.KeepOnlyEnglishLetters().ToLower();
            // The mapping is rebuilt on every call. Two members whose lower-case names are equal
            // would make ToDictionary throw.
            var canvasTypeMapping = Enum.GetValues<CanvasType>()
                .ToDictionary(x => x.ToString().ToLower(), x => x);
            // Any segment that matches no member raises EntityNotFoundException with
            // InvalidCanvasType. Every endpoint that takes a canvasType therefore fails here,
            // before the service is called.
            if (!canvasTypeMapping.TryGetValue(cleanCanvasType, out var enumValue))
            {
                throw new EntityNotFoundException(ErrorCode.CanvasTypeNotFound);
            }
            return enumValue;
        }

        #endregion private methods
    }
}
