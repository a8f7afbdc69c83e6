/*
 * Moves canvases to and from the CanvasPackageDto form. ExportAsync builds a package from a stored
 * canvas id. ImportAsync takes the upload view, the package and the importing user id and returns
 * a CanvasImportResult.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.WebEntities.Canvas.ExportImport;
using Dratavo.Connect.ManagementServer.WebEntities.Canvas;

namespace Dratavo.Connect.ManagementServer.Services.Canvases;

public interface ICanvasExportImportService
{
    Task<CanvasPackageDto> ExportAsync(ApplicationDbContext context, int canvasId);

    Task<CanvasImportResult> ImportAsync(ApplicationDbContext context, CanvasUploadPackageView canvasUpload, CanvasPackageDto canvasPackageDto, int userId);
}
