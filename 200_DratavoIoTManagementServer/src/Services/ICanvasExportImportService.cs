/*
 * Declares export of one canvas, by id, into a CanvasPackageDto and import of such a package; both
 * calls take the caller's ApplicationDbContext.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Actions;
using Dratavo.IoT.ManagementServer.DataStructures.DataAcquisition;
using Dratavo.IoT.ManagementServer.DataStructures.Logging;
using Dratavo.IoT.ManagementServer.DataStructures.RuleEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SemanticEngine;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.Settings;
using Dratavo.IoT.ManagementServer.Utilities;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ManagementServer.WebEntities.Canvas.ExportImport;

namespace Dratavo.IoT.ManagementServer.Services;

public interface ICanvasExportImportService
{
    Task<CanvasPackageDto> ExportAsync(ApplicationDbContext context, int canvasId);

    /// <summary>
    /// Import receives both the uploaded view and the package object, plus a user id, and returns a
    /// CanvasImportResult rather than a canvas view.
    /// </summary>
    Task<CanvasImportResult> ImportAsync(ApplicationDbContext context, WebEntities.Canvas.CanvasUploadPackageView canvasUpload, CanvasPackageDto canvasPackageDto, int userId);
}
