/*
 * Stores, renames, deletes, returns and lists images used as dashboard widgets, each identified by
 * a GUID string content id. Upload runs the injected request checks, copies the first form file
 * into memory, checks its format and saves it as a DeviceImage marked for the dashboard, returning
 * the new content id in lower case. Rename, delete and fetch first require the content id to parse
 * as a GUID, and deletion is refused while any canvas still refers to the image. Thumbnails come
 * from mapping each stored dashboard image to a base64 preview scaled with ImageWidth.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.CertifiedDevice;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Canvases;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Helpers;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services
{
    public class DashboardImageService : IDashboardImageService
    {
        /// <summary>
        /// 5 × 1024 × 1024, passed to ValidateSize as the upload limit.
        /// </summary>
        private const int MaxAllowedImageSize = 5242880;
        private const int ImageWidth = 250;

        /// <summary>
        /// Logger is tagged with this class as its source context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private ICanvasDatabaseService CanvasDatabaseService { get; }
        private IDeviceImagesDatabaseService DeviceImagesDatabaseService { get; }

        private IAuditLoggingService AuditLoggingService { get; }

        private IImageUploadRequestValidation ImageUploadRequestValidation { get; }

        public DashboardImageService(
            ICanvasDatabaseService canvasDatabaseService,
            IDeviceImagesDatabaseService deviceImagesDatabaseService,
            IAuditLoggingService auditLoggingService,
            IImageUploadRequestValidation imageUploadRequestValidation)
        {
            CanvasDatabaseService = canvasDatabaseService;
            DeviceImagesDatabaseService = deviceImagesDatabaseService;
            AuditLoggingService = auditLoggingService;
            ImageUploadRequestValidation = imageUploadRequestValidation;
        }

        /// <summary>
        /// Upload image as a dashboard widget.
        /// </summary>
        public async Task<string> UploadAsync(ApplicationDbContext context, string imageName, HttpRequest request)
        {
            // These three checks run outside the try block, so their exceptions reach the caller
            // unchanged instead of being turned into the format error below.
            ImageUploadRequestValidation.ValidateContent(request);
            ImageUploadRequestValidation.ValidateName(imageName);
            ImageUploadRequestValidation.ValidateSize(request, MaxAllowedImageSize);

            try
            {
                Log.Debug("Successfully completed reading image file");
                // Only the first form file is read, and any further files in the request are
                // ignored.
                var file = request.Form.Files.FirstOrDefault();
                using (file.OpenReadStream())
                using (var memStream = new MemoryStream())
                {
                    await file.CopyToAsync(memStream).ConfigureAwait(false);
                    // CopyToAsync leaves the position at the end, so it is rewound for the format
                    // check to read from the start.
                    memStream.Position = 0;

                    ImageUploadRequestValidation.ValidateImageFormat(memStream);

                    // A fresh GUID becomes the content id that every other method here looks
                    // images up by.
                    var deviceImage = new DeviceImage
                    {
                        Name = imageName,
                        ContentId = Guid.NewGuid().ToString(),
                        Content = memStream.ToArray(),
                        ContentType = file.Headers.ContentType,
                        DisplayedOn = DisplayedOn.Dashboard
                    };

                    await DeviceImagesDatabaseService.SaveImageAsync(context, deviceImage).ConfigureAwait(false);

                    return deviceImage.ContentId.ToLowerInvariant();
                }
            }
            catch (Exception ex)
            {
                // Any failure inside the try, including a rejected format or a database save
                // error, is logged and replaced with the same wrong-format
                // InvalidArgumentException.
                Log.Error("Error occurred while uploading due to user cancel or fault: {EMessage}", ex.Message);
                throw new InvalidArgumentException(ErrorCode.CORE_ERROR_IMAGE_WRONG_FORMAT, "Invalid image format or broken file");
            }
        }

        /// <summary>
        /// Rename image widget.
        /// </summary>
        public async Task RenameAsync(ApplicationDbContext databaseContext, string contentId, string name)
        {
            // A non-GUID id is rejected before the database is queried.
            ValidateContentId(contentId);

            await DeviceImagesDatabaseService.RenameImageAsync(databaseContext, null, contentId, name).ConfigureAwait(false);
        }

        /// <summary>
        /// Delete image widget. Only if there is no canvases using it.
        /// </summary>
        public async Task DeleteAsync(ApplicationDbContext databaseContext, string contentId)
        {
            ValidateContentId(contentId);

            // Deletion is refused if even one canvas uses the image, and in that case nothing is
            // removed.
            var canvasesUsingImage = await CanvasDatabaseService.GetCanvasesUsingImageAsync(databaseContext, contentId).ConfigureAwait(false);

            if (canvasesUsingImage.Any())
            {
                Log.Error("Cannot delete image widget because it's used in visual boards or dashboards. ContentId: {ContentId}", contentId);
                throw new InvalidArgumentException(ErrorCode.CanvasCantRemoveUsedImageWidget, "Cannot delete image widget as it's used");
            }

            await DeviceImagesDatabaseService.DeleteImageAsync(databaseContext, null, contentId).ConfigureAwait(false);
        }

        /// <summary>
        /// Get image content of a dashboard widget.
        /// </summary>
        public async Task<(byte[], string)> GetByIdAsync(ApplicationDbContext databaseContext, string contentId)
        {
            ValidateContentId(contentId);

            // Returns the stored image as a tuple of a byte array and a string, exactly as the
            // database service gives it back.
            return await DeviceImagesDatabaseService.GetImageAsync(databaseContext, null, contentId).ConfigureAwait(false);
        }

        /// <summary>
        /// Request list of image thumbnails.
        /// </summary>
        public PaginatedItems<ThumbnailImageView> GetThumbnails(ApplicationDbContext databaseContext, ItemsQuery itemsQuery)
        {
            // The mapping delegate is applied to each dashboard image the query returns, inside
            // the database service's pagination.
            return DeviceImagesDatabaseService.GetDashboardImagesMapped(databaseContext, itemsQuery, DeviceImageIntoThumbnail);
        }

        /// <summary>
        /// Stored content is turned into a base64 thumbnail at ImageWidth, and name, type and
        /// content id are copied over unchanged.
        /// </summary>
        private static ThumbnailImageView DeviceImageIntoThumbnail(DeviceImage deviceImage) =>
            new ThumbnailImageView
            {
                Id = deviceImage.ContentId,
                Name = deviceImage.Name,
                Content = CertifiedDeviceImageUtilities.GetThumbnailImageBase64(deviceImage.Content, ImageWidth),
                ContentType = deviceImage.ContentType
            };

        /// <summary>
        /// Returns the canvas only if it exists and is a Dashboard; a missing canvas and a canvas
        /// of another type both throw EntityNotFoundException, with different error codes, after
        /// logging.
        /// </summary>
        private Canvas ValidateCanvasDashboard(ApplicationDbContext context, int canvasId)
        {
            var canvas = CanvasDatabaseService.GetCanvasById(context, canvasId);

            if (canvas == null)
            {
                var exception = new EntityNotFoundException(ErrorCode.CanvasNotFound, canvasId);
                Log.Error(exception, "Dashboard image widget upload failed");
                throw exception;
            }

            if (canvas.CanvasType != CanvasType.Dashboard)
            {
                var exception = new EntityNotFoundException(ErrorCode.CanvasNotOfRequestedType, canvasId);
                Log.Error(exception, "Dashboard image widget upload failed");
                throw exception;
            }

            return canvas;
        }

        /// <summary>
        /// Guid.TryParse accepts the usual GUID layouts, such as with or without hyphens or braces,
        /// and fails on null or any other text; the parsed value is returned.
        /// </summary>
        private Guid ValidateContentId(string contentId)
        {
            if (!Guid.TryParse(contentId, out var imageId))
            {
                Log.Error("Content id: {ContentId} has invalid format", contentId);
                throw new InvalidArgumentException(ErrorCode.CanvasInvalidContentId, "ContentId", "ContentId has invalid format");
            }

            return imageId;
        }

        /// <summary>
        /// Throws unless the content id is among the ids that CanvasUtilities extracts from the
        /// canvas JSON as a dashboard.
        /// </summary>
        private void ValidateImageUsedInCanvas(Canvas canvas, string contentId)
        {
            if (!CanvasUtilities.GetCanvasContentIds(canvas.JsonBlob, CanvasType.Dashboard).Contains(contentId))
            {
                Log.Error("Image does not belong to dashboard canvas. CanvasId: {CanvasId}; ContentId: {ContentId}", canvas.Id, contentId);
                throw new InvalidArgumentException(ErrorCode.CanvasInvalidContentId, "ContentId", "ContentId has invalid format");
            }
        }
    }
}
