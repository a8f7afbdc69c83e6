/*
 * Outcome of a canvas import: success, or failure because the imported package has a newer
 * version.
 */
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Canvas;

namespace Dratavo.Connect.ManagementServer.Services.Canvases;

public enum CanvasImportStatus
{
    Success,
    FailureImportedPackageHasNewerVersion
}
