using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Canvas;
using Dratavo.Connect.ManagementServer.WebEntities.Canvas.ExportImport;

namespace Dratavo.Connect.ManagementServer.Services.Canvases;

/// <summary>
/// Packages a canvas with the device images it shows, and creates a canvas (plus any of its images
/// not yet stored) from such a package.
/// </summary>
public class CanvasExportImportService : ICanvasExportImportService
{
    /// <summary>
    /// Version written into exported packages; packages with a higher version are refused.
    /// </summary>
    public static readonly Version PackageVersion = new(1, 0);

    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    private ICanvasService CanvasService { get; }

    private ICanvasDatabaseService CanvasDatabaseService { get; }

    private IDeviceImagesDatabaseService DeviceImagesDatabaseService { get; }

    public CanvasExportImportService(ICanvasService canvasService, ICanvasDatabaseService canvasDatabaseService, IDeviceImagesDatabaseService deviceImagesDatabaseService)
    {
        CanvasService = canvasService;
        CanvasDatabaseService = canvasDatabaseService;
        DeviceImagesDatabaseService = deviceImagesDatabaseService;
    }

    public async Task<CanvasPackageDto> ExportAsync(ApplicationDbContext context, int canvasId)
    {
        var canvas = CanvasDatabaseService.GetCanvasById(context, canvasId);
        if (canvas is null)
        {
            Log.Error("Invalid canvas Id specified");
            throw new EntityNotFoundException(ErrorCode.CanvasNotFound, "canvas", "Invalid canvas Id specified");
        }

        // Duplicate content ids are removed so that each image is exported only once.
        var contentIds = CanvasUtilities.GetCanvasContentIds(canvas.JsonBlob, canvas.CanvasType).Distinct().ToArray();
        // Only images of the canvas's device type are packaged. Content ids that have no image of
        // that type are left out silently.
        var images = await context.DeviceImages
            .Where(x => x.DeviceTypeId == canvas.DeviceTypeId && contentIds.Contains(x.ContentId))
            .Select(x => new CanvasPackageContentItem
            {
                ContentId = x.ContentId,
                Name = x.Name,
                ContentType = x.ContentType,
                DeviceTypeId = x.DeviceTypeId,
            })
            .ToListAsync()
            .ConfigureAwait(false);

        return new CanvasPackageDto
        {
            CanvasJson = canvas.JsonBlob,
            PackageMetadata = new CanvasPackageMetadata
            {
                CanvasId = canvas.Id,
                Version = PackageVersion.ToString(),
                ContentItems = images,
            },
            Images = DeviceImagesDatabaseService.GetImagesContent(context, images.Select(x => x.ContentId!).ToArray()),
        };
    }

    public async Task<CanvasImportResult> ImportAsync(ApplicationDbContext context, CanvasUploadPackageView canvasUpload, CanvasPackageDto canvasPackageDto, int userId)
    {
        // The image container is disposed when the import returns, including the early return for
        // a newer package version.
        using var imagesContainer = canvasPackageDto.Images;

        // A missing or unparsable version does not fail this check, and the package is imported as
        // the current version. For example, 1.1 is refused while 1.0 and 0.9 are accepted.
        if (Version.TryParse(canvasPackageDto.PackageMetadata?.Version, out var version) && version > PackageVersion)
        {
            Log.Error("Canvas package version {Version} is newer than supported {PackageVersion}", version, PackageVersion);
            return new CanvasImportResult(CanvasImportStatus.FailureImportedPackageHasNewerVersion);
        }

        // A package without content items still creates the canvas, but no images are saved.
        var contentItems = canvasPackageDto.PackageMetadata?.ContentItems ?? new List<CanvasPackageContentItem>();
        var existing = await DeviceImagesDatabaseService
            .SelectExistingByContentIdsAsync(context, canvasUpload.DeviceTypeId, contentItems.Select(x => x.ContentId!).ToArray())
            .ConfigureAwait(false);
        // Items that already exist for the target device type are skipped, with content ids
        // compared ignoring case. Two items with the same content id make ToDictionary throw.
        var itemsByFileName = contentItems
            .Where(x => !existing.Contains(x.ContentId, StringComparer.OrdinalIgnoreCase))
            .ToDictionary(x => x.ContentId!, StringComparer.OrdinalIgnoreCase);

        if (imagesContainer != null)
        {
            foreach (var (fileName, fileContents) in imagesContainer.GetContent())
            {
                // Package entries are named "<folder>/<contentId>".
                var contentId = fileName.Split('/').Last();
                // Files that are not listed in the metadata, or whose image already exists, are
                // ignored.
                if (!itemsByFileName.TryGetValue(contentId, out var item))
                {
                    continue;
                }

                // The image is stored as a byte array, so the entry is first read fully into
                // memory.
                using var memoryStream = new MemoryStream();
                await fileContents.CopyToAsync(memoryStream).ConfigureAwait(false);
                // The image is saved under the device type chosen for the upload, not the one
                // recorded in the package.
                await DeviceImagesDatabaseService.SaveImageAsync(context, new DeviceImage
                {
                    Name = item.Name,
                    ContentId = item.ContentId,
                    Content = memoryStream.ToArray(),
                    ContentType = item.ContentType,
                    DeviceTypeId = canvasUpload.DeviceTypeId,
                    DisplayedOn = DisplayedOn.VisualBoard,
                }).ConfigureAwait(false);
            }
        }

        // The canvas is created only after every image has been saved. A failure while saving
        // images leaves no canvas.
        var canvasView = CanvasService.CreateCanvas(context, new CanvasView
        {
            Name = canvasUpload.Name,
            JsonBlob = canvasPackageDto.CanvasJson,
            DeviceTypeId = canvasUpload.DeviceTypeId,
            CanvasType = CanvasType.VisualBoard,
        }, userId);

        return new CanvasImportResult(CanvasImportStatus.Success, canvasView);
    }
}
