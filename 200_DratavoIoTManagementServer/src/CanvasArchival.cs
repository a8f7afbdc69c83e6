/*
 * Packs a canvas export into a ZIP archive and reads one back. The archive holds the canvas JSON
 * at its root, each device image under an images folder, and a metadata JSON file whose content
 * items name those image entries. ZipAsync writes canvas JSON, images, then metadata; UnzipAsync
 * reads both JSON entries and rebuilds image paths from the metadata. Export failures are logged
 * and rethrown, while import failures are logged and turned into a null result.
 */
using Microsoft.AspNetCore.Http.Extensions;
using Dratavo.IoT.ManagementServer.WebEntities.Canvas.ExportImport;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Archival;
using Dratavo.IoT.Common.Extensions;
using System.IO.Compression;
using System.Reflection;
using System.Text.Json;

namespace Dratavo.IoT.ManagementServer;

/// <summary>
/// Class containing static methods for Canvas package archival operations.
/// </summary>
public class CanvasArchival
{
    private const string CanvasJsonFileName = "canvas.json";
    private const string MetadataFileName = "metadata.json";
    /// <summary>
    /// Export names entries from the container's file names, but import rebuilds them from
    /// ContentId, so images round-trip only when the two match.
    /// </summary>
    private const string ImagesSubFolderName = "DeviceImages";

    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Asynchronously creates ZIP package from specified <paramref name="canvasPackageDto"/>
    /// and writes it to specified <paramref name="outputStream"/>.
    /// </summary>
    public static async Task ZipAsync(
        CanvasPackageDto canvasPackageDto,
        Stream outputStream)
    {
        // 100 * 1024 = 102400 bytes are buffered per image copy.
        const Int32 copyToAsyncBufferSize = 100 * 1024; /* 100 KB */

        try
        {
            // leaveOpen keeps the caller's stream usable after the archive is disposed and its
            // central directory written.
            using var zipArchive = new ZipArchive(outputStream, ZipArchiveMode.Create, leaveOpen: true);

            /* Save Canvas Json */
            var canvasJsonEntry = zipArchive.CreateEntry(CanvasJsonFileName);
            // Disposing the writer flushes the JSON and closes the entry, which Create mode needs
            // before the next entry is created.
            await using (var writer = new StreamWriter(canvasJsonEntry.Open()))
            {
                await writer.WriteAsync(canvasPackageDto.CanvasJson).ConfigureAwait(continueOnCapturedContext: false);
            }

            /* Save Images */
            using (var imagesContainer = canvasPackageDto.Images)
            {
                foreach (var (fileName, contentStream) in imagesContainer.GetContent())
                {
                    var contentEntry = zipArchive.CreateEntry($"{ImagesSubFolderName}/{fileName}");
                    // Disposed at the end of each iteration, so only one entry is open at a time.
                    await using var contentDestinationStream = contentEntry.Open();

                    // A null count copies each image stream to its end.
                    await StreamCopyOperation
                        .CopyToAsync(contentStream, contentDestinationStream, count: null, bufferSize: copyToAsyncBufferSize, cancel: CancellationToken.None)
                        .ConfigureAwait(continueOnCapturedContext: false);
                }
            }

            /* Save Metadata */
            var metadataEntry = zipArchive.CreateEntry(MetadataFileName);
            // Declared after the archive, so it is disposed first, closing this entry before the
            // archive finishes.
            await using var metadataDestinationStream = metadataEntry.Open();

            await JsonSerializer
                .SerializeAsync(metadataDestinationStream, canvasPackageDto.PackageMetadata)
                .ConfigureAwait(continueOnCapturedContext: false);
        }
        catch (Exception e)
        {
            Log.Error(e, "Could not export canvas {PackageMetadataCanvasId}.", canvasPackageDto.PackageMetadata.CanvasId);
            // A bare rethrow keeps the original stack trace after logging.
            throw;
        }
    }

    /// <summary>
    /// Asynchronously reads content of ZIP archive from specified <paramref name="fileStream"/>
    /// and creates <see cref="CanvasPackageDto"/> object from it. If archive content is not
    /// compatible with format, it will return <see langword="null"/>.
    /// </summary>
    public static async Task<CanvasPackageDto?> UnzipAsync(Stream fileStream)
    {
        try
        {
            // The archive is handed to the image container rather than disposed here.
            var zipArchive = new ZipArchive(fileStream, ZipArchiveMode.Read, leaveOpen: true);

            var canvasJson = await zipArchive
                .ReadZipEntryAsStringAsync(CanvasJsonFileName)
                .ConfigureAwait(continueOnCapturedContext: false);

            var metadataJson = await zipArchive
                .ReadZipEntryAsStringAsync(MetadataFileName)
                .ConfigureAwait(continueOnCapturedContext: false);

            // A missing or empty JSON entry rejects the package.
            if (String.IsNullOrEmpty(canvasJson) || String.IsNullOrEmpty(metadataJson))
            {
                return null;
            }

            CanvasPackageMetadata canvasPackageMetadata;
            try
            {
                canvasPackageMetadata = JsonSerializer.Deserialize<CanvasPackageMetadata>(metadataJson);
            }
            catch(JsonException)
            {
                // Malformed metadata yields null without logging, unlike errors reaching the outer
                // handler.
                return null;
            }

            // A ContentId of x1 becomes DeviceImages/x1; only images listed in the metadata are
            // exposed.
            var imageFilesPaths = canvasPackageMetadata.ContentItems
                .Select(x => $"{ImagesSubFolderName}/{x.ContentId}")
                .ToArray();

            var imagesContainer = new ZipArchiveStreamedFilesContainer(zipArchive, imageFilesPaths);

            return new CanvasPackageDto()
            {
                CanvasJson = canvasJson,
                PackageMetadata = canvasPackageMetadata,
                Images = imagesContainer
            };
        }
        catch (Exception e)
        {
            // Every failure ends as null, so callers cannot tell the causes apart.
            Log.Error(e, "Canvas import failed");

            /* This can happen if:
             *  - incompatible import file has been selected
             *  - date is corrupted - missing files */
            return null;
        }
    }
}
