/*
 * Import outcome status with an optional canvas view, null by default.
 */
using Dratavo.Connect.ManagementServer.WebEntities.Canvas;

namespace Dratavo.Connect.ManagementServer.Services.Canvases
{
    public record CanvasImportResult(CanvasImportStatus Status, CanvasView Canvas = null);
}
